/*
 * Drives the pose-editing scene. At startup it puts every folder under CharaData that holds a
 * data.json into a dropdown. When one is chosen, it destroys any previous doll and builds a new
 * one in a coroutine; only after the character data has loaded does it hand the doll's util to the
 * MotionManager and show the UI. The help handlers show or hide a text line, and Escape or
 * BackTitle loads the TopMenu scene.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine.UI;
using ALSALIA;
using ALSALIAInterface;

public class MotionSystem : MonoBehaviour {


	[SerializeField]
	Text helpMessage;

	[SerializeField]
	MotionManager mmang;
	[SerializeField]
	GameObject masUI;
	ALSALIAMaster master;

	[SerializeField]
	Dropdown selector;

	public string nowPath;

	ALSALIAOperator doll;
	[SerializeField]
	GameObject dollPre;

	/// <summary>
	/// Runs parallel to the dropdown's options, with the placeholder at index 0, so a dropdown
	/// index maps straight to a folder path here.
	/// </summary>
	List<string> clibs = new List<string>();

	public void BackTitle() {
		Application.LoadLevel ("TopMenu");
	}

	public void ZeroHelp() {
		helpMessage.text = string.Empty;
		helpMessage.gameObject.SetActive (false);
	}

	public void ExportHelp() {
		helpMessage.gameObject.SetActive (true);
		helpMessage.text = "現在のポーズをクリップボードに出力します。";
	}

	public void ExitHelp() {
		helpMessage.gameObject.SetActive (true);
		helpMessage.text = "トップページに戻ります。";
	}


	public void ImportHelp() {
		helpMessage.gameObject.SetActive (true);
		helpMessage.text = "クリッポボードからポーズデータを読み込みます。";
	}

	public void DropDownHelp() {
		helpMessage.gameObject.SetActive (true);
		helpMessage.text = "キャラクターを選択します。";
	}

	// Update is called once per frame
	void Update () {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
			Application.LoadLevel ("TopMenu");
        }

    }

	void Awake(){
		ALSALIAStatics.air = Vector3.zero;
		// Makes game time advance by a fixed 1/60 s for each rendered frame.
		Time.captureFramerate = 60;
		SetDropDown ();
	}

	void SetDropDown() {
		List<Dropdown.OptionData> options = new List<Dropdown.OptionData> ();

		clibs.Add ("choose a character");

		Dropdown.OptionData choose = new Dropdown.OptionData("choose a character");
		options.Add (choose);

		string[] dirs = Directory.GetDirectories ("CharaData/", "*",SearchOption.AllDirectories);

		foreach(var dir in dirs){
			if (File.Exists (dir + "/data.json")) {
				// Drops the 10-character "CharaData/" prefix, so "CharaData/a/b" becomes "a/b".
				clibs.Add (dir.Substring (10));
				Dropdown.OptionData oneOption = new Dropdown.OptionData (dir.Substring(10));
				options.Add (oneOption);
			}
				
		}

		selector.options = options;
		nowPath = string.Empty + clibs [0];

	}

	public void OnValueChanged(int result){

		// Index 0 is the placeholder entry, so choosing it loads nothing.
		if (result == 0)
			return;

		nowPath = string.Empty + clibs [result];
		Debug.Log ("start load:" + clibs [result]);
		if (doll != null) {
			Destroy (doll.gameObject);
		}

		StartCoroutine (MakeDoll (nowPath));
	
	}
		
	IEnumerator MakeDoll(string folderName) {

		doll = ALSALIAOperator.Create(null);
		master = doll.GetComponent<ALSALIAMaster> ();
		doll.transform.localScale = Vector3.one;
		doll.transform.localPosition = Vector3.zero;

		string filePath = "file://" + Application.dataPath + "/../CharaData/" +folderName+"/data.json";

		// Waits until loading finishes before wiring the editor and showing the UI.
		yield return StartCoroutine (doll.LoadCharacter (filePath));

		mmang.master = doll.util;
		doll.util.gameObject.SetActive (true);
		masUI.SetActive (true);

	}
}
