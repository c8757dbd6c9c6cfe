/*
 * Each LateUpdate passes the target's x, at fixed height 1.33 and depth -3.5, through myIIR and
 * places the camera at the result.
 */
using UnityEngine;

public class CameraWorker : MonoBehaviour {
    [SerializeField]
    private Transform target;
    IIR myIIR = new IIR( 1 );

    void LateUpdate() {
        myIIR.SetHz( Time.deltaTime );
        transform.position = myIIR.Put( new Vector3( target.position.x, 1.33f, -3.5f ) );
    }
}
