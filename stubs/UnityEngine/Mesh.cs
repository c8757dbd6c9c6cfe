// Stand-in for the Unity engine, which can't be had here.
using System.Collections.Generic;

namespace UnityEngine{
	/// <summary>
	/// Keeps copies of the arrays it is given, as Unity copies on set and on get.
	/// </summary>
	public class Mesh : Object{
		Vector3[] v = new Vector3[0];
		Vector2[] u = new Vector2[0], u2 = new Vector2[0];
		int[] t = new int[0];
		Color[] c = new Color[0];
		public Vector3[] vertices{get{return (Vector3[])v.Clone();}set{v = (Vector3[])value.Clone();}}
		public Vector2[] uv{get{return (Vector2[])u.Clone();}set{u = (Vector2[])value.Clone();}}
		public Vector2[] uv2{get{return (Vector2[])u2.Clone();}set{u2 = (Vector2[])value.Clone();}}
		public int[] triangles{get{return (int[])t.Clone();}set{t = (int[])value.Clone();}}
		public Color[] colors{get{return (Color[])c.Clone();}set{c = (Color[])value.Clone();}}
		public void RecalculateBounds(){}
		}

	public class MeshFilter : Component{
		public Mesh mesh;
		}

	public class Shader : Object{
		public static Shader Find(string name){return new Shader{name = name};}
		}

	/// <summary>
	/// Keeps its properties; shaders are not run.
	/// </summary>
	public class Material : Object{
		public Shader shader;
		internal Dictionary<string,object> props = new Dictionary<string,object>();
		public Material(Shader shader){this.shader = shader;}
		public Material(Material source){
			shader = source.shader;
			name = source.name;
			props = new Dictionary<string,object>(source.props);
			}
		public void SetFloat(string name,float value){props[name] = value;}
		public void SetInt(string name,int value){props[name] = (float)value;}
		public float GetFloat(string name){return props.TryGetValue(name,out var v) && v is float f ? f : 0.0f;}
		public void SetColor(string name,Color value){props[name] = value;}
		public void SetTexture(string name,Texture value){props[name] = value;}
		public Texture GetTexture(string name){return props.TryGetValue(name,out var v) ? v as Texture : null;}
		public Texture mainTexture{get{return GetTexture("_MainTex");}set{SetTexture("_MainTex",value);}}
		}

	public class Renderer : Component{
		public Material sharedMaterial;
		[System.NonSerialized]Renderer owner;
		public int sortingOrder;
		public string sortingLayerName = "Default";
		/// <summary>
		/// Each renderer's material is its own instance, made on first use.
		/// </summary>
		public Material material{
			get{
				if(owner != this){
					sharedMaterial = sharedMaterial == null ? new Material((Shader)null) : new Material(sharedMaterial);
					owner = this;
					}
				return sharedMaterial;
				}
			set{
				sharedMaterial = value;
				owner = null;
				}
			}
		}

	public class MeshRenderer : Renderer{}
	}
