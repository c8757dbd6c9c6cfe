/*
 * Deals contact hits. Run enables the collider for a set time. While it overlaps a Battler with a
 * different tag, OnTriggerStay asks the target's Lives whether this attacker may hit it again. If
 * so, it plays a sound, freezes the target for stop seconds, applies knockback and lets this
 * object's own Lives react through FeedBack.
 */
using UnityEngine;
using System.Collections;

public class Attacker : MonoBehaviour {
    [SerializeField]
    protected int atk;
    [SerializeField]
    protected Lives myLive;
    [SerializeField]
    public float interval = 1;
    [SerializeField]
    public Vector2 blow = Vector2.zero;
    [SerializeField]
    protected float stop = 0.1f;

    /// <summary>
    /// 起動
    /// </summary>
    void Awake() {
        // Falls back to a Lives on the same object; it may still be null, and OnTriggerStay
        // handles that case by applying blow unmirrored.
        if( myLive == null ) {
            myLive = GetComponent<Lives>();
        }
    }

    /// <summary>
    /// Colliderです。
    /// </summary>
    public void Run( float _time ) {
        StartCoroutine( RunCor( _time ) );
    }
    private IEnumerator RunCor( float time ) {
        GetComponent<Collider>().enabled = true;
        yield return new WaitForSeconds( time );
        GetComponent<Collider>().enabled = false;
    }

    /// <summary>
    /// Processing when you stay!
    /// </summary>
    private void OnTriggerStay( Collider other ) {
        Battler dst = other.GetComponent<Battler>();
        if( dst == null ) {
            return;
        }
        if( dst.tag == this.gameObject.tag ) {
            return;
        }
        if( !dst.myLive.CheckLog( this, interval ) ) {
            return;
        }

        Sound2.PlaySE( "fire5", true );
        dst.myLive.HitStop( stop );

        if( myLive != null ) {
            // When Dir is true the x part of blow is negated, so blow (2, 3) becomes (-2, 3).
            dst.myLive.DamageWork( Vector2.Scale( blow, new Vector2( myLive.Dir ? -1 : 1, 1 ) ) );
            myLive.FeedBack( stop );
        } else {
            dst.myLive.DamageWork( blow );
        }
    }
}
