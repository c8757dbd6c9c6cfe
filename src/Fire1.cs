/*
 * Flame bullet that scales in from zero over 1/6 s, mirrored by dir, and moves along (mx, my) at a
 * speed that climbs from 0.25.
 */
using UnityEngine;

public class Fire1 : Bullet {

    public float mx, my;
    float elapsed;
    float mysp = 0.25f;

    protected override void EachWork() {
        GetComponent<MeshRenderer>().sortingLayerName = "Over";
        GetComponentInChildren<MeshRenderer>().sortingLayerName = "Over";

        mysp += 30 * Time.deltaTime;
        elapsed += Time.deltaTime;
        transform.localScale = new Vector3( 3 * ( dir ? 1 : -1 ), 2.25f, 3 ) * Mathf.Clamp01( elapsed * 6 );

        // Adding 30·dt and then easing toward 0 by 1.5·dt settles near mysp = 20 (about 19.5 at 60
        // fps).
        mysp = Mathf.Lerp( mysp, 0, Time.deltaTime * 1.5f );

        v.x = mysp * mx;
        v.y = mysp * my;

        myTime += Time.deltaTime;
        if( myTime > lifeLimit ) {
            Destroy( gameObject );
        }
    }
}
