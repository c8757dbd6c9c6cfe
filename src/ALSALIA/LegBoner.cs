/*
 * Builds a leg strip for the Bonear mesh from four leg transforms. CalcVertices sets isUra from
 * the third transform's depth, flattens the points into local x and y, samples and smooths a
 * centerline, and writes (tate + 1) rows of (haba + 1) vertices, uvs and colors.
 */
using UnityEngine;


namespace ALSALIA
{
    
    
    public class LegBoner : Bonear
    {
        [SerializeField] private Transform leg1;
        [SerializeField] private Transform leg2;
        [SerializeField] private Transform leg3;
        [SerializeField] private Transform leg4;


        /// <summary>
        /// Breakpoints along the leg for bases 0 to 3; samples only reach 0.5, so values past 0.43
        /// extrapolate the last segment.
        /// </summary>
        private float[] vdata = new float[4] { 0f, 0.08f, 0.26f, 0.43f };
        /// <summary>
        /// Picks segment j, at most 2, and interpolates unclamped: jRatio 0.2 gives j = 1 and ratio
        /// (0.2 - 0.08) / 0.18 = 0.667 toward bases[2], while 0.5 gives j = 2 and ratio 1.41, past
        /// bases[3].
        /// </summary>
        private Vector3 GetBS(float jRatio)
        {
            int j = 0;
            while (j < 2 && jRatio > vdata[j + 1]) j++;
            var lerpRatio = (jRatio - vdata[j]) / (vdata[j + 1] - vdata[j]);
            return Vector3.LerpUnclamped(bases[j], bases[j + 1], lerpRatio);
        }
        protected override void CalcVertices(ALSALIAClothMethod src)
        {
            bases[0] = leg1.position;
            bases[1] = leg2.position;
            bases[2] = leg3.position;
            bases[3] = leg4.position;
            // The knee's world depth sets isUra, which ALSALIAClothMethod turns into a render-order
            // offset.
            isUra = bases[2].z >= 0 ? -1 : 1;
            for (int i = 0; i < 4; ++i)
            {
                bases[i] = this.transform.InverseTransformPoint(bases[i]);
                bases[i] = new Vector3(bases[i].x, bases[i].y, 0);
            }

            
            for (int i = 0; i < 4; i++)
            {
                // Each direction runs from the previous base to the next, clamped at the ends, and
                // all width ratios are 1.
                quaList[i] = Quaternion.LookRotation(bases[Mathf.Min(3, i + 1)] - bases[Mathf.Max(0, i - 1)]);
                ratioList[i] = 1;
            }
            Vector3[] vertex = new Vector3[tate + 1];
            Vector3[] vertex2 = new Vector3[tate + 1];
            for (int i1 = 0; i1 <= tate; i1++)
            {
                float jRatio = ((float)i1 / tate) * 0.5f;

                Vector3 point = GetBS(jRatio);

                vertex[i1] = point;
                
            }
            // Two passes of a 0.25, 0.5, 0.25 blend, with each end using itself as its missing
            // neighbour.
            for (int i = 0; i < 2; i++)
            {
                for (int i1 = 0; i1 <= tate; i1++)
                {
                    vertex2[i1] = vertex[i1];
                }
                for (int k = 0; k <= tate; k++)
                {
                    vertex[k] = vertex2[k] * 0.5f + vertex2[k == 0 ? 0 : k - 1] * 0.25f + vertex2[k == tate ? tate : k + 1] * 0.25f;
                }
            }
            for (int i1 = 0; i1 <= tate; i1++)
            {
                int j = 0;
                float jRatio = ((float)i1 / tate) * 0.5f;
                
                while (j < 2 && jRatio > vdata[j + 1]) j++;
                var lerpRatio = (jRatio - vdata[j]) / (vdata[j + 1] - vdata[j]);

                Vector3 point = vertex[i1];

                // Slerp and Lerp clamp, so past the last breakpoint the direction stays at
                // quaList[3].
                Quaternion rot = Quaternion.Slerp(quaList[j], quaList[j + 1], lerpRatio);
                float ratio = Mathf.Lerp(ratioList[j], ratioList[j + 1], lerpRatio);
                Vector3 side = Quaternion.AngleAxis(90f, Vector3.forward) * rot * Vector3.forward * -ratio;
                
                for (int i = 0; i <= haba; i++)
                {
                    // Offsets run from -side/10 to +side/10: with haba 4 the factors are -0.1,
                    // -0.05, 0, 0.05 and 0.1. UVs cover a 0.1-wide column starting at 0.5 when
                    // isRight and at 0.4 otherwise.
                    vertices[i1 * (haba + 1) + i] = side * (i - haba / 2f) / (haba * 5) + point;
                    uv[i1 * (haba + 1) + i] = new Vector2((i / (haba * 10.0f)) + (isRight ? 0.5f : 0.4f), jRatio);

                    colors[i1 * (haba + 1) + i] = new Color(1, 0, 0, 0f);
                }
            }

            
        }
    }
}
