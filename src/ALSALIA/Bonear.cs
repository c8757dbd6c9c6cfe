/*
 * Abstract base for ribbon-like grid meshes. MakeMesh allocates a (tate+1)×(haba+1) vertex grid,
 * fixed uv2 coordinates and triangle indices, and it sizes the control-point arrays to pointNum.
 * Demand then asks the subclass to fill vertices, uv and colors through CalcVertices and pushes
 * them into the Mesh. Subclasses write directly into the shared protected arrays, so MakeMesh must
 * be called before Demand.
 */
using UnityEngine;
namespace ALSALIA {
    public abstract class Bonear : MonoBehaviour {
        protected Vector3[] nm;
        protected float[] tight;

        protected Vector3[] vertices;
        protected Vector2[] uv;
        protected Vector2[] uv2;
        protected float[] uL, uLp;

        [SerializeField]
        protected Transform earth;

        /// <summary>
        /// ArmBonear sets isUra and isUra2 to -1 or 1 from the world-z order of its control points.
        /// </summary>
        public int isUra;

        public int isUra2;

        protected Color[] colors;

        /// <summary>
        /// MakeMesh replaces this serialized array with a fresh one of pointNum entries.
        /// </summary>
        [SerializeField]
        protected Vector3[] bases;

        protected Quaternion[] quaList;
        protected float[] ratioList;

        [SerializeField]
        protected bool isRight;

        /// <summary>
        /// tate is the number of rows along the strip and haba is the number of columns across it.
        /// Vertex count is (tate+1)(haba+1).
        /// </summary>
        [SerializeField]
        protected int tate = 64, haba = 16;

        [SerializeField]
        private int pointNum = 7;

        protected abstract void CalcVertices(ALSALIAClothMethod src);

        /// <summary>
        /// With the defaults of tate=64 and haba=16, this gives 65·17=1105 vertices and
        /// 64·16·6=6144 triangle indices. The vertices start at zero until Demand fills them.
        /// </summary>
        public void MakeMesh(ref Mesh m) {
            m = new Mesh();
            nm = new Vector3[(haba + 1) * (tate + 1)];
            tight = new float[(haba + 1) * (tate + 1)];

            vertices = new Vector3[(haba + 1) * (tate + 1)];
            uv = new Vector2[(haba + 1) * (tate + 1)];
            uL = new float[(haba + 1) * (tate + 1)];
            uLp = new float[(haba + 1) * (tate + 1)];
            uv2 = new Vector2[(haba + 1) * (tate + 1)];
            colors = new Color[(haba + 1) * (tate + 1)];

            int[] di = new int[(haba) * (tate) * 6];

            // uv2 is a normalized grid coordinate: x is the column over haba and y is the row over
            // tate.
            for (int j = 0; j <= tate; j++) {
                for (int k = 0; k <= haba; k++) {
                    int index = j * (haba + 1) + k;
                    uv2[index] = new Vector2((float)k / haba , (float)j / tate);
                }
            }
            // Each grid cell becomes two triangles: (row j, col k), (j+1, k), (j, k+1) and (j,
            // k+1), (j+1, k), (j+1, k+1).
            for (int j = 0; j < tate; j++) {
                for (int k = 0; k < haba; k++) {
                    int index = (j * haba + k) * 6;
                    di[index] = k + j * (haba + 1);
                    di[index + 2] = k + 1 + j * (haba + 1);
                    di[index + 1] = k + (1 + j) * (haba + 1);
                    di[index + 4] = k + (1 + j) * (haba+ 1);
                    di[index + 3] = k + 1 + j * (haba + 1);
                    di[index + 5] = k + 1 + (1 + j) * (haba + 1);
                }
            }

            m.vertices = vertices;
            m.uv = uv;
            m.uv2 = uv2;
            m.colors = colors;
            m.triangles = di;
            // The control-point arrays are only created here, so CalcVertices implementations that
            // index bases or quaList depend on MakeMesh running first.
            bases = new Vector3[pointNum];
            quaList = new Quaternion[pointNum];
            ratioList = new float[pointNum];
        }

        private void Start() {
        }

        /// <summary>
        /// Bounds are recalculated right after the new vertices are assigned, so the mesh's
        /// bounding box follows the moved strip.
        /// </summary>
        public void Demand(ALSALIAClothMethod src, ref Mesh m) {
            CalcVertices(src);
            m.vertices = vertices;
            m.RecalculateBounds();
            m.colors = colors;
            m.uv = uv;
            m.uv2 = uv2;
        }
    }
}
