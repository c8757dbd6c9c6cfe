/*
 * A projectile Lives that moves straight at V, skipping the base gravity and friction. It is
 * destroyed on ground contact, after lifeLimit seconds, or on its first hit when once is set.
 */
using UnityEngine;

public class Bullet : Lives {
    public float lifeLimit;
    public float myTime;
    [SerializeField]
    private bool once = true;

    public Vector2 V{
        get { return v; }
        set { v = value; }
    }

    public override void FeedBack( float time ) {
        if( once ) {
            Destroy( gameObject );
        }
    }
    public override void EarthWork() {
        Destroy( gameObject );
    }
    protected override void EachWork() {
        myTime += Time.deltaTime;
        if( myTime > lifeLimit ) {
            Destroy( gameObject );
        }
    }
}
