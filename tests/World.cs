using System;
using System.IO;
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
	public void Dispose(){
		foreach(KeyCode k in Enum.GetValues(typeof(KeyCode)))Input.SetKey(k,false);
		Engine.Clear();
		}
	}
