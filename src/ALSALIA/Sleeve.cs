/*
 * Builds a strip mesh of seven rows by three columns (21 vertices) that hangs from three Morpher
 * points. Awake fixes the triangles and UVs once, mirroring U for the right side. Each Calc call
 * rewrites the vertex positions and the sort order. Lower rows read older history from each point
 * and are displaced further, so the strip lags behind the points.
 */
using UnityEngine;

namespace ALSALIA
{
    public class Sleeve : MonoBehaviour
    {
		[SerializeField]
		private bool isLeft;
		[SerializeField]
		private Bonear seeBone;
        [SerializeField]
        private Morpher point1;
        [SerializeField]
        private Morpher point2;
        [SerializeField]
        private Morpher point3;
		
		
		
		private MeshRenderer mr;

        private Mesh m;
        private Vector3[] vertices = new Vector3[21];
		public void SetTex(Texture2D tex)
		{
			GetComponent<MeshRenderer>().material.SetTexture("_MainTex", tex);
		}


        void Awake()
        {
            m = new Mesh();
            var uvs = new Vector2[21];
            var hh = new float[] { 0.13f, 0.23f, 0.33f, 0.43f, 0.5f };


			// Six bands lie between rows, each made of four triangles (12 indices). Band j uses
			// vertices 3j to 3j+5; for j=0 these are (0,3,1), (1,3,4), (1,4,2) and (2,4,5).
			var triangles = new int[12 * 6];

			for (int j = 0; j < 6; j++ )
			{
				triangles[j * 12] = 0 + j * 3;
				triangles[j * 12 + 1] = 3 + j * 3;
				triangles[j * 12 + 2] = 1 + j * 3;
				
				triangles[j * 12 + 3] = 1 + j * 3;
				triangles[j * 12 + 4] = 3 + j * 3;
				triangles[j * 12 + 5] = 4 + j * 3;

				triangles[j * 12 + 6] = 1 + j * 3;
				triangles[j * 12 + 7] = 4 + j * 3;
				triangles[j * 12 + 8] = 2 + j * 3;

				triangles[j * 12 + 9] = 2 + j * 3;
				triangles[j * 12 + 10] = 4 + j * 3;
				triangles[j * 12 + 11] = 5 + j * 3;
			}


            for (int i = 0; i <= 6; i++)
            {

                // The columns take U 0.13, 0.33 and 0.43 from hh, and V drops by 0.1 per row, from
                // 0.6 at row 0 to 0 at row 6.
                uvs[i * 3] = new Vector2(hh[0], 0.6f - i * 0.1f);
                uvs[i * 3 + 1] = new Vector2(hh[2], 0.6f - i * 0.1f);
                uvs[i * 3 + 2] = new Vector2(hh[3], 0.6f - i * 0.1f);




            }
			// Right sleeves mirror U so they sample the opposite side of the texture.
			if (!isLeft)
			{
				for(int i = 0; i < 21; i ++)
				{
					uvs[i].x = 1f - uvs[i].x;
				}
			}
			// The vertices are still all zero at this point; Calc fills them in and recalculates
			// the bounds.
			m.vertices = vertices;
            m.triangles = triangles;

            m.RecalculateBounds();
            m.uv = uvs;

            GetComponent<MeshFilter>().mesh = m;
            mr = GetComponent<MeshRenderer>();

			GetComponent<MeshRenderer>().sortingLayerName = "Character";
        }

        public void Calc()
        {


			
			// Displacement scales with this object's x scale.
			var moveForce = 8f * transform.localScale.x;


			for (int i = 0; i <= 6; i++)
			{

				var offset = Vector3.right * Mathf.Sin(ALSALIAStatics.Clock + i * Mathf.PI / 3) * 0.01f;

				// Row i reads each point's history i × 300 × deltaTime frames back, about 5i at 60
				// fps, and scales it by i/6. Row 0 therefore sits on the points, and row 6 lags
				// about 30 frames with full force. Column 0 follows point3 and column 2 follows
				// point1.
				vertices[i * 3] = point3.transform.position - point3.Rel((int)(i * 300 * Time.deltaTime)) * moveForce * i / 6 + offset *i;
				vertices[i * 3 + 1] = point2.transform.position - point2.Rel((int)(i * 300 * Time.deltaTime)) * moveForce * i / 6 + offset * i;
				vertices[i * 3 + 2] = point1.transform.position - point1.Rel((int)(i * 300 * Time.deltaTime)) * moveForce * i / 6 + offset * i;
				
				


            }

			for (int i = 0; i < vertices.Length; i ++)
			{
				vertices[i].z = 0;
			}
            m.vertices = vertices;

            m.RecalculateBounds();

            GetComponent<MeshFilter>().mesh = m;


			
			// Sort order is 40 × seeBone.isUra2, so a value of 1 gives 40.
			mr.sortingOrder = seeBone.isUra2 * 40;

			// Keeps the world positions written into the mesh from being shifted by this object's
			// position.
			transform.position = Vector3.zero;
	
        }

    }
}
