/*
 * An empty component; Tz3GridManager keeps a reference to it for each grid cell it creates.
 */
using UnityEngine;

public class Tz3Grid : MonoBehaviour {
	void Start(){
	}
	void Update () {
	}
}
