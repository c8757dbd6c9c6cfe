/*
 * Controls a keyboard-driven character. It loads character and motion data into an
 * ALSALIAOperator, and each frame turns arrow keys and Z into a mode state machine that sets
 * velocity v, a named motion and bullet spawns. Run starts the LoadMethod coroutine, and EachWork
 * does nothing until that coroutine sets loaded. Within EachWork, burning and shot handling runs
 * first and may claim the motion by clearing defaultmotion. An air or ground switch on mode then
 * updates v and mode, and key-press timestamps are stored last. ApplyTiltAndShadow then matches
 * rotation, collider and shadow to the operator, and LateUpdate tints the fire renderers from
 * fired.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ALSALIA;
using ALSALIAInterface;
using UnityEngine.UI;

public class SuzuranBeta : Lives {
    [SerializeField]
    private string folderName;
    [SerializeField]
    private GameObject[] bulletPrefabs;
    [SerializeField]
    private Attacker burning;
    /// <summary>
    /// NORMAL, DASH, FLY and FLYDASH are driven by input. BURNING is a timed charge, WAIT is the
    /// recovery after it, and the A_ states are post-action phases that coast or fall without
    /// steering.
    /// </summary>
    private enum MODE {
        NORMAL,
        DASH,
        A_DASH,
        FLY,
        A_FLY,
        BURNING,
        WAIT,
        FLYDASH,
        A_FLYDASH
    }
    [SerializeField]
    private MODE mode;
    [SerializeField]
    private Transform eee;
    /// <summary>
    /// Created on eee in LoadMethod. It receives Motion, Face and Dir from EachWork and supplies
    /// Rot and Offset to the tilt and shadow code.
    /// </summary>
    private ALSALIAOperator mOperator;

    private bool loaded;

    [SerializeField]
    private MeshRenderer myFireR1, myFireR2, myFireR3, myFireR4;
    /// <summary>
    /// Fire intensity from 0 to 1. It rises while BURNING, falls otherwise and sets the alpha of
    /// the four fire renderers.
    /// </summary>
    private float fired;


    private float nTime;
    /// <summary>
    /// Real-time stamps of the last press of each arrow. Double-tap checks compare them with the
    /// current time.
    /// </summary>
    private float beforeLeft, beforeRight, beforeUp, beforeDown;

    /// <summary>
    /// The loads run one after another because each is awaited. The character file comes first,
    /// then the three motion sets, and loaded is set only after all of them.
    /// </summary>
    private IEnumerator LoadMethod() {
        // Both paths are file URLs relative to the folder above the application's data path, so
        // data sits beside the build rather than inside it.
        string filePath = "file://" + Application.dataPath + "/../CharaData/" + folderName + "/data.json";
        string motionPath = "file://" + Application.dataPath + "/../MotionData/";
        mOperator = ALSALIAOperator.Create(eee);
        yield return StartCoroutine(mOperator.LoadCharacter(filePath));
        yield return StartCoroutine(mOperator.LoadMotion(motionPath + "_01_dailySet.json"));
        yield return StartCoroutine(mOperator.LoadMotion(motionPath + "_02_actionSet.json"));
        yield return StartCoroutine(mOperator.LoadMotion(motionPath + "_00_standardSet.json"));
        loaded = true;
    }

    public void Run(string folder) {
        folderName = folder;
        // A new pick replaces the character before it.
        if (mOperator != null) {
            Destroy(mOperator.gameObject);
        }
        // Clearing loaded makes EachWork return early until the new character finishes loading.
        loaded = false;
        StartCoroutine(LoadMethod());
    }

    private float chargeStartTime;

    private bool charging;

    /// <summary>
    /// Counts time since BURNING or WAIT began. The timed phases read it, and it is reset to 0 on
    /// entry to each.
    /// </summary>
    private float bTime;

    /// <summary>
    /// Time of the last frame Z was held. The shot pose and the block on ground movement last 0.2 s
    /// past it.
    /// </summary>
    private float lastShot;

    [SerializeField]
    private ShadowMaker shadow;


    private void LateUpdate() {
        // The fire effects sit 0.5 units ahead of the character on the side it faces. When dir is
        // false they are turned 180° to point the other way.
        myFireR1.transform.localPosition = new Vector3(dir ? -0.5f : 0.5f, 0.7f, 0);
        myFireR3.transform.localPosition = new Vector3(dir ? -0.5f : 0.5f, 0.7f, 0);
        myFireR1.transform.rotation = (!dir) ? Quaternion.Euler(Vector3.back * 180) : Quaternion.identity;
        myFireR3.transform.rotation = (!dir) ? Quaternion.Euler(Vector3.back * 180) : Quaternion.identity;
        myFireR1.sortingLayerName = "Over";
        myFireR2.sortingLayerName = "Over";

        // At full fired, renderers 1 and 2 reach alpha 0.33 and renderers 3 and 4 reach 0.5.
        myFireR1.material.SetColor("_Color", new Color(1, 0.5f, 0.25f, fired * 0.33f));
        myFireR2.material.SetColor("_Color", new Color(1, 0.5f, 0.25f, fired * 0.33f));
        myFireR3.material.SetColor("_Color", new Color(1, 0.5f, 0.25f, fired * 0.5f));
        myFireR4.material.SetColor("_Color", new Color(1, 0.5f, 0.25f, fired * 0.5f));
    }


    /// <summary>
    /// Invoked by name 0.125 s after a Z press. The bullet spawns 0.75 ahead of the character, and
    /// lower (0.65 instead of 0.95) while Down is held.
    /// </summary>
    private void TestShot() {
        var bullet = Instantiate(bulletPrefabs[0]);
        bullet.SetActive(true);
        if (Input.GetKey(KeyCode.DownArrow)) {
            bullet.transform.position = transform.position + Vector3.right * (dir ? -1 : 1) * 0.75f + Vector3.up * 0.65f;

        } else {
            bullet.transform.position = transform.position + Vector3.right * (dir ? -1 : 1) * 0.75f + Vector3.up * 0.95f;
        }
        bullet.GetComponent<Lives>().Dir = dir;
        // The bullet's own direction flag and horizontal step follow the character's facing. The
        // vertical step is 0.
        bullet.GetComponent<Fire1>().mx = dir ? -1 : 1;
        bullet.GetComponent<Fire1>().my = 0;
    }

    /// <summary>
    /// Spawns the second prefab at height 0.85 with speed 10. Random.Range with ints gives a
    /// whole-degree tilt from -15 to 14.
    /// </summary>
    private void TestShotJ() {
        var bullet = Instantiate(bulletPrefabs[1]);
        bullet.SetActive(true);

        bullet.transform.position = transform.position + Vector3.right * (dir ? -1 : 1) * 0.75f + Vector3.up * 0.85f;
        bullet.GetComponent<Bullet>().V = Quaternion.Euler(Vector3.forward * Random.Range(-15, 15)) * new Vector3(dir ? -1 : 1, 0) * 10;
        bullet.GetComponent<Lives>().Dir = dir;
    }

    /// <summary>
    /// Runs the state machine for one frame. mode persists between frames, and a change made here
    /// only takes full effect in the branch that runs on the next frame, unless a goto carries it
    /// on.
    /// </summary>
    protected override void EachWork() {
        if (!loaded) {
            return;
        }
        // Stays true until some branch picks a motion. Fallback motions such as JumpUp, JumpDown
        // or stand are only applied while it is still true.
        bool defaultmotion = true;
        mOperator.Face = 0;
        burning.gameObject.SetActive(MODE.BURNING == mode);
        // The burn attacker exists only during BURNING, and the body collider is off for both
        // BURNING and WAIT.
        GetComponent<Collider>().enabled = mode != MODE.BURNING && MODE.WAIT != mode;
        bTime += Time.deltaTime;
        if (mode == MODE.BURNING) {
            // fired reaches 1 in 1/6 s of burning and fades back to 0 in 1/4 s.
            fired = Mathf.Clamp01(fired + Time.deltaTime * 6);
            defaultmotion = false;
            mOperator.Motion = "Rush";
        } else {
            fired = Mathf.Clamp01(fired - Time.deltaTime * 4);
            if (Input.GetKey(KeyCode.Z)) {
                lastShot = Time.realtimeSinceStartup;
            }
            // While Z is held, lastShot keeps refreshing, so the shot pose continues for 0.2 s
            // after release. Its variant depends on being airborne or crouching.
            if (lastShot + 0.2f > Time.realtimeSinceStartup) {
                defaultmotion = false;
                if (!ground) {
                    mOperator.Motion = "flyShot";
                    defaultmotion = false;
                } else if (Input.GetKey(KeyCode.DownArrow)) {
                    mOperator.Motion = "shagamiShot";
                    defaultmotion = false;
                } else {
                    mOperator.Motion = "Shot";
                    defaultmotion = false;
                }
            }
        }
        // Pressing Z during DASH or FLYDASH converts the run into a burn, keeping 75% of the
        // speed. Any other press schedules TestShot.
        if (Input.GetKeyDown(KeyCode.Z)) {
            if (mode == MODE.DASH || mode == MODE.FLYDASH) {
                mode = MODE.BURNING;
                bTime = 0;
                v *= 0.75f;
            } else {
                Invoke("TestShot", 0.125f);
                charging = true;
                chargeStartTime = Time.realtimeSinceStartup;
            }
        }
        if (!ground) {
            switch (mode) {
                case MODE.BURNING:
                    // Airborne burn: for 0–0.15 s it brakes, for 0.15–0.45 s it holds a level 8
                    // units/s charge with v.y=0, then it keeps 35% of the speed and enters WAIT.
                    if (bTime < 0.15f) {
                        v.x = Mathf.Lerp(v.x, 0, Time.deltaTime * 2);
                    } else if (bTime < 0.45f) {
                        v.y = 0;
                        v.x = (dir) ? -8 : 8;
                    } else {
                        bTime = 0;
                        v.x *= 0.35f;
                        mode = MODE.WAIT;
                    }
                    break;
                // Flying uses light gravity (4/s²) plus damping toward zero. Up and Down push
                // ±8/s² and Left and Right push ±4/s².
                case MODE.FLY:
                    if (defaultmotion) {
                        mOperator.Motion = "fly";
                    }
                    v = Vector3.Lerp(v, Vector3.zero, Time.deltaTime * 2);
                    v.y -= Time.deltaTime * 4;
                    if (Input.GetKey(KeyCode.UpArrow)) {
                        v.y += 8 * Time.deltaTime;
                    }
                    if (Input.GetKey(KeyCode.LeftArrow)) {
                        v.x -= 4 * Time.deltaTime;
                    }
                    if (Input.GetKey(KeyCode.RightArrow)) {
                        v.x += 4 * Time.deltaTime;
                    }
                    if (Input.GetKey(KeyCode.DownArrow)) {
                        v.y -= 8 * Time.deltaTime;
                    }
                    // beforeDown still holds the previous press here, because timestamps are only
                    // updated at the end of EachWork. A second Down press within 0.3 s drops out
                    // of flight.
                    if (Input.GetKeyDown(KeyCode.DownArrow) && beforeDown > Time.realtimeSinceStartup - 0.3f) {
                        mode = MODE.A_FLY;
                    }
                    // A double-tap of Left or Right within 0.3 s starts a fly dash facing that
                    // way.
                    if (Input.GetKeyDown(KeyCode.LeftArrow)) {
                        if (beforeLeft > Time.realtimeSinceStartup - 0.3f) {
                            mode = MODE.FLYDASH;
                            dir = true;
                        }
                    } else if (Input.GetKeyDown(KeyCode.RightArrow)) {
                        if (beforeRight > Time.realtimeSinceStartup - 0.3f) {
                            mode = MODE.FLYDASH;
                            dir = false;
                        }
                    }
                    break;
                // The damping at rate 3 and a push of 12/s balance at 12/3 = 4 units/s. Releasing
                // the facing key ends the dash into A_FLYDASH.
                case MODE.FLYDASH:
                    mOperator.Motion = "Dash";
                    defaultmotion = false;
                    v.x = Mathf.Lerp(v.x, 0, Time.deltaTime * 3);
                    v.y = Mathf.Lerp(v.y, 0, Time.deltaTime * 3);
                    if (dir) {
                        v.x -= 12 * Time.deltaTime;
                        if (!Input.GetKey(KeyCode.LeftArrow)) {
                            mode = MODE.A_FLYDASH;
                        }
                    } else {
                        v.x += 12 * Time.deltaTime;
                        if (!Input.GetKey(KeyCode.RightArrow)) {
                            mode = MODE.A_FLYDASH;
                        }
                    }
                    break;
                // Airborne WAIT ends after 0.3 s or below y=0. Either way it falls through to the
                // A_FLY gravity and jump motion this frame.
                case MODE.WAIT:
                    if (bTime > 0.3f || transform.position.y < 0) {
                        mode = MODE.A_FLY;
                    }
                    goto case MODE.A_FLY;
                case MODE.A_FLY:
                case MODE.A_FLYDASH:
                    // Ballistic gravity here is 12/s², three times the flying value.
                    v.y -= Time.deltaTime * 4 * 3;
                    if (defaultmotion && v.y > 0.5f) {
                        mOperator.Motion = "JumpUp";
                    } else if (defaultmotion) {
                        mOperator.Motion = "JumpDown";
                    }
                    break;
                // NORMAL, DASH and A_DASH in the air fall under gravity 12. Any Up, Left or Right
                // press switches to FLY, and Left or Right also sets facing.
                default:
                    v.y -= Time.deltaTime * 4 * 3;
                    if (Input.GetKeyDown(KeyCode.UpArrow)) {
                        mode = MODE.FLY;
                    }

                    if (Input.GetKeyDown(KeyCode.LeftArrow)) {
                        mode = MODE.FLY;
                        dir = true;
                    } else if (Input.GetKeyDown(KeyCode.RightArrow)) {
                        mode = MODE.FLY;
                        dir = false;
                    }
                    if (defaultmotion && v.y > 0.5f) {
                        mOperator.Motion = "JumpUp";
                    } else if (defaultmotion) {
                        mOperator.Motion = "JumpDown";
                    }
                    break;
            }
        } else {
            switch (mode) {
                // Ground burn has the same timing as the airborne one, but with gravity 4 and no
                // vertical lock. It ends keeping half the speed.
                case MODE.BURNING:
                    v.y -= Time.deltaTime * 4;
                    if (bTime < 0.15f) {
                        v.x = Mathf.Lerp(v.x, 0, Time.deltaTime * 2);
                    } else if (bTime < 0.45f) {
                        v.x = (dir) ? -8 : 8;
                    } else {
                        v.x *= 0.5f;
                        mode = MODE.WAIT;
                        bTime = 0;
                    }
                    break;
                // After 0.3 s of braking, WAIT becomes A_DASH, which keeps sliding in the NORMAL
                // branch.
                case MODE.WAIT:
                    v.x = Mathf.Lerp(v.x, 0, Time.deltaTime * 3);
                    if (bTime > 0.3f) {
                        mode = MODE.A_DASH;
                    }
                    break;
                // Landing from a fly dash keeps momentum as A_DASH, and landing from flight stops
                // as NORMAL. Both continue into the NORMAL code in the same frame.
                case MODE.FLYDASH: case MODE.A_FLYDASH:
                    mode = MODE.A_DASH;
                    goto case MODE.NORMAL;
                case MODE.FLY: case MODE.A_FLY:
                    mode = MODE.NORMAL;
                    goto case MODE.NORMAL;
                case MODE.NORMAL: case MODE.A_DASH:
                    v.y -= Time.deltaTime * 4;

                    // A_DASH slides to a stop with damping rate 5. NORMAL zeroes horizontal speed
                    // unless a walk key sets it below.
                    if (mode == MODE.A_DASH) {
                        v.x = Mathf.Lerp(v.x, 0, Time.deltaTime * 5);
                    } else {
                        v.x = 0;
                    }
                    // During the 0.2 s shot window, jumping, crouching and walking input are all
                    // ignored.
                    if (lastShot + 0.2f > Time.realtimeSinceStartup) {

                    } else {
                        if (Input.GetKeyDown(KeyCode.UpArrow)) {
                            defaultmotion = false;
                            // A jump within 0.2 s of a Down press gives the higher jump speed, 7.5
                            // instead of 5.5.
                            if (beforeDown > Time.realtimeSinceStartup - 0.2f) {
                                v.y = 7.5f;
                            } else {
                                v.y = 5.5f;
                            }
                            ground = false;
                            mOperator.Motion = "JumpUp";
                        }
                        if (Input.GetKey(KeyCode.DownArrow)) {
                            if (defaultmotion) {
                                mOperator.Motion = "shagami";
                            }
                            defaultmotion = false;
                        } else {
                            // Walking sets speed to ±1.25 and mode to NORMAL, which cancels any
                            // A_DASH slide.
                            if (Input.GetKey(KeyCode.LeftArrow)) {
                                dir = true;
                                mode = MODE.NORMAL;
                                if (defaultmotion) {
                                    mOperator.Motion = "walk";
                                }
                                defaultmotion = false;
                                v.x = -1.25f;
                            } else if (Input.GetKey(KeyCode.RightArrow)) {
                                dir = false;
                                mode = MODE.NORMAL;
                                if (defaultmotion) {
                                    mOperator.Motion = "walk";
                                }
                                defaultmotion = false;
                                v.x = 1.25f;
                            }

                            // A Left or Right press within 0.3 s of the previous press of the same
                            // key starts a ground dash. By this point the walk code has already
                            // set the facing.
                            if (Input.GetKeyDown(KeyCode.LeftArrow)) {
                                if (beforeLeft > Time.realtimeSinceStartup - 0.3f) {
                                    mOperator.Motion = "run";
                                    mode = MODE.DASH;
                                }
                            }
                            else if (Input.GetKeyDown(KeyCode.RightArrow)) {
                                if (beforeRight > Time.realtimeSinceStartup - 0.3f) {
                                    mOperator.Motion = "run";
                                    mode = MODE.DASH;
                                }
                            }
                        }
                       

                    }
                    break;
                // The same 4 units/s balance applies as for FLYDASH. Releasing the facing key
                // starts an A_DASH slide, and Up jumps at 5.5.
                case MODE.DASH:
                    mOperator.Motion = "run";
                    defaultmotion = false;
                    v.x = Mathf.Lerp(v.x, 0, Time.deltaTime * 3);
                    v.y -= Time.deltaTime * 4;
                    if (dir) {
                        v.x -= 12 * Time.deltaTime;
                        if (!Input.GetKey(KeyCode.LeftArrow)) {
                            mode = MODE.A_DASH;
                        }
                    } else {
                        v.x += 12 * Time.deltaTime;
                        if (!Input.GetKey(KeyCode.RightArrow)) {
                            mode = MODE.A_DASH;
                        }
                    }
                    if (Input.GetKeyDown(KeyCode.UpArrow)) {
                        defaultmotion = false;
                        v.y = 5.5f;
                        ground = false;
                        mOperator.Motion = "JumpUp";
                    }
                    break;
            }
            // Idle timing: nTime counts seconds without another motion. boring1 plays from 6 to 10
            // s and boring2, with face 2, from 16 to 24 s, after which the count restarts.
            if (defaultmotion) {
                mOperator.Motion = "stand";
                nTime += Time.deltaTime;
                if (nTime > 6 && nTime < 10) {
                    mOperator.Motion = "boring1";
                }
                if (nTime > 16 && nTime < 24) {
                    mOperator.Motion = "boring2";
                    mOperator.Face = 2;
                }
                if (nTime >= 24) {
                    nTime = 0;
                }
            } else {
                nTime = 0;
            }
        }
        // Facing is passed to the operator once, after every branch has had its chance to change
        // dir.
        mOperator.Dir = dir;

        // Timestamps are stored after the state machine, so a double-tap check this frame compares
        // against the earlier press rather than this one.
        if (Input.GetKeyDown(KeyCode.LeftArrow)) {
            beforeLeft = Time.realtimeSinceStartup;
        }
        if (Input.GetKeyDown(KeyCode.RightArrow)) {
            beforeRight = Time.realtimeSinceStartup;
        }
        if (Input.GetKeyDown(KeyCode.DownArrow)) {
            beforeDown = Time.realtimeSinceStartup;
        }
        if (Input.GetKeyDown(KeyCode.UpArrow)) {
            beforeUp = Time.realtimeSinceStartup;
        }
        ApplyTiltAndShadow();
    }

    /// <summary>
    /// m is the operator's rotation in degrees. The shadow widens with |sin m|: at m=0 its x scale
    /// is 0.75, and at m=90 it is 0.75·2.5=1.875.
    /// </summary>
    private void ApplyTiltAndShadow() {
        float m = mOperator.Rot;
        // Multiplying Offset by 0 fixes the capsule centre at (0, 0.75, 0).
        GetComponent<CapsuleCollider>().center = new Vector3(0, 0.75f, 0) - mOperator.Offset * 0;
        shadow.offset = -Vector3.Scale(mOperator.Offset, Vector3.right);
        shadow.transform.localScale = new Vector3(1 + 1.5f * Mathf.Abs(Mathf.Sin(m * Mathf.Deg2Rad)), 1, 1) * 0.75f;
        // Shadow depth fades with height: 1 at y=0, 0.5 at y=2 and 0 from y=4 upward.
        shadow.depth = Mathf.Clamp01(1 - transform.position.y / 4);
        transform.eulerAngles = Vector3.forward * m;
        // eee gets zero world rotation after the body turns, so it does not inherit the body's
        // tilt.
        eee.eulerAngles = Vector3.zero;
    }

    /// <summary>
    /// Simpler controller with gravity of 10.5/s² and no modes. Each Up press in the air resets v.y
    /// to 4.5, and on the ground Z and Down take priority over walking. It sets mOperator.Dir
    /// directly instead of dir.
    /// </summary>
    protected void EachWork2() {
        if (!loaded) {
            return;
        }
        bool defaultmotion = true;
        v.y -= Time.deltaTime * 3.5f * 3;
        if (!ground) {
            if (Input.GetKeyDown(KeyCode.UpArrow)) {
                defaultmotion = false;
                v.y = 4.5f;
                if (Input.GetKey(KeyCode.LeftArrow)) {
                    v.x = -1.25f;
                } else if (Input.GetKey(KeyCode.RightArrow)) {
                    v.x = 1.25f;
                }
            }
            if (defaultmotion) {
                if (v.y > 0.5f) {
                    mOperator.Motion = "JumpUp";
                } else {
                    mOperator.Motion = "JumpDown";
                }
            }
        } else {
            v.x = 0;
            if (Input.GetKey(KeyCode.Z)) {
                mOperator.Motion = "Shot";
                defaultmotion = false;
            } else if (Input.GetKey(KeyCode.DownArrow)) {
                mOperator.Motion = "shagami";
                defaultmotion = false;
            } else {
                if (Input.GetKeyDown(KeyCode.UpArrow)) {
                    defaultmotion = false;
                    v.y = 4.5f;
                    ground = false;
                    mOperator.Motion = "JumpUp";
                }

                if (Input.GetKey(KeyCode.LeftArrow)) {
                    mOperator.Dir = true;
                    mOperator.Motion = "walk";
                    defaultmotion = false;
                    v.x = -1.25f;
                } else if (Input.GetKey(KeyCode.RightArrow)) {
                    mOperator.Dir = false;
                    mOperator.Motion = "walk";
                    defaultmotion = false;
                    v.x = 1.25f;
                }
            }
            if (defaultmotion) {
                mOperator.Motion = "stand";
            }
        }
        float m = mOperator.Rot;
        // Unlike ApplyTiltAndShadow, this version moves the capsule centre by the full operator
        // offset.
        GetComponent<CapsuleCollider>().center = new Vector3(0, 0.75f, 0) - mOperator.Offset;
        shadow.offset = -Vector3.Scale(mOperator.Offset, Vector3.right);
        shadow.transform.localScale = new Vector3(1 + 1.5f * Mathf.Abs(Mathf.Sin(m * Mathf.Deg2Rad)), 1, 1) * 0.75f;
        shadow.depth = Mathf.Clamp01(1 - transform.position.y / 4);
        transform.eulerAngles = Vector3.forward * m;
        eee.eulerAngles = Vector3.zero;
    }
}
