/*
 * After animation each frame, projects the parent's up vector onto XY, turns it into a Z angle
 * measured from straight up, and adds the neck offset from fms. Example: parent up pointing left
 * gives 180 - 90 = 90°.
 */
using UnityEngine;

namespace ALSALIA
{
    public class NeckRotMet : MonoBehaviour
    {

        [SerializeField]
        private ALSALIAForms fms;

        [SerializeField]
        private Vector3 asd;

        private void LateUpdate()
        {
            asd = transform.parent.rotation * Vector3.up;
            asd.z = 0;
            var angle = Mathf.Atan2(asd.y, asd.x) * Mathf.Rad2Deg;
            angle -= 90;
            transform.eulerAngles = Vector3.forward *  angle + fms.NeckRotater;
        }
    }
}
