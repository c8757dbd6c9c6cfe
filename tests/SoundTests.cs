/*
 * Checks the BPM scheduler Rez, AssetBundleManager, Sound2's background music and CaptureMachine
 * by running Engine frames and reading what the audio layer prints to the console. The constructor
 * redirects Console.Out into output, Plays parses and clears it after each frame, and Dispose
 * restores the console and removes the folders written under Resources. For Rez, LoadTestData must
 * come before Run, and Run stores t0 so every play time is measured from Rez.Run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using ALSALIA;
using UnityEngine;
using Xunit;

/// <summary>
/// Rez, AssetBundleManager, Sound2 and CaptureMachine as their callers use them; plays are read from the audio stand-in's lines.
/// </summary>
public class SoundTests : World,IDisposable{
	/// <summary>
	/// Resources folder beside the test binaries; the tests write their clips and JSON here.
	/// </summary>
	static readonly string res = Path.Combine(AppContext.BaseDirectory,"Resources");
	readonly TextWriter console = Console.Out;
	readonly StringWriter output = new StringWriter();
	float t0;

	public SoundTests(){Console.SetOut(output);}
	public new void Dispose(){
		Console.SetOut(console);
		foreach(var d in new[]{"SoundTest","Sounds/BGM/SoundTest"})if(Directory.Exists(Path.Combine(res,d)))Directory.Delete(Path.Combine(res,d),true);
		base.Dispose();
		}

	/// <summary>
	/// Builds a mono 8-bit PCM WAV at 8000 Hz: RIFF size 36 + samples, a 16-byte fmt chunk, byte
	/// rate 8000 and block align 1, then samples of 0x80, the 8-bit midpoint, so it is silent; 80
	/// samples last 10 ms.
	/// </summary>
	static byte[] Wav(int samples){
		var ms = new MemoryStream();
		var w = new BinaryWriter(ms);
		w.Write(Encoding.ASCII.GetBytes("RIFF"));w.Write(36+samples);w.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
		w.Write(16);w.Write((short)1);w.Write((short)1);w.Write(8000);w.Write(8000);w.Write((short)1);w.Write((short)8);
		w.Write(Encoding.ASCII.GetBytes("data"));w.Write(samples);w.Write(Enumerable.Repeat((byte)0x80,samples).ToArray());
		return ms.ToArray();
		}
	/// <summary>
	/// 120 BPM: phase a is 3 + 5 beats, phase b 2 + 2; the SE tagged hit is the file h.
	/// </summary>
	static Dictionary<string,byte[]> Data(){
		// Seven 10 ms clips plus main.json; at 120 BPM a beat is 0.5 s, so partTime 4 makes a 2 s
		// bar and phase a's 3 + 5 beats take 4 s.
		var d = new[]{"a1","a2","a3","b1","b2","b3","h"}.ToDictionary(n => n+".wav",n => Wav(80));
		d["main.json"] = Encoding.UTF8.GetBytes("{\"BPM\":120,\"partTime\":4,\"ses\":[{\"tag\":\"hit\",\"file\":\"h\"}],\"phases\":["
			+"{\"firstSeq\":3,\"secondSeq\":5,\"firstStr\":\"a1\",\"secondStr\":\"a2\",\"changeStr\":\"a3\"},"
			+"{\"firstSeq\":2,\"secondSeq\":2,\"firstStr\":\"b1\",\"secondStr\":\"b2\",\"changeStr\":\"b3\"}]}");
		return d;
		}

	/// <summary>
	/// Runs frames; gives each clip played with its time in seconds after Rez.Run.
	/// </summary>
	List<(string,float)> Plays(float seconds){
		var got = new List<(string,float)>();
		for(float end = Time.time+seconds;Time.time < end;){
			Engine.Frame();
			// Only lines with the 14-character prefix count; the rest of the line is the clip
			// name.
			foreach(var l in output.ToString().Split('\n'))if(l.StartsWith("play one shot "))got.Add((l.Substring(14).Trim(),Time.time-t0));
			// Clearing after each frame keeps a play from being counted again on the next frame.
			output.GetStringBuilder().Clear();
			}
		return got;
		}
	static void Expect(List<(string,float)> got,params (string,float)[] want){
		Assert.Equal(want.Select(w => w.Item1),got.Select(g => g.Item1));
		// Names must match in order; each time may be up to 1 ms early or 20 ms late, about one
		// frame at 60 frames a second.
		for(int i = 0;i < want.Length;i++)Assert.InRange(got[i].Item2,want[i].Item2-0.001f,want[i].Item2+0.02f);
		}
	/// <summary>
	/// Writes the test's BPM file and clips under Resources, loads the scene and Rez's data.
	/// </summary>
	void LoadTestData(){
		Directory.CreateDirectory(Path.Combine(res,"SoundTest/sound"));
		foreach(var f in Data())File.WriteAllBytes(Path.Combine(res,"SoundTest/sound",f.Key),f.Value);
		Scene();
		Rez.LoadJson("SoundTest");
		}
	void Run(){
		Rez.Run();
		t0 = Time.time;
		}
	Rez Scene(){
		Application.LoadScene("Sound");
		// One frame lets the loaded scene's objects exist before Rez is looked up.
		Engine.Frame();
		return Engine.Lookup("Rez").GetComponent<Rez>();
		}

	[Fact]
	public void RezPlaysPartsByBPMAndMovesToTheNextPhaseAfterNext(){
		LoadTestData();
		Assert.Equal(4,Rez.PartTime);
		Run();
		// The head is two seconds after Run and partTime beats more; a2 comes firstSeq beats later.
		Expect(Plays(6),("a1",4),("a2",5.5f));
		// Setting Next ends the current 4 s part with a3 in place of a2; phase b then starts at 12
		// s, and its 2 + 2 beats put b2 1 s later and b1 again at 14.
		Rez.Next = true;
		Expect(Plays(5.9f),("a1",8),("a3",9.5f));
		// PresentNext is false before phase b begins, true once after, then false again.
		Assert.False(Rez.PresentNext());
		Expect(Plays(1.2f),("b1",12),("b2",13));
		Assert.True(Rez.PresentNext());
		Assert.False(Rez.PresentNext());
		Expect(Plays(1),("b1",14));
		Rez.PlaySE("hit");
		Assert.Equal("h",Plays(0.01f).Single().Item1);
		}

	[Fact]
	public void SetTaskPlaysOnItsBeatUntilItsCountRunsOut(){
		LoadTestData();
		Run();
		Plays(4.1f);
		// Of these three requests on eighths of 0.25 s, the test expects two hits, at 4.25 and 4.5
		// s, and no more before a2.
		Rez.SetTask("hit",8);
		Rez.SetTask("hit",8);
		Rez.SetTask("hit",8,2);
		// Eighths of a 2 s bar, counted from two seconds after Run.
		Expect(Plays(1.5f),("h",4.25f),("h",4.5f),("a2",5.5f));
		// On a half-bar grid of 1 s the test expects a single hit, at 6 s, before the next part.
		Rez.SetTask("hit",2);
		Expect(Plays(2.5f),("h",6),("a1",8));
		}

	[Fact]
	public void AssetBundleManagerDownloadsThroughTheProxyAndRezReadsTheBundle(){
		var zip = new MemoryStream();
		// Every test file goes into a zip held in memory, which is served as the bundle body.
		using(var a = new ZipArchive(zip,ZipArchiveMode.Create,true))foreach(var f in Data())using(var s = a.CreateEntry(f.Key).Open())s.Write(f.Value);
		// Port 0 lets the OS choose a free port, read back from LocalEndpoint to build the proxy
		// address.
		var listener = new TcpListener(IPAddress.Loopback,0);
		listener.Start();
		var serve = Task.Run(() => {
			using var c = listener.AcceptTcpClient();
			var s = c.GetStream();
			var r = new StreamReader(s);
			var request = r.ReadLine();
			while(r.ReadLine() != "");
			s.Write(Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: "+zip.Length+"\r\nConnection: close\r\n\r\n"));
			s.Write(zip.ToArray());
			return request;
			});
		var proxy = HttpClient.DefaultProxy;
		// With the listener as default proxy the client sends the absolute URL in its request
		// line, which the test compares.
		HttpClient.DefaultProxy = new WebProxy("http://"+IPAddress.Loopback+":"+((IPEndPoint)listener.LocalEndpoint).Port);
		try{
			Scene();
			var abm = Engine.Lookup("AssetBundleManager").GetComponent<AssetBundleManager>();
			abm.StartCoroutine(abm.LoadAssetBundleCoroutine("soundtest"));
			Engine.Frame();
			// Allows 5 s for the request; the frame before it starts the download.
			Assert.True(serve.Wait(5000));
			Assert.Equal("GET http://assets.example/beyond/res/soundtest HTTP/1.1",serve.Result);
			listener.Stop();
			Rez.LoadJsonFromAssetBundle(abm.AssetBundleCache);
			abm.AssetEnd();
			// After AssetEnd the cache must no longer give main.
			Assert.Null(abm.AssetBundleCache.LoadAsset<TextAsset>("main"));
			Run();
			Expect(Plays(6),("a1",4),("a2",5.5f));
			Rez.PlaySE("hit");
			Assert.Equal("h",Plays(0.01f).Single().Item1);
			}finally{
			// The default proxy is process-wide, so it is restored even when an assertion fails.
			HttpClient.DefaultProxy = proxy;
			listener.Stop();
			}
		}

	[Fact]
	public void Sound2FadesTheBGMInAndOutAndKeepsTheSameName(){
		Directory.CreateDirectory(Path.Combine(res,"Sounds/BGM/SoundTest"));
		File.WriteAllBytes(Path.Combine(res,"Sounds/BGM/SoundTest/bgm.wav"),Wav(8000));
		Engine.Frame();
		// With a 1 s fade-in, volume starts at 0 and is near half after 30 frames.
		Sound2.PlayBGM("SoundTest/bgm",1);
		var bgm = Engine.Lookup("Sound").GetComponent<AudioSource>();
		Assert.True(bgm.isPlaying && bgm.loop);
		Assert.Equal(0,bgm.volume);
		Engine.Frames(30);
		Assert.InRange(bgm.volume,0.45f,0.55f);
		// Asking for the same name again must neither restart the clip nor reset the fade; only
		// one play line appears.
		Sound2.PlayBGM("SoundTest/bgm");
		Assert.InRange(bgm.volume,0.45f,0.55f);
		Engine.Frames(31);
		Assert.Equal(1,bgm.volume);
		Assert.Equal("play bgm\n",output.ToString().Replace("\r",""));
		// A 0.5 s fade-out is half done after 15 frames and has stopped the source after 31.
		Engine.Lookup("Sound").GetComponent<Sound2>().StartCoroutine(Sound2.FadeOutBGM(0.5f));
		Engine.Frames(15);
		Assert.InRange(bgm.volume,0.45f,0.55f);
		Engine.Frames(16);
		Assert.False(bgm.isPlaying);
		// Playing again after a fade-out must start at full volume.
		Sound2.PlayBGM("SoundTest/bgm");
		Assert.True(bgm.isPlaying);
		Assert.Equal(1,bgm.volume);
		}

	[Fact]
	public void RecordSecWritesNumberedFramesIntoRecordWhenTheRigIsIdleOnce(){
		// Files already in record are noted, so only new ones are checked and deleted.
		var before = Directory.GetFiles("record").ToHashSet();
		LoadRig("file://"+Application.dataPath+"/../CharaData/suzuranV2/data.json","file://"+Application.dataPath+"/../MotionData/_00_standardSet.json");
		var machine = new GameObject("CaptureMachine").AddComponent<CaptureMachine>();
		machine.RecordSec(0.5f);
		try{
			Engine.Frames(59);
			// No file may appear within the first 59 frames.
			Assert.Empty(Directory.GetFiles("record").Except(before));
			Engine.Frames(41);
			var made = Directory.GetFiles("record").Except(before).OrderBy(f => f).ToArray();
			// A tick every 0.05 s resets idleCount, so one frame in three is written.
			Assert.InRange(made.Length,9,11);
			// Drops the last eight characters, four digits and .png, to get the shared stem;
			// numbering must run from 0000 without gaps.
			var stem = made[0].Substring(0,made[0].Length-8);
			Assert.Equal(Enumerable.Range(0,made.Length).Select(i => stem+i.ToString("D4")+".png"),made);
			Assert.Equal((512,320),Size(made[0]));
			}finally{
			foreach(var f in Directory.GetFiles("record").Except(before))File.Delete(f);
			}
		}
	}
