/*
 * Bobs the object around a height of 1.25, moving up to 0.007 units either way on a sine of real
 * time.
 */
using UnityEngine;

public class TTT : MonoBehaviour {
	void Start(){
	}
	void Update () {
        transform.position = Vector3.up * 1.25f - new Vector3(0,Mathf.Sin(Time.realtimeSinceStartup*1.57f*1.75f)*0.1f, 0) * 0.07f;
	}
}
