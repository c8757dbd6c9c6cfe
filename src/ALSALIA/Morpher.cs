/*
 * Moves a damped point that trails this object's transform, and each frame stores the point's
 * offset from the transform in a 240-entry ring buffer. Rel reads that buffer back with a delay.
 * Update adds the shared push vector to the velocity, damps the velocity and moves the point. It
 * can also keep the point on one side of seeLimitter's axis, and it clamps the point's distance to
 * limit. When the shared reset flag is set, Update refills the history with one offset and skips
 * the rest of the frame.
 */
using UnityEngine;


namespace ALSALIA
{
    public class Morpher : MonoBehaviour
    {
		public bool limitter = false;
		[SerializeField]
		private Transform seeLimitter;

		[SerializeField]
		private float limit = 0.15f;
		[SerializeField]
		private bool iired =false;


        private Vector3 v;
        private Vector3 pos;

        /// <summary>
        /// Ring buffer of offsets, one per frame; myCounter marks the newest entry.
        /// </summary>
        private Vector3[] logs = new Vector3[240];
        private IIR rIIR = new IIR(1f);

        private int myCounter = 0;
        /// <summary>
        /// Reads the offset from old frames back, capped at 239, and adds a term against the shared
        /// air vector. That term is scaled by 12/60 and wobbled ±10% by the clock. The sum is
        /// clamped to limit. Example: myCounter 5 and old 10 read index (5+240-10)%240 = 235.
        /// </summary>
        public Vector3 Rel(int old)
        {
            return Vector3.ClampMagnitude(-ALSALIAStatics.air * 0.0166666668f * 12f * (Mathf.Cos(ALSALIAStatics.Clock * 5f + old * Mathf.PI * 0.25f) * 0.1f + 1f) + logs[(myCounter + logs.Length - Mathf.Min(logs.Length - 1, old))%logs.Length], limit);
        }

        // Update is called once per frame
        void Update()
        {
        
		if (ALSALIAStatics.morphReset)
            {
        		v = ALSALIAStatics.morphResetVec * 35f;

                var resetOffset = ALSALIAStatics.morphResetVec * limit;

                rIIR.Hack(-resetOffset);

                for (int i = 0; i < logs.Length; i++)
                {
                    logs[i] = -resetOffset;
                    pos = -resetOffset;
                }
                return;
            }

            // The filter setting is recomputed every frame from frame time, for example about
            // 0.167 at 60 fps.
            rIIR.SetHz(10f * Time.deltaTime);

		v += ALSALIAStatics.morphVec * 3.5f * Time.deltaTime;
                // Lerping toward zero by deltaTime × 0.5 takes off about 0.8% of the velocity per
                // frame at 60 fps.
                v = Vector3.Lerp(v, Vector3.zero, Time.deltaTime * 0.5f);
                pos += v * Time.deltaTime;
					
		       // Turns the offset into the frame whose x axis is seeLimitter's right direction,
		       // zeroes any positive x, and turns it back, so the point cannot pass to that side.
		       if (limitter) // Flip Bug FIX
            {
                var _mm = pos - transform.position
                  + 0f * ALSALIAStatics.air * Time.deltaTime * 4f * (1f + Mathf.Sin(ALSALIAStatics.Clock * 5f) * 0.1f);

                var limiterRight = seeLimitter.TransformVector(Vector3.right);
                var toLimiter = Quaternion.FromToRotation(Vector3.right, limiterRight);
                _mm = Quaternion.Inverse(toLimiter) * _mm;
                if (_mm.x > 0)
                    _mm.x = 0;
                _mm = toLimiter * _mm;

                pos = transform.position + _mm;


            }


            var mm = pos - transform.position
              + 0f * ALSALIAStatics.air * Time.deltaTime * 4f * (1f + Mathf.Sin(ALSALIAStatics.Clock * 5f) * 0.1f);

            // Past limit, the point is put back on the limit sphere and the velocity gets twice
            // the correction. Example: limit 0.15 and length 0.25 give a correction of 0.1 inward,
            // and the velocity gains 0.2 inward.
            if (mm.magnitude > limit)
            {
                v += (Vector3.ClampMagnitude(mm, limit) - mm) * 2f;
                pos = transform.position + Vector3.ClampMagnitude(mm, limit);
            }
	
	    // The index advances before the write, so myCounter always names the newest entry, which
	    // is where Rel counts its delay from.
	    myCounter = (myCounter + 1) % logs.Length;
            // With iired set, the stored offset goes through the filter first; otherwise it is
            // stored raw.
            if (iired)
            {
                logs[myCounter] = rIIR.Put(transform.position - pos);
            }
            else
            {
                logs[myCounter] = transform.position - pos;
            }



        }
    }
}
