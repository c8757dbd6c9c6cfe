/*
 * Builds a small character from generated PNGs and JSON in a temp folder, or opens the shipped
 * ones, loads it through LoadRig into an ALSALIAOperator, and steps Engine frames to check meshes,
 * motion timing, face cells and mirroring. Open must run before any test reads op or master;
 * MakeTest calls it last, after every file is written. Tick-based checks watch
 * ALSALIAStatics.myCount, which changes once per motion tick. The static fixFace flag is cleared
 * in a finally block because it outlives a test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ALSALIA;
using ALSALIAInterface;
using UnityEngine;
using Xunit;

/// <summary>
/// Character loading and motion playback through ALSALIAOperator, as SuzuranBeta and CH join it.
/// </summary>
public class LoadingTests : World,IDisposable{
	ALSALIAOperator op;
	ALSALIAMaster master;
	/// <summary>
	/// Temp folder made by MakeTest; it stays null for the shipped characters, so Dispose then
	/// deletes nothing.
	/// </summary>
	string dir;

	void Open(string chara,params string[] motions){
		op = LoadRig(chara,motions);
		master = op.GetComponent<ALSALIAMaster>();
		}
	/// <summary>
	/// Builds a file URL one level above Application.dataPath, where the CharaData and MotionData
	/// folders are read from.
	/// </summary>
	static string Data(string rel){return "file://"+Application.dataPath+"/../"+rel;}

	static void Png(string path,int w,int h,Func<int,int,Color> pixel){
		var t = new Texture2D(w,h);
		for(int y = 0;y < h;y++)for(int x = 0;x < w;x++)t.SetPixel(x,y,pixel(x,y));
		File.WriteAllBytes(path,t.EncodeToPNG());
		}
	/// <summary>
	/// A pose template for string.Format: doubled braces are literal, and the six slots fill
	/// waitMS, masRotZ, offSetX, leftHand1Z, rightHand1Z and leftLeg1X in that order.
	/// </summary>
	const string Pose = "{{\"speed\":100,\"waitMS\":{0},\"masRotZ\":{1},\"offSetX\":{2},\"leftHand1Z\":{3},\"rightHand1Z\":{4},\"leftLeg1X\":{5}}}";
	/// <summary>
	/// A character with a hair morph map (green fulcrum over a blue blend) drawn scale times larger, a body width map with an opaque silhouette up to its top row, and its morph map, and any further clothes; and a motion file.
	/// arm.png is 8 by 4, opaque but for column 0 above row 0; legs.png is 8 by 2, its row 0 opaque on the right only and row 1 on the left only.
	/// </summary>
	void MakeTest(int scale = 1,string clothes = ""){
		// A fresh GUID in N form, 32 hex digits with no dashes, keeps separate runs from sharing a
		// folder.
		dir = Path.Combine(Path.GetTempPath(),"alsalia-"+Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		Png(Path.Combine(dir,"face.png"),2,2,(x,y) => new Color(1,1,1));
		// Green cells, rows 26 up and columns 8 to 23, lie inside the blue block of rows 4 up and
		// columns 4 to 27; everything else is black.
		Color Hair(int x,int y){return y >= 26 && x >= 8 && x < 24 ? new Color(0,1,0) : y >= 4 && x >= 4 && x < 28 ? new Color(0,0,0.8f) : new Color(0,0,0);}
		// Integer division by scale turns each cell of the 32 by 32 map into a scale by scale
		// block, so scale 16 gives a 512 by 512 image of the same shape.
		Png(Path.Combine(dir,"hair.png"),32*scale,32*scale,(x,y) => Hair(x/scale,y/scale));
		Png(Path.Combine(dir,"arm.png"),8,4,(x,y) => new Color(1,1,1,x > 0 || y == 0 ? 1 : 0));
		Png(Path.Combine(dir,"legs.png"),8,2,(x,y) => new Color(1,1,1,(y == 0 ? x >= 5 && x <= 6 : x >= 1 && x <= 2) ? 1 : 0));
		Png(Path.Combine(dir,"width.png"),32,32,(x,y) => x >= 8 && x < 24 ? new Color(1,1,1) : new Color(0,0,0,0));
		Png(Path.Combine(dir,"morph.png"),32,32,(x,y) => y < 20 ? new Color(1,0,0) : new Color(0,0,0));
		// clothes is spliced in after the first cloth entry, so each extra entry must start with a
		// comma.
		File.WriteAllText(Path.Combine(dir,"data.json"),"{\"name\":\"T\",\"datail\":{\"faceTexName\":\"face.png\",\"faceRots\":[0,90,180],\"faceV\":3,\"legsTexName\":\"face.png\",\"legsRots\":[0,90,180],\"handsTexName\":\"face.png\",\"handsH\":1},"
			+"\"hairSets\":[{\"frontHairTexName\":\"face.png\",\"frontHairMorphTexName\":\"hair.png\",\"crampFront\":true,\"rot\":0}],"
			+"\"clothes\":[{\"frontTexName\":\"width.png\",\"morphFrontTexName\":\"morph.png\",\"widthMapTexName\":\"width.png\",\"depth\":10,\"pattern\":0}"+clothes+"]}");
		// Motion a loops three poses of 200, 500 and 100 ms that swing leftLeg1X to 30, -30 and 0;
		// b holds one pose with masRotZ 20, offSetX 30 and hands at 40 and 10; c only turns the
		// neck by -80.
		File.WriteAllText(Path.Combine(dir,"motion.json"),"{\"data\":[{\"code\":\"a\",\"isLoop\":true,\"poses\":["
			+string.Format(Pose,200,0,0,0,0,30)+","+string.Format(Pose,500,0,0,0,0,-30)+","+string.Format(Pose,100,0,0,0,0,0)+"]},"
			+"{\"code\":\"b\",\"isLoop\":true,\"poses\":["+string.Format(Pose,1000,20,30,40,10,0)+"]},"
			+"{\"code\":\"c\",\"isLoop\":true,\"poses\":[{\"speed\":100,\"waitMS\":1000,\"neckOffset\":-80}]}]}");
		Open("file://"+dir+"/data.json","file://"+dir+"/motion.json");
		}
	/// <summary>
	/// Listing IDisposable again on this class maps the interface to this method, so xUnit calls
	/// it; it deletes the temp folder and then runs World's teardown.
	/// </summary>
	public new void Dispose(){
		if(dir != null)Directory.Delete(dir,true);
		base.Dispose();
		}

	static Vector3[] Verts(Component c){return c.GetComponent<MeshFilter>().mesh.vertices;}
	/// <summary>
	/// An empty array counts as not finite, so a mesh that was never built fails the check.
	/// </summary>
	static bool Finite(Vector3[] v){return v.Length > 0 && v.All(p => float.IsFinite(p.x) && float.IsFinite(p.y) && float.IsFinite(p.z));}

	[Fact]
	public void HairAndClothOfAMadeCharacterFollowTheMotion(){
		MakeTest();
		var hair = op.GetComponentInChildren<CalcHair>();
		var cloth = op.GetComponentInChildren<ALSALIAClothMethod>().transform.Find("Outer");
		// Three frames let the rig build its meshes before the first snapshot.
		Engine.Frames(3);
		var h0 = Verts(hair);
		var c0 = Verts(cloth);
		Assert.True(Finite(h0) && Finite(c0));
		Assert.Equal(66*76,h0.Length);
		Engine.Frames(20);
		var h1 = Verts(hair);
		var c1 = Verts(cloth);
		Assert.True(Finite(h1) && Finite(c1));
		// Some vertex must have moved over the 20 frames, so the hair is shown to follow the
		// motion.
		Assert.Contains(h1.Zip(h0,(a,b) => (a-b).magnitude),d => d > 1e-4f);
		// blue cells hang from the green fulcrum; with none they would be drawn ten units off
		Assert.All(h1,v => Assert.True(v.magnitude < 1.5f));
		Assert.Contains(c1.Zip(c0,(a,b) => (a-b).magnitude),d => d > 1e-4f);
		}

	[Fact]
	public void ArmColumnsLegHalvesAMorphlessBodyAndALargeHairRegionAllBuild(){
		const string Cloth = ",{{\"frontTexName\":\"face.png\",\"widthMapTexName\":\"{0}\",\"sideMapTexName\":\"{1}\",\"depth\":10,\"pattern\":{2}}}";
		// Scale 16 makes the hair map 512 pixels square; string.Format writes the null side map as
		// an empty string, so the legs and body entries name no side map.
		MakeTest(16,string.Format(Cloth,"arm.png","arm.png",1)+string.Format(Cloth,"legs.png",null,5)+string.Format(Cloth,"width.png",null,0));
		Engine.Frames(3);
		// Leaves out the components whose parent is the rig root itself.
		var cloths = op.GetComponentsInChildren<ALSALIAClothMethod>().Where(c => c.transform.parent != op.transform).ToArray();
		var arm = cloths.First(c => c.Pattern == CylPattern.LeftArm);
		// one entry a column, whose span is over its height, row 0 included
		Assert.Equal(8,arm.wcs.Length);
		Assert.Equal(-0.01f,arm.wcs[0].r,4);
		Assert.Equal(0.74f,arm.wcs[1].g,4);
		Assert.Equal(0.375f,arm.wcs[1].a);
		// a leg whose half of a row is empty ignores the other leg there
		Assert.Equal(-0.01f,cloths.First(c => c.Pattern == CylPattern.LeftLeg).wcs[0].r,4);
		Assert.Equal(-0.01f,cloths.First(c => c.Pattern == CylPattern.RightLeg).wcs[1].r,4);
		Assert.All(cloths,c => Assert.True(Finite(Verts(c.transform.Find("Outer")))));
		Assert.True(Finite(Verts(op.GetComponentInChildren<CalcHair>())));
		}

	[Fact]
	public void TheFaceTakesTheNearestAngleAcrossTheSeam(){
		MakeTest();
		op.Motion = "c";
		// -170 lies near the 180 degree seam, so the face cell has to be chosen across the wrap.
		op.OffsetRot = -170;
		Engine.Frames(30);
		// a view of -170 turned -80 by the neck looks to -110: the 90 cell, mirrored as the hair is
		var face = op.GetComponentInChildren<FaceSystem>();
		Assert.Equal((-1,-1),(face.ik,face.ihk));
		Assert.Equal(0.5f,op.transform.Find(FaceQuad).GetComponent<MeshFilter>().mesh.uv.Average(u => u.y),3);
		}

	[Fact]
	public void AMotionStepsThroughItsPosesByTheirWaitsAndLoops(){
		MakeTest();
		// Each entry is a pose index with the number of ticks seen while it was current.
		var visits = new List<(int koma,int ticks)>();
		int count = ALSALIAStatics.myCount;
		// Stops after 400 frames or eight visits, enough for two full loops of three poses and
		// part of a third.
		for(int i = 0;i < 400 && visits.Count < 8;i++){
			Engine.Frame();
			// Frames without a tick are skipped, so only ticks are counted.
			if(count == ALSALIAStatics.myCount)continue;
			count = ALSALIAStatics.myCount;
			// A new entry starts whenever koma changes; the current entry's count grows by one per
			// tick.
			if(visits.Count == 0 || visits.Last().koma != master.koma)visits.Add((master.koma,0));
			visits[visits.Count-1] = (master.koma,visits.Last().ticks+1);
			}
		// a tick is 0.05 s; a pose holds its wait, give or take one tick
		var waits = new[]{200,500,100};
		Assert.Equal(new[]{0,1,2,0,1,2,0,1},visits.Select(v => v.koma));
		// The first and last visits can be cut short by where recording started and stopped, so
		// only the middle ones are timed; for pose 0, 200 / 50 = 4 ticks, allowed 3 to 5.
		foreach(var v in visits.Skip(1).SkipLast(1))Assert.InRange(v.ticks,waits[v.koma]/50-1,waits[v.koma]/50+1);
		}
	
	[Fact]
	public void ACodeSwitchesTheMotionAndAnUnknownOneIsIgnoredWithAWarning(){
		MakeTest();
		op.Motion = "b";
		Engine.Frame();
		Assert.Equal("b",master.playMotion.code);
		var log = new StringWriter();
		var stdout = Console.Out;
		// Console output is captured to read the warning and restored in finally, so a failing
		// assertion does not leave later tests writing into this buffer.
		Console.SetOut(log);
		try{
			op.Motion = "nope";
			Engine.Frames(6);
			}finally{
			Console.SetOut(stdout);
			}
		Assert.Contains("Warning: not found:nope",log.ToString());
		Assert.Equal("b",master.playMotion.code);
		// nowTime still moving shows that b keeps playing after the unknown code.
		float t = master.nowTime;
		Engine.Frames(6);
		Assert.NotEqual(t,master.nowTime);
		}

	/// <summary>
	/// Wraps any angle into -180 up to 180: for 350, (350 + 540) % 360 - 180 = -10; adding 540
	/// makes the sum positive even when C#'s % gives a negative remainder.
	/// </summary>
	static float Turn(float a){return (a%360+540)%360-180;}
	[Fact]
	public void DirMirrorsThePose(){
		MakeTest();
		var spine = op.transform.Find("BaseP/TargetEarth/Earth/Hip/Center/Beat1/Spine");
		Transform left = spine.Find("LeftHand1"), right = spine.Find("RightHand1");
		op.Motion = "b";
		Engine.Frames(60);
		float l = left.localEulerAngles.z, r = right.localEulerAngles.z, rot = op.Rot, x = op.Offset.x;
		Assert.Equal(40,l,2);
		Assert.Equal(20,rot,2);
		op.Dir = true;
		Engine.Frames(60);
		// Mirrored, each hand takes the negated angle the other had, compared after wrapping since
		// localEulerAngles reads 0 to 360.
		Assert.Equal(0,Turn(left.localEulerAngles.z+r),2);
		Assert.Equal(0,Turn(right.localEulerAngles.z+l),2);
		Assert.Equal(-rot,op.Rot,2);
		Assert.Equal(-x,op.Offset.x,3);
		}

	const string FaceQuad = "BaseP/TargetEarth/Earth/Hip/Center/Beat1/Spine/Neck/Beat2/Head/FaceMirror/FaceQuad";
	/// <summary>
	/// The face cell (0 open .. 2 closed) shown after each motion tick.
	/// </summary>
	int[] Blinks(int ticks){
		var uv = op.transform.Find(FaceQuad).GetComponent<MeshFilter>();
		var ret = new int[ticks];
		for(int i = 0;i < ticks;i++){
			int count = ALSALIAStatics.myCount;
			while(count == ALSALIAStatics.myCount)Engine.Frame();
			// The face texture holds three cells across, so the mean u times 3 is the cell index:
			// a mean of 0.5 gives 1.
			ret[i] = (int)(uv.mesh.uv.Average(u => u.x)*3);
			}
		return ret;
		}

	[Fact]
	public void TheFaceBlinksAsItsPatternAndCounterSay(){
		MakeTest();
		op.Face = 0;
		op.BlinkReset(12);
		// The first three ticks are dropped, and the next ten must close and reopen the eyes in
		// steps of two ticks.
		Assert.Equal(new[]{0,0,1,1,2,2,1,1,0,0},Blinks(13).Skip(3));
		op.Face = 1;
		op.BlinkReset(6);
		Assert.Equal(new[]{2,2,1,1,1},Blinks(6).Skip(1));
		op.Face = 2;
		Assert.Equal(2,Blinks(4).Last());
		// fixFace is static, so it is cleared in finally whether or not the asserts pass.
		ALSALIAStatics.fixFace = true;
		try{
			op.Face = 0;
			op.BlinkReset(3);
			Assert.Equal(new[]{2,2},Blinks(2));
			op.BlinkReset(4);
			Assert.Equal(1,Blinks(1)[0]);
			op.Blink = false;
			Assert.Equal(0,Blinks(1)[0]);
			}finally{
			ALSALIAStatics.fixFace = false;
			}
		}

	[Theory]
	[InlineData("suzuranV2","_01_dailySet _02_actionSet _00_standardSet","stand walk run shagami JumpUp JumpDown fly Dash Rush Shot shagamiShot flyShot boring1 boring2")]
	[InlineData("Chimera","defaultSet","stand walk shagami JumpUp JumpDown Attack JumpAttack")]
	public void TheShippedCharactersLoadAndPlayTheirCodes(string chara,string files,string codes){
		Open(Data("CharaData/"+chara+"/data.json"),files.Split(' ').Select(f => Data("MotionData/"+f+".json")).ToArray());
		foreach(var code in codes.Split(' ')){
			op.Motion = code;
			Engine.Frames(3);
			Assert.Equal(code,master.playMotion.code);
			}
		// Inactive hairs are included; both lists leave out components parented straight to the
		// rig root.
		var hairs = op.GetComponentsInChildren<CalcHair>(true).Where(h => h.transform.parent != op.transform).ToArray();
		var cloths = op.GetComponentsInChildren<ALSALIAClothMethod>().Where(c => c.transform.parent != op.transform).ToArray();
		Assert.NotEmpty(hairs);
		Assert.Equal(7,cloths.Length);
		Assert.All(hairs,h => Assert.True(Finite(Verts(h))));
		Assert.All(cloths,c => Assert.True(Finite(Verts(c.transform.Find("Outer")))));
		// Each hair must use its own texture, so no two hair meshes share a main texture.
		Assert.Equal(hairs.Length,hairs.Select(h => h.GetComponent<Renderer>().material.mainTexture).Distinct().Count());
		}
	}
