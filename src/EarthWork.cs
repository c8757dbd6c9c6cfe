using UnityEngine;

/// <summary>
/// Floor object that marks any Lives resting on it as grounded.
/// </summary>
public class EarthWork : MonoBehaviour {

    private void OnCollisionStay( Collision kore ) {
        Lives m = kore.gameObject.GetComponent<Lives>();
        if( m == null ) {
            return;
        }
        m.EarthWork();
    }
}
