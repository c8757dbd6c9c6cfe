/*
 * Picks the legs sheet cell whose rotation, or its negation, is nearest the given rotation,
 * recording the sign in ik, and rebuilds a unit quad on target showing that column of a strip of
 * legsRots.Length cells. Start must run first to create m.
 */
using UnityEngine;

namespace ALSALIA
{
    public class LegSystem : MonoBehaviour
    {
        [SerializeField]
        private GameObject target;
        
        public PartsFormats format; 
        private int nowRot;
        Mesh m;
        public int ik;
        void Start()
        {
            m = new Mesh();
        }
        public void ManualUpdate(float _Rotate)
        {
            nowRot = 0;
            int dist = 9999;
            ik = -1;
            for (int k = -1; k <= 1; k += 2)
            {
                for (int j = 0; j < format.legsRots.Length; j++)
                {
                    int dif = Mathf.Abs((int)-_Rotate - format.legsRots[j] * k);
                    dif = 180 - Mathf.Abs(180 - dif);
                    if (dif < dist)
                    {
                        nowRot = j;
                        ik = k;
                        dist = dif;
                    }
                }
            }

            Vector3[] ver = new Vector3[4];
            ver[0] = new Vector3(-0.5f, -0.5f, 0);
            ver[1] = new Vector3(-0.5f, 0.5f, 0);
            ver[2] = new Vector3(0.5f, -0.5f, 0);
            ver[3] = new Vector3(0.5f, 0.5f, 0);

            Vector2[] uv = new Vector2[4];
            // Full height, one column wide: with 4 rotations and nowRot 1, u spans 0.25 to 0.5.
            Vector2 bv = new Vector2((nowRot * 2.0f + 1)/(format.legsRots.Length*2), 0.5f);
            float aw = 1.0f / (format.legsRots.Length * 2);
            float ah = 0.5f;
            uv[0] = bv + new Vector2(-aw, -ah);
            uv[1] = bv + new Vector2(-aw, ah);
            uv[2] = bv + new Vector2(aw, -ah);
            uv[3] = bv + new Vector2(aw, ah);
            int[] ts = new int[6] { 0,1,2,2,1,3};
            m.vertices = ver;
            m.uv = uv;
            m.triangles = ts;
            target.GetComponent<MeshFilter>().mesh = m;
        }
    }
}
