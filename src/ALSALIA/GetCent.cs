/*
 * Each Update moves this transform to the midpoint of c1 and c2, then sets backPos from that local
 * midpoint with its z pulled halfway toward the larger local z of the two, converted through the
 * already moved transform.
 */
using UnityEngine;

namespace ALSALIA
{

    public class GetCent : MonoBehaviour
    {

        [SerializeField]private Transform c1;
        [SerializeField]private Transform c2;
        public Vector3 backPos;
        [SerializeField]private bool calcZ = false;

        [SerializeField]
        Vector3 cc1;
        [SerializeField]
        Vector3 cc2;
        void Update()
        {
            cc1 = transform.InverseTransformPoint(c1.position);
            cc2 = transform.InverseTransformPoint(c2.position);

            Vector3 bc = (cc1 + cc2) / 2;
            transform.position = transform.TransformPoint(bc);
            bc.z = (bc.z + Mathf.Max(cc1.z,cc2.z))*0.5f;
            backPos = transform.TransformPoint(bc);
        }
    }
}
