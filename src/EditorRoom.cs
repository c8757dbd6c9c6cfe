/*
 * Loads one character from a JSON file next to the data folder when the scene starts, and returns
 * to the top menu on Escape.
 */
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;

using UnityEngine;
using UnityEngine.UI;

using ALSALIAInterface;

public class EditorRoom : MonoBehaviour {

	[SerializeField]
	ALSALIAOperator mOperator;

	// Use this for initialization
	IEnumerator Start () {

		string filePath = "file://" + Application.dataPath + "/../CharaData/suzuranV2/data.json";

		// Start waits until the operator's loading coroutine has finished.
		yield return StartCoroutine(mOperator.LoadCharacter(filePath));

	}

	// Update is called once per frame
	void Update () {

		if(Input.GetKeyDown(KeyCode.Escape)){
			Application.LoadLevel("TopMenu");
		}

	}

}
