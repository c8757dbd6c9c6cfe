/*
 * Ground surface: on every frame an object with Lives stays in contact, its EarthWork is called to
 * land it.
 */
using UnityEngine;

public class EarthWork : MonoBehaviour {

    private void OnCollisionStay( Collision collision ) {
        Lives lives = collision.gameObject.GetComponent<Lives>();
        if( lives == null ) {
            return;
        }
        lives.EarthWork();
    }
}
