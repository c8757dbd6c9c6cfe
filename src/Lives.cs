/*
 * Base for moving actors. Update runs the overridable EachWork, which applies friction and
 * gravity, then integrates velocity v into position and flattens z to 0. HitStop sets a real-time
 * deadline during which Update and FixedUpdate return early, freezing the actor. Attacker calls
 * CheckLog to limit repeat hits, then HitStop and DamageWork, which sets knockback and shakes the
 * renderer. EarthWork lands the actor on contact.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Lives : MonoBehaviour {
    protected bool dir;
    [SerializeField]
    protected bool ground;
    protected Vector2 v;
    private float stopTime;
    private float stopTimeR;
    Coroutine cDmg;
    /// <summary>
    /// Entries stay in insertion order, and each expires at its own real-time t.
    /// </summary>
    LinkedList<ATT> hitLog = new LinkedList<ATT>(); //hit_list

    /// <summary>
    /// Direction
    /// </summary>
    /// <value> 向き情報
    /// </value>
    public bool Dir { get { return dir; } set { dir = value; } }

    /// <summary>
    /// Hit事後処理に終わる停止時間。
    /// </summary>
    /// <param name="time">時間[秒]</param>
    public void HitStop( float time ) {
        stopTimeR = time;
        // Real time is used, so the freeze is not scaled by Time.timeScale.
        stopTime = Time.realtimeSinceStartup + time;
    }
    /// <summary>
    /// ネチネチやーめーろー。
    /// </summary>
    /// <param name="attacker">あたったコライダー</param>
    /// <param name="interval">ネチネチを開始する間隔。</param>
    /// <returns>素直にやられたい場合はtrue</returns>
    public bool CheckLog( Attacker attacker, float interval ) {
        //古いエントリは削除する
        while( hitLog.Count > 0 && hitLog.First.Value.t < Time.realtimeSinceStartup ) {
            // Intervals differ, so an expired entry can still sit behind the front one; the
            // check below skips those.
            hitLog.RemoveFirst();
        }

        //被ダメリストに登録があり場合はfalseを返す
        foreach( ATT entry in hitLog ) {
            if( attacker == entry.attacker && entry.t >= Time.realtimeSinceStartup ) {
                return false;
            }
        }

        ATT a = new ATT();
        // With interval 1, a hit at t=10 logs an expiry of 11. A contact at 10.5 finds that entry
        // and is refused; one at 11.2 removes it and is logged again.
        a.t = Time.realtimeSinceStartup + interval;
        a.attacker = attacker;
        hitLog.AddLast( a );    //エントリ追加。

        return true;
    }
    /// <summary>
    /// dmg.
    /// </summary>
    public void DamageWork( Vector2 blow ) {
        if( cDmg != null ) {
            // Stopping the unfinished coroutine first means only one shake runs at a time.
            StopCoroutine( cDmg );
        }
        cDmg = StartCoroutine( DamageCor( blow ) );
    }

    /// <summary>
    /// ぷるぷる
    /// </summary>
    private IEnumerator DamageCor( Vector2 blow ) {
        v = blow;

        Renderer r = GetComponentInChildren<Renderer>();
        if( r == null ) {
            yield break;
        }
        r.material.SetInt( "_Damage", 1 );

        float ratio = 0;
        // Advances by deltaTime for stopTimeR seconds, so the shake follows the last hit stop; 0.1
        // s at 60 fps lasts about 6 frames.
        while( ratio < 1 ) {
            r.transform.localPosition = Random.insideUnitCircle * 0.05f;
            yield return null;
            ratio += Time.deltaTime / stopTimeR;
        }
        r.transform.localPosition = Vector3.zero;
        r.material.SetInt( "_Damage", 0 );

        // Clearing ground turns off floor clamping and friction until the next EarthWork.
        ground = false;
    }

    /// <summary>
    /// 更新時内部固定フレームレートロジック
    /// </summary>
    void FixedUpdate() {
        if( stopTime > Time.realtimeSinceStartup ) {
            return;
        }
        // Physics velocity is zeroed every step, so the Rigidbody never moves the actor; position
        // comes only from Update.
        GetComponent<Rigidbody>().velocity = Vector3.zero;
        Vector2 pos = transform.position;
        transform.position = pos;
    }

    /// <summary>
    /// 更新
    /// </summary>
    void Update() {
        if( stopTime > Time.realtimeSinceStartup ) {
            return;
        }
        EachWork();

        Vector2 pos = transform.position;
        pos += v * Time.deltaTime;
        // The clamp to y = 0 applies only when grounded and falling.
        if( ground && v.y < 0 && pos.y < 0 ) {
            pos.y = 0;
        }
        transform.position = pos;
    }

    /// <summary>
    /// オブジェクトと接触したときの処理
    /// </summary>
    public virtual void FeedBack( float time ) {
        HitStop( time );
    }
    /// <summary>
    /// 垂直ベクトルのみ停止する。
    /// </summary>
    public virtual void EarthWork() {
        ground = true;
        // Keeps upward speed and cancels falling.
        v.y = Mathf.Max( 0, v.y );
    }

    protected virtual void EachWork() {
        if( ground ) {
            v.x = Mathf.Lerp( v.x, 0, Time.deltaTime * 3 );
        }
        v.y -= Time.deltaTime * 15;
    }

    /// <remarks>アタッカー判定の紐付け</remarks>
    private class ATT {
        public Attacker attacker;
        public float t;
    }
}
