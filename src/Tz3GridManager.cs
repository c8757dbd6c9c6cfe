/*
 * Init fills a 9x9 array with copies of gridPrefab parented to this transform and sets them one
 * unit apart, centred on the parent.
 */
using UnityEngine;

public class Tz3GridManager : MonoBehaviour {
	const int RANGE=9;
	const int OFFSET=4;
	[SerializeField] GameObject gridPrefab;
	Tz3Grid[,] grids = new Tz3Grid[RANGE,RANGE];


	public void Init(){
		for (int i = 0; i < RANGE; i++) {
			for (int j = 0; j < RANGE; j++) {
				var g = Object.Instantiate (gridPrefab);
				g.transform.SetParent (this.transform);
				g.transform.localScale = Vector3.one;
				// OFFSET centres the grid: i and j run from 0 to 8, which gives local coordinates
				// from -4 to 4.
				g.transform.localPosition = new Vector3 (i-OFFSET, j-OFFSET, 0);
				g.SetActive (true);
				grids [i,j] = g.GetComponent<Tz3Grid> ();
			}
		}
	}

}
