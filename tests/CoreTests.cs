/*
 * Unit checks for the smoothing filters and for Norterm bodies under World's frame loop. The
 * filters are fed samples directly; the physics cases build a doll with a rigidbody and a raised
 * capsule, step Engine frames, and read its transform.
 */
using UnityEngine;
using Xunit;

public class FilterTests{
	[Fact]
	public void IIRSettlesOnAStepAndZPassesThrough(){
		var f = new IIR(0.1f);
		f.Put(Vector3.zero);
		Vector3 o = Vector3.zero;
		// Starting from a zero sample, 200 unit samples must bring the output to 1 within three
		// decimals.
		for(int i = 0;i < 200;i++)o = f.Put(Vector3.one);
		Assert.Equal(1.0f,o.x,3);
		// While Z is set the test expects Put to return its input exactly; after clearing it, the
		// next output must still be 5 to three places.
		f.Z = true;
		Assert.Equal(5.0f,f.Put(Vector3.one*5).y);
		f.Z = false;
		Assert.Equal(5.0f,f.Put(Vector3.one*5).z,3);
		}

	[Fact]
	public void IIR1dFirstSampleAndHackFillTheHistory(){
		var f = new IIR1d(0.1f);
		// The first sample must come back as is, and Hack(7) must leave the filter so that one Put
		// of 7 already gives 7.
		Assert.Equal(3.0f,f.Put(3.0f),4);
		float o = 0;
		for(int i = 0;i < 200;i++)o = f.Put(-2.0f);
		Assert.Equal(-2.0f,o,3);
		f.Hack(7.0f);
		Assert.Equal(7.0f,f.Put(7.0f),4);
		}
	}

public class LivesTests : World{
	static Norterm Drop(float y){
		var g = new GameObject("Doll");
		g.transform.position = new Vector3(0,y,0);
		g.AddComponent<Rigidbody>();
		g.AddComponent<CapsuleCollider>().center = new Vector3(0,1,0);
		return g.AddComponent<Norterm>();
		}
	static void Floor(){
		var f = new GameObject("Floor");
		// A box 1 high centred at y = -0.5 has its top at 0, where the doll must come to rest; it
		// spans x from -10 to 10.
		f.transform.position = new Vector3(0,-0.5f,0);
		f.AddComponent<BoxCollider>().size = new Vector3(20,1,1);
		f.AddComponent<EarthWork>();
		}

	[Fact]
	public void FallsUntilTheFloorGroundsIt(){
		var n = Drop(1.0f);
		Engine.Frames(10);
		Assert.True(n.transform.position.y < 0.9f);
		Floor();
		Engine.Frames(120);
		Assert.Equal(0.0f,n.transform.position.y,3);
		var air = Drop(1.0f);
		// x = 50 is outside the floor's 20-unit width, so this doll must keep falling.
		air.transform.position = new Vector3(50,5,0);
		Engine.Frames(60);
		Assert.True(air.transform.position.y < 0.0f);
		}

	[Fact]
	public void HitStopPausesForThatLong(){
		var n = Drop(10.0f);
		Engine.Frames(2);
		n.HitStop(0.5f);
		float y = n.transform.position.y;
		// At 60 frames a second, 29 frames stay inside the 0.5 s stop and three more pass its end.
		Engine.Frames(29);
		Assert.Equal(y,n.transform.position.y);
		Engine.Frames(3);
		Assert.True(n.transform.position.y < y);
		}

	[Fact]
	public void CheckLogLetsAnAttackerHitOncePerInterval(){
		var n = Drop(0.0f);
		var a = new GameObject("A").AddComponent<Attacker>();
		var b = new GameObject("B").AddComponent<Attacker>();
		Assert.True(n.CheckLog(a,1.0f));
		// A second hit by the same component within the 1 s interval is refused, another component
		// keeps its own entry, and 62 frames (just over a second) free the first again.
		Assert.False(n.CheckLog(a,1.0f));
		Assert.True(n.CheckLog(b,1.0f));
		Engine.Frames(62);
		Assert.True(n.CheckLog(a,1.0f));
		}
	}
