/*
 * Drives the ActionTest and Chimera scenes headless through Host.Run commands: loading a scene,
 * stepping frames, holding keys and calling methods. Each test then checks the player's state by
 * reading private fields through reflection. Start loads a scene, runs frames and returns the
 * player's Lives component. Motion and Mode read the player's current motion name and mode from
 * those fields. Out captures what the commands print, so tests can look for sounds played, such as
 * "fire5".
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The ActionTest and Chimera scenes, driven through the example's commands.
/// </summary>
public class ActionTests : World{
	/// <summary>
	/// Runs the scene for the given number of frames and returns the first component on the named
	/// object that is a Lives; First throws if there is none.
	/// </summary>
	static Component Start(string scene = "ActionTest",string player = "Player",int frames = 150){
		Host.Run("scene "+scene);
		Host.Run("frames "+frames);
		return Engine.Lookup(player).GetComponents<Component>().First(c => c is Lives);
		}
	/// <summary>
	/// Walks from the runtime type up through its base types until one declares a field of that
	/// name, public or not. DeclaredOnly with NonPublic is what finds a base class's private
	/// fields. The loop has no stop, so an unknown name ends in an exception once the walk passes
	/// object.
	/// </summary>
	static object Get(object o,string name){
		for(var t = o.GetType();;t = t.BaseType){
			var f = t.GetField(name,BindingFlags.Instance|BindingFlags.NonPublic|BindingFlags.Public|BindingFlags.DeclaredOnly);
			if(f != null)return f.GetValue(o);
			}
		}
	/// <summary>
	/// The current motion name, held in the now field of the player's mOperator, e.g. "stand",
	/// "walk" or "JumpUp".
	/// </summary>
	static string Motion(object p){return (string)Get(Get(p,"mOperator"),"now");}
	/// <summary>
	/// The mode field as text, e.g. "FLY", "DASH" or "A_DASH".
	/// </summary>
	static string Mode(object p){return Get(p,"mode").ToString();}
	/// <summary>
	/// Console output is redirected only while the lines run, and finally restores it even when a
	/// command throws.
	/// </summary>
	static string Out(params string[] lines){
		var was = Console.Out;
		var w = new StringWriter();
		Console.SetOut(w);
		try{foreach(var l in lines)Host.Run(l);}finally{Console.SetOut(was);}
		return w.ToString();
		}
	/// <summary>
	/// A double tap: a short press, a pause, then the key held.
	/// </summary>
	static void DoubleTap(string key,int hold){
		// Pressed for 2 frames, released for 3, then held for hold frames.
		Host.Run("key "+key+" 2");
		Host.Run("frames 3");
		Host.Run("key "+key+" "+hold);
		}
	/// <summary>
	/// Steps one frame at a time and keeps the highest world y seen, starting from 0, so a body
	/// that never rises gives 0.
	/// </summary>
	static float Peak(Transform t,int frames){
		float m = 0;
		for(int i = 0;i < frames;i++){
			Host.Run("frames 1");
			m = Mathf.Max(m,t.position.y);
			}
		return m;
		}

	[Fact]
	public void TheLoadedPlayerStandsOnTheFloor(){
		var p = Start();
		Assert.True((bool)Get(p,"loaded"));
		Assert.Equal("stand",Motion(p));
		Assert.True((bool)Get(p,"ground"));
		Host.Run("frames 30");
		Assert.Equal(0.0f,p.transform.position.y,3);
		Assert.Equal(0.0f,p.transform.position.x,3);
		// The lower sole is compared with the floor after rounding to one decimal.
		Assert.Equal(0.0f,Mathf.Min(Engine.Lookup("LeftSole").transform.position.y,Engine.Lookup("RightSole").transform.position.y),1);
		}

	[Fact]
	public void AnArrowWalksThatWay(){
		var p = (Lives)Start();
		Host.Run("key LeftArrow 30");
		// Walking is about 0.02 per frame: 30 frames left reach -0.6, then 60 frames right cover
		// 1.2 to reach 0.6. Dir is true while facing left.
		Assert.Equal(-0.6f,p.transform.position.x,1);
		Assert.Equal("walk",Motion(p));
		Assert.True(p.Dir);
		Host.Run("key RightArrow 60");
		Assert.Equal(0.6f,p.transform.position.x,1);
		Assert.False(p.Dir);
		}

	[Fact]
	public void UpJumpsAndLandsBackDownThenUpJumpsHigher(){
		var p = Start();
		Host.Run("key UpArrow 1");
		Assert.Equal("JumpUp",Motion(p));
		// A plain jump must peak between 1.1 and 1.4 within 90 frames and be back on the floor by
		// then.
		Assert.InRange(Peak(p.transform,90),1.1f,1.4f);
		Assert.Equal(0.0f,p.transform.position.y,3);
		Assert.True((bool)Get(p,"ground"));
		Assert.Equal("stand",Motion(p));
		// Down pressed the frame before Up gives the higher jump, peaking between 2.2 and 2.5.
		Host.Run("key DownArrow 1");
		Host.Run("key UpArrow 1");
		Assert.InRange(Peak(p.transform,120),2.2f,2.5f);
		Assert.Equal(0.0f,p.transform.position.y,3);
		}

	[Fact]
	public void UpInTheAirFliesAndADoubleTapThereDashes(){
		var p = Start();
		Host.Run("key UpArrow 1");
		Host.Run("frames 10");
		// Up again 10 frames into the jump, while in the air, switches to flying.
		Host.Run("key UpArrow 20");
		Assert.Equal("FLY",Mode(p));
		Assert.Equal("fly",Motion(p));
		// facing right, a double tap on the left arrow turns the dash that way
		var x = p.transform.position.x;
		DoubleTap("LeftArrow",20);
		Assert.Equal("FLYDASH",Mode(p));
		Assert.Equal("Dash",Motion(p));
		Assert.True(((Lives)p).Dir);
		// The dash must carry the player more than 0.3 to the left within its 20 held frames.
		Assert.True(p.transform.position.x < x-0.3f);
		Host.Run("frames 300");
		Assert.Equal(0.0f,p.transform.position.y,3);
		Assert.Equal("A_DASH",Mode(p));
		}

	[Fact]
	public void ADoubleTapStartsTheDashAndReleaseSlides(){
		var p = Start();
		DoubleTap("RightArrow",30);
		Assert.Equal("DASH",Mode(p));
		Assert.Equal("run",Motion(p));
		// At walking pace, 32 pressed frames come to about 0.64, so passing 0.8 shows the dash
		// runs faster.
		Assert.True(p.transform.position.x > 0.8f);
		var x = p.transform.position.x;
		Host.Run("frames 60");
		Assert.Equal("A_DASH",Mode(p));
		// After release the player keeps sliding, more than 0.3 further within 60 frames.
		Assert.True(p.transform.position.x > x+0.3f);
		}

	[Fact]
	public void ZFiresAFire1AheadThatHitsTheTarget(){
		var p = Start();
		var target = Engine.Lookup("Target").transform;
		Host.Run("key Z 1");
		Assert.Equal("Shot",Motion(p));
		Host.Run("frames 20");
		var bullet = Engine.Lookup("Fire1(Clone)");
		Assert.True(bullet.transform.position.x > 1.0f);
		// A standing shot flies at height 0.95 and is gone within the next 60 frames.
		Assert.Equal(0.95f,bullet.transform.position.y,3);
		Host.Run("frames 60");
		Assert.Null(Engine.Lookup("Fire1(Clone)"));
		Host.Run("key LeftArrow 1");
		Host.Run("key Z 1");
		var log = "";
		// Steps up to 60 frames one at a time and stops at the frame whose output names fire5, so
		// the checks below start right at the hit.
		for(int i = 0;i < 60 && !log.Contains("fire5");i++)log += Out("frames 1");
		Assert.Contains("play one shot fire5",log);
		var x = target.position.x;
		Host.Run("frames 4");
		// Exact equality: the target stays put for 4 frames after the hit sound and only then
		// moves left.
		Assert.Equal(x,target.position.x);
		Assert.Null(Engine.Lookup("Fire1(Clone)"));
		Host.Run("frames 30");
		Assert.True(target.position.x < x-0.2f);
		}

	[Fact]
	public void DownAndZShootsCrouchingAndLower(){
		var p = Start();
		// Both keys go down in the same frame.
		Host.Run("key DownArrow+Z 1");
		Assert.Equal("shagamiShot",Motion(p));
		Host.Run("key DownArrow 10");
		// The crouching shot flies at 0.65, lower than the standing shot's 0.95.
		Assert.Equal(0.65f,Engine.Lookup("Fire1(Clone)").transform.position.y,3);
		}

	[Fact]
	public void ZDuringADashBurnsIntoTheTargetThenWaits(){
		var p = Start();
		var target = Engine.Lookup("Target").transform;
		var burning = Engine.Lookup("Player/Burning");
		DoubleTap("LeftArrow",10);
		// Z comes during the dash; the output is kept so the hit sound can be checked later.
		var log = Out("key Z 1","frames 2");
		Assert.Equal("BURNING",Mode(p));
		Assert.Equal("Rush",Motion(p));
		Assert.True(burning.activeSelf);
		// The player's collider is off while burning and is back on once the mode is A_DASH.
		Assert.False(p.GetComponent<Collider>().enabled);
		log += Out("frames 40");
		Assert.Equal("WAIT",Mode(p));
		Assert.False(burning.activeSelf);
		Assert.Contains("fire5",log);
		Assert.True(target.position.x < -2.6f);
		Host.Run("frames 30");
		Assert.Equal("A_DASH",Mode(p));
		Assert.True(p.GetComponent<Collider>().enabled);
		}

	[Fact]
	public void IdlePastSixSecondsPlaysBoring1(){
		var p = Start();
		Host.Run("key RightArrow 1");
		// After the key, 351 frames at 1/60 s come to about 5.85 s, short of six; 20 more take it
		// past to about 6.18 s.
		Host.Run("frames 350");
		Assert.Equal("stand",Motion(p));
		Host.Run("frames 20");
		Assert.Equal("boring1",Motion(p));
		}

	[Fact]
	public void EscapeGoesToTheTopMenu(){
		Start();
		Host.Run("key Escape 1");
		// Escape loads TopMenu, and the ActionTest objects, the player among them, are gone.
		Assert.Equal("TopMenu",Application.loadedLevelName);
		Assert.Null(Engine.Lookup("Player"));
		}

	[Fact]
	public void TheSelectorListsCharactersAndAPickDuringTheFirstLoadReplacesIt(){
		var p = Start(frames: 2);
		var names = Engine.Lookup("MGUI/Selector").GetComponent<Dropdown>().options.Select(o => o.text).ToList();
		// Sorted ordinally, so the names are checked as a set; the next line checks that the
		// prompt comes first.
		Assert.Equal(new[]{"Chimera","choose a character","suzuranV2"},names.OrderBy(n => n,StringComparer.Ordinal));
		Assert.Equal("choose a character",names[0]);
		// Picking Chimera only 2 frames in, during the first load, must throw nothing and leave
		// the player on the Chimera folder with one child under eee.
		var log = Out("call MGUI OnValueChanged "+names.IndexOf("Chimera"),"frames 150");
		Assert.DoesNotContain("Exception",log);
		Assert.Equal("Chimera",Get(p,"folderName"));
		Assert.Equal(1,Engine.Lookup("Player/eee").transform.childCount);
		Assert.Equal("stand",Motion(p));
		var before = Get(p,"mOperator");
		// Picking index 0, the prompt, changes nothing: the same operator object stays and walking
		// still works.
		Host.Run("call MGUI OnValueChanged 0");
		Host.Run("key RightArrow 30");
		Assert.Same(before,Get(p,"mOperator"));
		Assert.Equal("walk",Motion(p));
		}

	[Fact]
	public void RSavesEveryThirdFrameForTwelveSecondsFromASecondLater(){
		Start(frames: 1);
		// The screen is 64x40 for this test; finally deletes the saved files and sets 1024x640
		// back.
		Screen.SetResolution(64,40,false);
		try{
			Host.Run("key R");
			Host.Run("frames 59");
			Assert.Empty(Shots());
			// A second of 1/60 s frames comes to 60 or 61 as float rounding goes.
			Host.Run("frames 2");
			Assert.Equal(new[]{"test0000.png"},Shots());
			Host.Run("frames 720");
			// 720 frames at 1/60 s are 12 seconds; saving every third frame gives 240 files named
			// by frame, test0000, test0003 up to test0717.
			Assert.Equal(Enumerable.Range(0,240).Select(i => "test"+(3*i).ToString("D4")+".png"),Shots());
			}finally{
			foreach(var f in Directory.GetFiles("Record","test*.png"))File.Delete(f);
			Screen.SetResolution(1024,640,false);
			}
		}
	/// <summary>
	/// The PNGs named test* in Record, sorted by name, which is frame order thanks to the
	/// four-digit padding.
	/// </summary>
	static string[] Shots(){return Directory.GetFiles("Record","test*.png").Select(Path.GetFileName).OrderBy(n => n).ToArray();}

	[Fact]
	public void ChimeraWalksJumpsAndAttacksInTheAir(){
		// The Chimera scene, where the player object is itself named Chimera.
		var c = Start("Chimera","Chimera");
		Assert.Equal("stand",Motion(c));
		Host.Run("key RightArrow 30");
		Assert.Equal(0.6f,c.transform.position.x,1);
		Assert.Equal("walk",Motion(c));
		Host.Run("key UpArrow 1");
		Host.Run("frames 5");
		Host.Run("key Z 1");
		Host.Run("frames 5");
		// Z pressed 5 frames into the jump gives JumpAttack while the player is still above 0.3;
		// 90 frames later it has landed and stands.
		Assert.True(c.transform.position.y > 0.3f);
		Assert.Equal("JumpAttack",Motion(c));
		Host.Run("frames 90");
		Assert.Equal(0.0f,c.transform.position.y,3);
		Assert.Equal("stand",Motion(c));
		}
	}
