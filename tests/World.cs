using System;
using System.Collections;
using System.IO;
using ALSALIAInterface;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Every test starts from an empty world, with the repository root as working directory.
/// </summary>
public abstract class World : IDisposable{
	protected World(){
		var dir = AppContext.BaseDirectory;
		while(!File.Exists(Path.Combine(dir,"src","Assembly-CSharp.csproj")))dir = Path.GetDirectoryName(dir);
		Directory.SetCurrentDirectory(dir);
		Application.scenesFolder = "example/Scenes";
		Engine.Clear();
		}
	/// <summary>
	/// A rig with the character loaded, then each motion file, each waiting on the one before.
	/// </summary>
	protected static ALSALIAOperator LoadRig(string chara,params string[] motions){
		var op = ALSALIAOperator.Create(null);
		bool loaded = false;
		IEnumerator Load(){
			yield return op.StartCoroutine(op.LoadCharacter(chara));
			foreach(var m in motions)yield return op.StartCoroutine(op.LoadMotion(m));
			loaded = true;
			}
		op.StartCoroutine(Load());
		for(int i = 0;i < 300 && !loaded;i++)Engine.Frame();
		Assert.True(loaded);
		return op;
		}
	/// <summary>
	/// A PNG's width and height, from its header.
	/// </summary>
	protected static (int,int) Size(string path){
		var b = File.ReadAllBytes(path);
		return (b[16]<<24|b[17]<<16|b[18]<<8|b[19],b[20]<<24|b[21]<<16|b[22]<<8|b[23]);
		}
	public void Dispose(){
		foreach(KeyCode k in Enum.GetValues(typeof(KeyCode)))Input.SetKey(k,false);
		Engine.Clear();
		}
	}
