// Stand-in for the Unity engine, which can't be had here.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Text;

namespace UnityEngine{
	public class TextAsset : Object{
		public string text{get;}
		internal TextAsset(byte[] bytes){
			text = Encoding.UTF8.GetString(bytes);
			}
		}

	/// <summary>
	/// Reads the Resources folder beside the built game.
	/// </summary>
	public static class Resources{
		static Dictionary<string,Object> loaded = new Dictionary<string,Object>();
		internal static string folder = Path.Combine(AppContext.BaseDirectory,"Resources");

		public static Object Load(string path){
			if(loaded.TryGetValue(path,out var o))return o;
			var dir = Path.GetDirectoryName(Path.Combine(folder,path));
			var file = Directory.Exists(dir) ? Directory.GetFiles(dir,Path.GetFileName(path)+".*").FirstOrDefault() : null;
			if(file == null)return null;
			return loaded[path] = FromBytes(Path.GetFileNameWithoutExtension(file),Path.GetExtension(file),File.ReadAllBytes(file));
			}
		public static T Load<T>(string path) where T : Object{return Load(path) as T;}
		public static Object Load(string path,Type type){
			var o = Load(path);
			return type.IsInstanceOfType(o) ? o : null;
			}
		public static void UnloadUnusedAssets(){}

		/// <summary>
		/// An asset from a file's bytes, by its extension.
		/// </summary>
		internal static Object FromBytes(string name,string ext,byte[] bytes){
			Object o;
			switch(ext.ToLowerInvariant()){
				case ".prefab": o = ObjectFormat.LoadPrefab(Encoding.UTF8.GetString(bytes)); break;
				case ".png": case ".jpg": var t = new Texture2D(2,2); t.LoadImage(bytes); o = t; break;
				case ".wav": o = new AudioClip(bytes); break;
				default: o = new TextAsset(bytes); break;
				}
			o.name = name;
			return o;
			}
		}

	/// <summary>
	/// A zip of assets, each found by its name without extension.
	/// </summary>
	public class AssetBundle : Object{
		Dictionary<string,Object> assets = new Dictionary<string,Object>();
		internal AssetBundle(byte[] zip){
			using var archive = new ZipArchive(new MemoryStream(zip));
			foreach(var e in archive.Entries){
				using var ms = new MemoryStream();
				e.Open().CopyTo(ms);
				assets[Path.GetFileNameWithoutExtension(e.Name)] = Resources.FromBytes(Path.GetFileNameWithoutExtension(e.Name),Path.GetExtension(e.Name),ms.ToArray());
				}
			}
		public T LoadAsset<T>(string name) where T : Object{return assets.TryGetValue(name,out var o) ? o as T : null;}
		public void Unload(bool unloadAllLoadedObjects){assets.Clear();}
		}

	/// <summary>
	/// Reads file:// URLs and fetches http(s) ones (through HttpClient.DefaultProxy, which
	/// the http_proxy variable sets) at once, so runs repeat exactly: it is done when made.
	/// </summary>
	public class WWW : IDisposable{
		static Dictionary<string,byte[]> cache = new Dictionary<string,byte[]>();
		AssetBundle bundle;
		string cacheKey;
		public string url{get;}
		public byte[] bytes{get;private set;}

		public WWW(string url){
			this.url = url;
			try{
				if(url.StartsWith("file://")){
					bytes = File.ReadAllBytes(url.Substring(7));
					}else{
					using var client = new HttpClient();
					bytes = client.GetByteArrayAsync(url).GetAwaiter().GetResult();
					}
				}catch(Exception){
				bytes = new byte[0];
				}
			}
		WWW(string url,byte[] bytes){
			this.url = url;
			this.bytes = bytes;
			}
		/// <summary>
		/// A bundle downloaded before at this URL and version comes from the cache, with no request.
		/// </summary>
		public static WWW LoadFromCacheOrDownload(string url,int version){
			var key = url+"#"+version;
			var w = cache.TryGetValue(key,out var d) ? new WWW(url,d) : new WWW(url);
			w.cacheKey = key;
			return w;
			}

		public bool isDone{get{return true;}}
		public string text{get{return Encoding.UTF8.GetString(bytes);}}
		public Texture2D texture{
			get{
				var t = new Texture2D(2,2);
				t.LoadImage(bytes);
				return t;
				}
			}
		public AssetBundle assetBundle{
			get{
				if(bundle == null && bytes.Length > 0){
					bundle = new AssetBundle(bytes){name = Path.GetFileName(url)};
					if(cacheKey != null)cache[cacheKey] = bytes;
					}
				return bundle;
				}
			}
		public void Dispose(){}
		}
	}
