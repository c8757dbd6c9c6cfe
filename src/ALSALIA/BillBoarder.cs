/*
 * Keeps a face quad rotated in the screen plane so that its up axis follows one of the parent's
 * axes, chosen by dir. Optionally, it places a child at the same position with z set to 0.
 */
using UnityEngine;
namespace ALSALIA {
    public class BillBoarder : MonoBehaviour {
        public enum BaseDir {
            Left, Up, Right, Down
        };
        [SerializeField]
        private Transform myChild;
        [SerializeField]
        private BaseDir dir;
        [SerializeField]
        private MeshRenderer faceRenderer;
        /// <summary>
        /// Falls back to this object's own MeshRenderer, then puts the face one step behind other
        /// "Character" layer renderers.
        /// </summary>
        private void Start() {
            if(faceRenderer == null) {
                faceRenderer = GetComponent<MeshRenderer>();
            }
            faceRenderer.sortingLayerName = "Character";
            faceRenderer.sortingOrder = -1;
        }
        private float angle;
        private Vector3 u;
        private void LateUpdate() {
            u = Vector3.zero;
            if(dir == BaseDir.Up) {
                u = Vector3.up;
            }
            if(dir == BaseDir.Left) {
                u = Vector3.left;
            }
            if(dir == BaseDir.Down) {
                u = Vector3.down;
            }
            if(dir == BaseDir.Right) {
                u = Vector3.right;
            }
            // The parent's rotation carries the chosen axis into world space. Atan2 then keeps
            // only its angle in the XY plane.
            u = transform.parent.rotation * u;
            angle = Mathf.Atan2(u.y, u.x) * Mathf.Rad2Deg;
            // Subtracting 90° maps local up onto that angle. For example, Up with an unrotated
            // parent gives an angle of 90 and a z rotation of 0.
            transform.eulerAngles = Vector3.forward * (angle - 90);
            if(myChild == null) {
                return;
            }
            // The child gets this position flattened to z=0, whatever depth this object has.
            Vector3 pos = transform.position;
            pos.z = 0;
            myChild.transform.position = pos;
        }
    }
}
