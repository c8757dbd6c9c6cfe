/*
 * Drives the TopMenu, Exporter and motion editor scenes through text commands sent to Host.Run
 * (scene, frames, call, set, drag, clipboard), finds objects by name through Engine.Lookup, and
 * reads results from the Help text, dropdowns, sliders, files under Export and the static fields
 * of ALSALIAStatics. Load must come first in the tests that need a character, and export checks
 * wait on Finish because files appear over several frames.
 */
using System.IO;
using System.Linq;
using System.Text.Json;
using ALSALIA;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The three screens, driven through their scenes with the example's commands.
/// </summary>
public class ScreenTests : World{
	static void Run(params string[] lines){foreach(var l in lines)Host.Run(l);}
	static T Get<T>(string name){return Engine.Lookup(name).GetComponent<T>();}
	static string Help{get{return Get<Text>("Help").text;}}
	static float Yaw{get{return Engine.Lookup("TargetEarth").transform.eulerAngles.y;}}

	/// <summary>
	/// Opens a screen and loads Chimera from its character list.
	/// </summary>
	static void Load(string scene,string screen){
		// The screen gets ten frames to start, then option 1 of its character list is chosen.
		Run("scene "+scene,"frames 10","call "+screen+" OnValueChanged 1");
		// Waits up to 300 frames for the object named UI to become active, which the test takes as
		// the sign the character has loaded.
		for(int i = 0;i < 300 && !Engine.Lookup("UI").activeSelf;i++)Engine.Frame();
		Assert.True(Engine.Lookup("UI").activeSelf);
		}
	/// <summary>
	/// Frames until the help text says an export is done; how many it took.
	/// </summary>
	static int Finish(){
		int n = 0;
		// Returns the frames waited so two exports can be compared; after 300 frames it stops
		// waiting and returns 300.
		while(n < 300 && !Help.StartsWith("Export")){Engine.Frame();n++;}
		return n;
		}

	[Theory]
	[InlineData("Exporter","Exporter",512)]
	[InlineData("MotionEditor","MotionEditorK",512)]
	[InlineData("ActionTest","ActionTest",1024)]
	public void MenuButtonsOpenTheirScreens(string button,string scene,int width){
		Run("scene TopMenu","call Menu "+button);
		// The scene change only takes effect on the next frame, so the name is still TopMenu until
		// frames 1 runs.
		Assert.Equal("TopMenu",Application.loadedLevelName);
		Run("frames 1");
		Assert.Equal(scene,Application.loadedLevelName);
		Assert.Equal(width,Screen.width);
		}

	[Fact]
	public void ExporterListsCharactersAndEveryMotion(){
		Run("scene Exporter","frames 10");
		// The placeholder sorts first because false orders before true and the rest sort by name,
		// so the check ignores the list's own order.
		Assert.Equal(new[]{"choose a character","Chimera","suzuranV2"},Get<Dropdown>("Chara").options.Select(o => o.text).OrderBy(s => s != "choose a character").ThenBy(s => s));
		// The expected motion names are the name of every entry in every data array under
		// MotionData.
		var motions = Directory.GetFiles("MotionData","*.json").SelectMany(f => JsonDocument.Parse(File.ReadAllText(f)).RootElement.GetProperty("data").EnumerateArray())
			.Select(m => m.GetProperty("name").GetString()).OrderBy(s => s);
		Assert.Equal(motions,Get<Dropdown>("Motion").options.Select(o => o.text).OrderBy(s => s));
		Assert.Equal(motions,Get<Dropdown>("MotionTo").options.Select(o => o.text).OrderBy(s => s));
		}

	[Fact]
	public void ExporterCounterTicksEveryTenthOfASecond(){
		Run("scene Exporter");
		int c = ALSALIAStatics.myCount;
		Run("frames 60");
		// 60 frames are one second at 60 frames a second, so about ten ticks, with one either way
		// for where the count started.
		Assert.InRange(ALSALIAStatics.myCount-c,9,11);
		}

	[Fact]
	public void ExporterPlaysAMotionAndExportsSingleNumberedAndStrip(){
		foreach(var f in Directory.GetFiles("Export","st_*"))File.Delete(f);
		Load("Exporter","Viewer");
		int shot = Get<Dropdown>("Motion").options.FindIndex(o => o.text == "Shot");
		Run("call Viewer OnValueChangedMotion "+shot,"frames 60");
		Assert.Equal(70,Yaw,1);
		Run("set FileName st_one","call Viewer ExportSingle");
		Finish();
		Assert.Equal((256,256),Size("Export/st_one.png"));
		Assert.Contains("Export/st_one.png",Help);
		Run("set FileName st_ren","set Count 3","set Interval 1","call Viewer ExportRen");
		int quick = Finish();
		Run("set Interval 4","call Viewer ExportRen");
		// Raising the interval from 1 to 4 frames must lengthen the three-frame run by more than
		// 12 frames.
		Assert.True(Finish() > quick+12);
		Assert.Equal(new[]{"st_ren_0000.png","st_ren_0001.png","st_ren_0002.png"},Directory.GetFiles("Export","st_ren*").Select(Path.GetFileName).OrderBy(s => s));
		Assert.Equal("Exportフォルダに連番pngファイルを出力しました。",Help);
		Run("set FileName st_strip","call Viewer Export");
		Finish();
		// The strip is three 256-pixel frames side by side: 3 × 256 = 768.
		Assert.Equal((768,256),Size("Export/st_strip.png"));
		Assert.Contains("Export/st_strip.png",Help);
		// A non-numeric count must make both exports write nothing.
		Run("set FileName st_no","set Count x","call Viewer Export","call Viewer ExportRen","frames 60");
		Assert.Empty(Directory.GetFiles("Export","st_no*"));
		// a bad interval starts nothing, and a failed write still turns the frame rate and face lock off
		Run("set Count 2","set Interval x","call Viewer Export","call Viewer ExportRen","frames 60");
		Assert.Equal((0,false),(Time.captureFramerate,ALSALIAStatics.fixFace));
		foreach(var export in new[]{"Export","ExportRen"}){
			// A file name inside a folder that does not exist makes the write fail.
			Run("set Interval 1","set FileName st_no/x","call Viewer "+export,"frames 60");
			Assert.Equal((0,false),(Time.captureFramerate,ALSALIAStatics.fixFace));
			}
		foreach(var f in Directory.GetFiles("Export","st_*"))File.Delete(f);
		}

	[Fact]
	public void WindHandleSnapsAndSetsTheAir(){
		Run("scene Exporter","drag Wind 478 84");
		Assert.True(((new Vector3(31.18f,18,0))-Engine.Lookup("Wind").transform.localPosition).magnitude < 0.01f);
		Assert.True(((new Vector3(1.299f,0.75f,0))-ALSALIAStatics.air).magnitude < 0.01f);
		Run("drag Wind 348 64");
		Assert.True(((new Vector3(-2,0,0))-ALSALIAStatics.air).magnitude < 0.01f);
		}

	[Fact]
	public void PoseEditorSlidersDriveTheCharacter(){
		Load("MotionEditorK","Editor");
		// S0 drives masRotY and S3 hipX; I1 gets a non-number, which must leave masRotZ at 0 while
		// the field keeps the typed text.
		Run("set S0 40","call S0 B","set I3 -12","call S3 IP","set I1 abc","call S1 IP","frames 60");
		var pose = Get<ALSALIAUtility>("Utility").data;
		Assert.Equal((40,-12,0),(pose.masRotY,pose.hipX,pose.masRotZ));
		Assert.Equal(-12,Get<Slider>("S3").value);
		Assert.Equal("abc",Get<InputField>("I1").text);
		Assert.Equal(40,Yaw,1);
		}

	[Fact]
	public void PoseEditorExportsAndImportsTheClipboard(){
		Load("MotionEditorK","Editor");
		Run("set S0 40","call S0 B","frames 1","call Manager Export");
		// Export puts the pose on the clipboard as JSON.
		Assert.Equal(40,JsonDocument.Parse(GUIUtility.systemCopyBuffer).RootElement.GetProperty("masRotY").GetInt32());
		Run("set S0 10","call S0 B","frames 1","call Manager Import","frames 1");
		Assert.Equal(40,Get<Slider>("S0").value);
		Assert.Equal(40,Get<ALSALIAUtility>("Utility").data.masRotY);
		// Text that is not a pose must show the error in Help and keep the current pose at 40.
		Run("clipboard no pose","call Manager Import","frames 1");
		Assert.Equal("エラー：クリップボードにポーズデータが入っていません。",Help);
		Assert.Equal(40,Get<ALSALIAUtility>("Utility").data.masRotY);
		}
	}
