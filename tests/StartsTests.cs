/*
 * Each test loads one scene on a fresh World, drives it through Host commands ("scene", "frames",
 * "key", "mouse"), then checks the objects, private fields, material properties or PNG files the
 * scene produced. The constructor shrinks the screen to 64x40, and Dispose restores 1024x640
 * before the base cleanup. Tests that write screenshots delete the files they counted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using ALSALIA;
using UnityEngine;
using Xunit;

/// <summary>
/// The starts no scene name reaches, each through its own scene; a small screen keeps screenshots cheap.
/// </summary>
public class StartsTests : World, IDisposable{
	public StartsTests(){Screen.SetResolution(64,40,false);}
	/// <summary>
	/// Hides World.Dispose, so the resolution is reset first; the base call then releases every key
	/// and clears the engine.
	/// </summary>
	public new void Dispose(){
		Screen.SetResolution(1024,640,false);
		base.Dispose();
		}
	/// <summary>
	/// GetField returns null when no non-public instance field of that name is declared on the
	/// runtime type, so a wrong name throws here rather than failing an assertion.
	/// </summary>
	static object Field(object o,string name){return o.GetType().GetField(name,BindingFlags.Instance|BindingFlags.NonPublic).GetValue(o);}
	static string[] Pngs(string dir){return Directory.GetFiles(dir,"*.png");}

	[Fact]
	public void EditorRoomLoadsTheCharacter(){
		Host.Run("scene EditorRoom");
		Host.Run("frames 120");
		Assert.Equal(6,Engine.Lookup("Doll").GetComponentsInChildren<CalcHair>(true).Count(h => h.name == "HairTemplate(Clone)"));
		}

	[Fact]
	public void CHsAKeyTurnsAndSaves36ScreenshotsTenFramesApart(){
		// Starts from an empty folder so that the PNG count equals the shots taken by this run.
		foreach(var f in Pngs("Record"))File.Delete(f);
		Host.Run("scene CH");
		Host.Run("frames 120");
		Host.Run("key A");
		var at = new List<int>();
		// Before each single frame, one entry is added per newly seen file, so two files appearing
		// in one frame get the same frame index.
		for(int f = 0;f < 370;f++){
			while(at.Count < Pngs("Record").Length)at.Add(f);
			Host.Run("frames 1");
			}
		// 36 shots ten frames apart: 1, 11, …, 351, all within the 370 frames stepped.
		Assert.Equal(Enumerable.Range(0,36).Select(i => 1+10*i),at);
		var saved = Pngs("Record").Select(Path.GetFileName).OrderBy(n => n).ToArray();
		foreach(var f in Pngs("Record"))File.Delete(f);
		Assert.Equal(Enumerable.Range(0,36).Select(i => "asd"+i.ToString("D2")+".png"),saved);
		}

	[Fact]
	public void Tz3Makes81CellsAndACursorCellFromTheMouse(){
		Host.Run("scene Tz3");
		Host.Run("mouse 32 20");
		Host.Run("frames 2");
		var cells = Engine.Lookup("Grid").GetComponentsInChildren<Tz3Grid>().Select(c => ((int)c.transform.localPosition.x,(int)c.transform.localPosition.y));
		// 81 pairs from (-4,-4) to (4,4), ordered by i then j, matching the tuple ordering used on
		// the cells.
		var all = Enumerable.Range(-4,9).SelectMany(i => Enumerable.Range(-4,9).Select(j => (i,j)));
		Assert.Equal(all,cells.OrderBy(p => p));
		var main = Engine.Lookup("Tz3MainSystem").GetComponent<Tz3MainSystem>();
		Assert.Equal((4,-2),((int)Field(main,"xx"),(int)Field(main,"yy")));
		Assert.InRange(Engine.Lookup("TTT").transform.position.y,1.243f,1.257f);
		}

	[Fact]
	public void CylindersFillWidthMapsEachByItsRuleAndTurn16Steps(){
		var before = Pngs("record");
		// The scene's blank width map, given two legs in row 1 and the right leg alone in row 2.
		var width = Resources.Load<Texture2D>("Cylinder/width");
		for(int x = 0;x < 16;x++)width.SetPixel(x,1,new Color(1,1,1,(x >= 2 && x <= 5) || (x >= 10 && x <= 13) ? 1 : 0));
		for(int x = 0;x < 16;x++)width.SetPixel(x,2,new Color(1,1,1,x >= 10 && x <= 13 ? 1 : 0));
		Host.Run("scene Cylinder");
		Host.Run("frames 150");
		var shots = Pngs("record").Except(before).ToArray();
		foreach(var f in shots)File.Delete(f);
		var sc = Engine.Lookup("sc528").GetComponent<sc528>();
		var ssc = Engine.Lookup("ssc528").GetComponent<ssc528>();
		// sc528's left leg scans only its own half, ssc528 the whole row; an empty row is 0 or all wide.
		Assert.Equal(3/16f-0.01f,sc.wcs[1].r,4);
		Assert.Equal(3.5f/16,sc.wcs[1].b,4);
		Assert.Equal(-0.01f,sc.wcs[0].r,4);
		Assert.Equal(-0.01f,sc.wcs[2].r,4);
		Assert.Equal(11/16f-0.01f,ssc.wcs[1].r,4);
		Assert.Equal(7.5f/16,ssc.wcs[1].b,4);
		Assert.Equal(0.99f,ssc.wcs[0].r,4);
		foreach(var r in new[]{"sc528/Outer","sc528/Inner","ssc528/Outer","ssc528/Inner"}){
			var m = Engine.Lookup(r).GetComponent<Renderer>().material;
			Assert.Equal(4,m.GetTexture("_WidthMap").height);
			Assert.Equal(0.125f,m.GetFloat("_Rotate"),4);
			}
		// The last 7 characters are compared, e.g. "_07.png", so the prefix before the index is
		// ignored.
		Assert.Equal(Enumerable.Range(0,16).Select(i => "_"+i.ToString("D2")+".png"),shots.Select(f => f.Substring(f.Length-7)).OrderBy(n => n));
		}

	[Fact]
	public void EffectsCameraHandsItsScreenSizedTextureToRKR(){
		Host.Run("scene Effects");
		Host.Run("frames 2");
		var sub = (RenderTexture)Engine.Lookup("MainCamera").GetComponent<RKR>().effectMat.GetTexture("_SubTex");
		// Matches the 64x40 resolution set in the constructor.
		Assert.Equal((64,40),(sub.width,sub.height));
		Assert.Same(sub,Engine.Lookup("SubCamera").GetComponent<Camera>().targetTexture);
		}
	}
