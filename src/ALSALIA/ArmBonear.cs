/*
 * Builds a flat ribbon mesh along an arm. It reads five arm transforms, flattens them into this
 * object's local XY plane, and resamples the chain into tate+1 rows. It smooths those rows with
 * three neighbour-averaging passes and then spreads haba+1 vertices across each row, perpendicular
 * to the local direction. It fills the vertices, uv and colors arrays that Bonear allocated in
 * MakeMesh, so MakeMesh must run first.
 */
using UnityEngine;
namespace ALSALIA {
    public class ArmBonear : Bonear {
        [SerializeField]
        private Transform arm1, arm2, arm3, arm4, arm5;

        //SetupMethods Define
        private float[] vdata = new float[] { 0.13f, 0.23f, 0.33f, 0.43f, 0.5f };

        /// <summary>
        /// Maps a position along the chain (vdata units, 0.13 to 0.5) to a point on the polyline
        /// through bases[0..4]. For example, 0.28 stops the search at i=1 with ratio
        /// (0.28-0.23)/0.10=0.5, the midpoint of bases[1] and bases[2]. Values below 0.13 give a
        /// negative ratio, and LerpUnclamped then extrapolates past bases[0].
        /// </summary>
        Vector3 GetBS(float jRatio) {
            int i = 0;
            // The search stops at i=3, so even jRatio=0.5 uses the last segment, with ratio
            // (0.5-0.43)/0.07=1, which lands on bases[4].
            for (; i < 3 && jRatio > vdata[i + 1]; i++) ;
            float lerpRatio = (jRatio - vdata[i]) / (vdata[i + 1] - vdata[i]);
            return Vector3.LerpUnclamped(bases[i], bases[i + 1], lerpRatio);
        }

        protected override void CalcVertices(ALSALIAClothMethod src) {
            bases[0] = arm1.position;
            bases[1] = arm2.position;
            bases[2] = arm3.position;
            bases[3] = arm4.position;
            bases[4] = arm5.position;
            // The two sign flags compare world z before the points are flattened, since flattening
            // would erase that difference.
            isUra = bases[3].z >= bases[4].z ? -1 : 1;
            isUra2 = bases[0].z >= bases[4].z ? -1 : 1;
            // Moving the points into local space and zeroing z keeps every later tangent and
            // offset in the XY plane.
            for (int i = 0; i < 5; i++) {
                bases[i] = transform.InverseTransformPoint(bases[i]);
                bases[i].z = 0;
            }
            for (int i = 0; i < 5; i++) {
                // Central-difference tangent, clamped at both ends, so each point faces from its
                // previous to its next neighbour.
                quaList[i] = Quaternion.LookRotation(bases[Mathf.Min(4, i + 1)] - bases[Mathf.Max(0, i - 1)]);
                ratioList[i] = 1;
            }
            Vector3[] indexBuffer1 = new Vector3[tate + 1];
            Vector3[] indexBuffer2 = new Vector3[tate + 1];
            for (int i = 0; i <= tate; i++) {
                int j = 0;

                // jj runs from 0 to 0.5, so the first vdata value of 0.13 falls inside the range
                // and GetBS extrapolates below it.
                float jj = (float)i / tate * 0.5f;
                float jjp = (float)Mathf.Max(0, i - 1) / tate * 0.5f;
                float jjn = (float)Mathf.Min(tate, i + 1) / tate * 0.5f;
                for (; j < 2 && jj > vdata[j + 1]; j++) ;

                float lerpRatio = (jj - vdata[j]) / (vdata[j + 1] - vdata[j]);
                Vector3 bs = GetBS(jj);
                Vector3 bsp = GetBS(jjp);
                Vector3 bsn = GetBS(jjn);
                indexBuffer1[i] = bs;
            }
            // Three passes of a 0.5/0.25/0.25 kernel. At the ends the missing neighbour is
            // replaced by the point itself, so row 0 becomes 0.75·b0+0.25·b1.
            for (int k = 0; k < 3; k++) {
                for (int i = 0; i <= tate; i++) {
                    // Each pass reads from a snapshot, so smoothed values never feed into
                    // neighbours within the same pass.
                    indexBuffer2[i] = indexBuffer1[i];
                }
                for (int i = 0; i <= tate; i++) {
                    indexBuffer1[i] = indexBuffer2[i] * 0.5f + indexBuffer2[i == 0 ? 0 : i - 1] * 0.25f + indexBuffer2[i == tate ? tate : i + 1] * 0.25f;
                }

            }
            for (int i = 0; i <= tate; i++) {
                int j = 0;
                float jj = (float)i / tate * 0.5f;
                float jjp = (float)Mathf.Max(0, i - 1) / tate * 0.5f;
                float jjn = (float)Mathf.Min(tate, i + 1) / tate * 0.5f;
                for (; j < 3 && jj > vdata[j + 1]; j++) ;

                float lerpRatio = (jj - vdata[j]) / (vdata[j + 1] - vdata[j]);
                Vector3 bs = indexBuffer1[i];
                Quaternion q = Quaternion.Slerp(quaList[j], quaList[j + 1], lerpRatio);
                float ration = Mathf.Lerp(ratioList[j], ratioList[j + 1], lerpRatio);
                // Turning the tangent 90° about z gives the in-plane normal of the ribbon. Its
                // length is ration, which is 1 because ratioList is all ones.
                Vector3 vb = Quaternion.AngleAxis(90, Vector3.forward) * (q * Vector3.forward) * -ration;
                for (int k = 0; k <= haba; k++) {


                    // Row i, column k. With haba=16, (k-8)/80 spans -0.1 to 0.1, so the strip is
                    // 0.2 units wide and centred on the smoothed spine.
                    vertices[i * (haba + 1) + k] = vb * (k - haba / 2f) / (haba * 5) + bs;
                    // U follows the position along the arm and is mirrored when isRight is set. V
                    // only covers 0.6 to 0.7 (for haba=16).
                    uv[i * (haba + 1) + k]= new Vector2(isRight ? 1 - jj : jj, (float)k / (haba * 10.0f) + 0.6f);
                    // Red is 1 while i·1.25 ≤ tate. With tate=64 that holds up to row 51, so
                    // roughly the first 80% of rows.
                    colors[i * (haba + 1) + k] = new Color(i*1.25f > tate ? 0 : 1, 0, 0);
                }

            }
        }
    }
}
