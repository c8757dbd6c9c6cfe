/*
 * Sets a 1024x640 window, forwards character folder names to suzuran, returns to TopMenu on Escape
 * and records frames on R.
 */
using UnityEngine;
using System.Collections;

public class MainSystem : MonoBehaviour {
    [SerializeField]
    private SuzuranBeta suzuran;
    [SerializeField]
    private CaptureMachine machine;

    void Awake() {
        Screen.SetResolution( 1024, 640, false );
    }

    public void Run( string folderName ) {
        suzuran.Run( folderName );
    }

    void Update() {
        if( Input.GetKeyDown( KeyCode.Escape ) ) {
            Application.LoadLevel( "TopMenu" );
        }
        if( Input.GetKeyDown( KeyCode.R ) ) {
            StartCoroutine( Records() );
        }
    }

    /// <summary>
    /// After a 1 s wait, runs 720 frames, logging i/60 every 60th frame and saving every third
    /// frame: 240 images, test0000.png to test0717.png.
    /// </summary>
    private IEnumerator Records() {
        yield return new WaitForSeconds( 1 );
        for( int i = 0; i < 720; i++ ) {
            if( i % 60 == 0 ) {
                Debug.Log( i / 60 );
            }
            if( i % 3 == 0 ) {
                Application.CaptureScreenshot( "Record/test" + i.ToString( "D4" ) + ".png" );
            }
            yield return null;
        }
    }
}
