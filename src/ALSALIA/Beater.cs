/*
 * Do bobs the object on a sine of the shared clock, with amplitude 0.033·ratio, rotated by the
 * inverse of the object's own rotation.
 */
using UnityEngine;
namespace ALSALIA {
    public class Beater : MonoBehaviour {
        [SerializeField]
        private float ratio = 1;
        public void Do() {
            transform.localPosition = Quaternion.Inverse(transform.rotation) * new Vector3(0, Mathf.Sin(ALSALIAStatics.Clock) *0.1f, 0) * ratio * 0.33f;
        }
    }
}
