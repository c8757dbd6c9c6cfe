// Stand-in for the Unity engine, which can't be had here.
// No renderer draws: the screen image stays blank, at the screen's size.
using System.Linq;

namespace UnityEngine{
	public class Camera : Behaviour{
		public RenderTexture targetTexture;
		public void SetReplacementShader(Shader shader,string replacementTag){}

		/// <summary>
		/// The render step: OnRenderImage on the behaviours of each camera object, chained.
		/// </summary>
		internal static void Render(){
			foreach(var cam in Engine.Behaviours().OfType<Camera>().ToList()){
				var effects = cam.gameObject.components.OfType<MonoBehaviour>().Where(m => m.enabled && Engine.Find(m.GetType(),"OnRenderImage") != null).ToList();
				if(effects.Count == 0)continue;
				var source = new RenderTexture(Screen.width,Screen.height,0);
				for(int i = 0;i < effects.Count;i++){
					var dest = i == effects.Count-1 ? cam.targetTexture : new RenderTexture(Screen.width,Screen.height,0);
					Engine.Call(effects[i],"OnRenderImage",source,dest);
					source = dest;
					}
				}
			}
		}

	public static class Graphics{
		/// <summary>
		/// Copies the pixels; the material's shader is not run. A null destination is the screen.
		/// </summary>
		public static void Blit(Texture source,RenderTexture dest,Material mat = null){
			var from = source is RenderTexture r ? r.image : (Texture2D)source;
			var to = dest == null ? Screen.image : dest.image;
			if(from.width == to.width && from.height == to.height){
				System.Array.Copy(from.pixels,to.pixels,to.pixels.Length);
				return;
				}
			for(int y = 0;y < to.height;y++)for(int x = 0;x < to.width;x++)to.SetPixel(x,y,from.GetPixel(x*from.width/to.width,y*from.height/to.height));
			}
		}

	public static class GUIUtility{
		public static string systemCopyBuffer = "";
		}
	}
