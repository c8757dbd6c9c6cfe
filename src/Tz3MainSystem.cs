/*
 * Starts a coroutine that builds the grid once through gManager.Init and then, every frame, turns
 * the mouse position into integer coordinates xx and yy.
 */
using UnityEngine;
using System.Collections;

public class Tz3MainSystem : MonoBehaviour {
	[SerializeField] Tz3GridManager gManager;
	[SerializeField] int xx;
	[SerializeField] int yy;

	void Start () {
		StartCoroutine("MainMethod");
	}

	void CalcCursor(){
		Vector3 input = Input.mousePosition;
		// Both axes divide by Screen.width and scale by 9/11*10*18/16, which is about 9.2; at half
		// the screen width xx is 4, and yy is also shifted down by 5.6 before it is truncated
		// toward zero.
		xx = (int)(input.x/Screen.width*9.0f/11.0f*10*18.0f/16.0f);
		yy = (int)(input.y/Screen.width*9.0f/11.0f*10*18.0f/16.0f-5.6f);
	}

	IEnumerator MainMethod () {
		gManager.Init ();

		while (true) {
			CalcCursor();
			yield return null;
		}
	}
}
