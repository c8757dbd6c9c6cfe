/*
 * Runs the top menu: Awake sets a 512×512 window and unloads unused assets, the buttons load the
 * action test, exporter or motion editor scene with their window size, and the help handlers set a
 * text line.
 */
using UnityEngine;
using UnityEngine.UI;

using ALSALIA;
using ALSALIAInterface;

public class TopMenuSystem : MonoBehaviour {

	[SerializeField]
	Text help;

	void Awake() {
		Screen.SetResolution (512, 512, false);
		Resources.UnloadUnusedAssets ();
	}

	public void ActionTest() {
		Screen.SetResolution (1024, 640, false);
		Application.LoadLevel ("ActionTest");
	}

	public void Exporter() {
		Screen.SetResolution (512, 512, false);
		Application.LoadLevel ("Exporter");
	}

	public void MotionEditor() {
		Application.LoadLevel("MotionEditorK");
	}

	public void ActionHelp() {
		help.text = "アクションらしきものを起動します（仮）。";
	}

	public void ExporterHelp() {
		help.text = "アニメーションの確認及び画像書き出しを行います。";
	}

	public void MotionHelp() {
		help.text = "ポーズの編集を行います。";
	}
}
