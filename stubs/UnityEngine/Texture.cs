// Stand-in for the Unity engine, which can't be had here.
using System;
using System.IO;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine{
	public enum TextureFormat{RGB24 = 3,RGBA32 = 4}
	public enum FilterMode{Point,Bilinear}

	public class Texture : Object{
		public virtual int width{get;protected set;}
		public virtual int height{get;protected set;}
		public FilterMode filterMode = FilterMode.Bilinear;
		}

	/// <summary>
	/// Real pixels, rows bottom-up as Unity gives them.
	/// </summary>
	public class Texture2D : Texture{
		internal Color[] pixels;

		public Texture2D(int width,int height) : this(width,height,TextureFormat.RGBA32,true){}
		/// <summary>
		/// The format and mipChain arguments are ignored: every texture here holds one Color per
		/// pixel, where Unity stores the given format.
		/// </summary>
		public Texture2D(int width,int height,TextureFormat format,bool mipChain){Resize(width,height);}
		void Resize(int w,int h){
			width = w;
			height = h;
			pixels = new Color[w*h];
			}

		public Color GetPixel(int x,int y){return pixels[Math.Clamp(y,0,height-1)*width+Math.Clamp(x,0,width-1)];}
		public void SetPixel(int x,int y,Color c){pixels[y*width+x] = c;}
		public Color[] GetPixels(){return (Color[])pixels.Clone();}
		public Color32[] GetPixels32(){return Array.ConvertAll(pixels,c => (Color32)c);}
		public void SetPixels(Color[] colors){Array.Copy(colors,pixels,pixels.Length);}
		public void SetPixels32(Color32[] colors){SetPixels(Array.ConvertAll(colors,c => (Color)c));}
		/// <summary>
		/// Empty here, since pixels are read straight from the array; in Unity, Apply uploads the
		/// changes to the GPU.
		/// </summary>
		public void Apply(){}

		/// <summary>
		/// Copies pixels from the screen image, the one a camera would render into.
		/// </summary>
		public void ReadPixels(Rect source,int destX,int destY){
			var src = Screen.image;
			for(int y = 0;y < (int)source.height;y++)for(int x = 0;x < (int)source.width;x++){
				int dx = destX+x, dy = destY+y;
				if(dx < width && dy < height)pixels[dy*width+dx] = src.GetPixel((int)source.x+x,(int)source.y+y);
				}
			}

		public bool LoadImage(byte[] data){
			var img = ImageResult.FromMemory(data,StbImageSharp.ColorComponents.RedGreenBlueAlpha);
			Resize(img.Width,img.Height);
			for(int y = 0;y < height;y++)for(int x = 0;x < width;x++){
				int i = ((height-1-y)*width+x)*4;
				pixels[y*width+x] = new Color32(img.Data[i],img.Data[i+1],img.Data[i+2],img.Data[i+3]);
				}
			return true;
			}

		public byte[] EncodeToPNG(){
			var data = new byte[width*height*4];
			for(int y = 0;y < height;y++)for(int x = 0;x < width;x++){
				Color32 c = pixels[y*width+x];
				int i = ((height-1-y)*width+x)*4;
				data[i] = c.r;data[i+1] = c.g;data[i+2] = c.b;data[i+3] = c.a;
				}
			using var ms = new MemoryStream();
			new ImageWriter().WritePng(data,width,height,StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha,ms);
			return ms.ToArray();
			}
		}

	public class RenderTexture : Texture{
		internal Texture2D image;
		public RenderTexture(int width,int height,int depth){
			this.width = width;
			this.height = height;
			image = new Texture2D(width,height);
			}
		}
	}
