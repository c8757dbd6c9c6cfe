/*
 * Keyboard-driven character. Start loads a character and a motion set into an ALSALIAOperator
 * placed under eee, and EachWork does nothing until that finishes. After loading, each frame
 * applies gravity, reads the arrow keys and Z to pick a motion name and set v. It then copies the
 * operator's Rot and Offset onto the body's rotation and collider.
 */
using UnityEngine;
using System.Collections;

public class Chimera : Lives {
    [SerializeField]
    private Transform eee;
    private ALSALIAInterface.ALSALIAOperator mOperator;
    bool isJA, loaded;
    [SerializeField]
    private Vector3 rrrr;
    [SerializeField]
    private float kkk;

    private IEnumerator LoadMethod() {
        // A ALSALIAMaster prefab must exist under Resources, or this throws.
        mOperator = Instantiate<GameObject>( Resources.Load( "ALSALIAMaster" ) as GameObject ).GetComponent<ALSALIAInterface.ALSALIAOperator>();
        mOperator.transform.SetParent( eee );
        mOperator.transform.localScale = Vector3.one;
        mOperator.transform.localPosition = Vector3.zero;

        string filePath = "file://" + Application.dataPath + "/../CharaData/Chimera/data.json";
        string motionPath = "file://" + Application.dataPath + "/../MotionData/defaultSet.json";

        yield return StartCoroutine( mOperator.LoadCharacter( filePath ) );
        yield return StartCoroutine( mOperator.LoadMotion( motionPath ) );

        loaded = true;
    }

    void Start() {
        StartCoroutine( LoadMethod() );
    }

    protected override void EachWork() {
        if( !loaded ) {
            return;
        }

        bool flag = true;

        // Gravity is 10.5 units/s², lighter than the base 15, so a 4.5 jump rises for about 0.43
        // s.
        v.y -= Time.deltaTime * 3.5f * 3;

        if( !ground ) {
            // Holding Z in the air latches isJA until the next grounded frame, so JumpAttack keeps
            // playing after Z is released.
            if( Input.GetKey( KeyCode.Z ) ) {
                isJA = true;
            }
            if( isJA ) {
                mOperator.Motion = "JumpAttack";
                flag = false;
            } else if( Input.GetKeyDown( KeyCode.UpArrow ) ) {
                flag = false;
                v.y = 4.5f;
                if( Input.GetKey( KeyCode.LeftArrow ) ) {
                    v.x = -1.25f;
                } else if( Input.GetKey( KeyCode.RightArrow ) ) {
                    v.x = 1.25f;
                }
            }

            if( flag ) {
                // Upward speed above 0.5 shows JumpUp; near the apex and while falling, JumpDown.
                if( v.y > 0.5f ) {
                    mOperator.Motion = "JumpUp";
                } else {
                    mOperator.Motion = "JumpDown";
                }
            }
        } else {
            isJA = false;
            // Horizontal speed is cleared on every grounded frame, so walking moves only while an
            // arrow is held.
            v.x = 0;
            if( Input.GetKey( KeyCode.Z ) ) {
                mOperator.Motion = "Attack";
                flag = false;
            } else if( Input.GetKey( KeyCode.DownArrow ) ) {
                mOperator.Motion = "shagami";
                flag = false;
            } else {
                if( Input.GetKeyDown( KeyCode.UpArrow ) ) {
                    flag = false;
                    v.y = 4.5f;
                    ground = false;
                    mOperator.Motion = "JumpUp";
                }

                // Checked after the jump, so Up plus an arrow on the same frame ends with motion
                // walk.
                if( Input.GetKey( KeyCode.LeftArrow ) ) {
                    mOperator.Dir = true;
                    mOperator.Motion = "walk";
                    flag = false;
                    v.x = -1.25f;
                } else if( Input.GetKey( KeyCode.RightArrow ) ) {
                    mOperator.Dir = false;
                    mOperator.Motion = "walk";
                    flag = false;
                    v.x = 1.25f;
                }
            }

            if( flag ) {
                mOperator.Motion = "stand";
            }
        }

        kkk = mOperator.Rot;

        GetComponent<CapsuleCollider>().center = new Vector3( 0, 0.8f, 0 ) - mOperator.Offset;
        transform.eulerAngles = Vector3.forward * kkk;
        // Resetting eee's world rotation after turning the body keeps the model unrotated while
        // the collider turns by kkk.
        eee.eulerAngles = Vector3.zero;

    }
}
