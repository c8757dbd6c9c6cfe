// Stand-in for the Unity engine, which can't be had here.
using System.IO;
using System.Linq;

namespace UnityEngine{
	public static class Application{
		/// <summary>
		/// The folder the host keeps its scene files in.
		/// </summary>
		public static string scenesFolder = "Scenes";
		static string pending;
		public static string loadedLevelName{get;private set;}
		public static string dataPath{get{return Path.Combine(Directory.GetCurrentDirectory(),"src").Replace('\\','/');}}

		public static void LoadLevel(string name){pending = name;}
		/// <summary>
		/// Loads a scene at once: what DontDestroyOnLoad did not keep is destroyed.
		/// </summary>
		public static void LoadScene(string name){
			foreach(var g in Engine.objects.ToArray()){
				if(g.transform.parent == null && !g.keep)Engine.DestroyNow(g);
				}
			loadedLevelName = name;
			ObjectFormat.LoadScene(File.ReadAllText(Path.Combine(scenesFolder,name+".json")));
			}
		internal static void SwitchScene(){
			if(pending == null)return;
			var name = pending;
			pending = null;
			LoadScene(name);
			}
		/// <summary>
		/// Writes a PNG of the screen image.
		/// </summary>
		public static void CaptureScreenshot(string filename){File.WriteAllBytes(filename,Screen.image.EncodeToPNG());}
		}

	public static class Screen{
		public static int width = 1024, height = 640;
		static Texture2D screen;
		/// <summary>
		/// The image the cameras would render into; no renderer draws on it.
		/// </summary>
		internal static Texture2D image{
			get{
				if(screen == null || screen.width != width || screen.height != height)screen = new Texture2D(width,height);
				return screen;
				}
			}
		public static void SetResolution(int w,int h,bool fullscreen){width = w;height = h;}
		}
	}
