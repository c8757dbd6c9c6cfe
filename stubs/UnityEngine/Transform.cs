// Stand-in for the Unity engine, which can't be had here.
using System.Collections.Generic;

namespace UnityEngine{
	public class Transform : Component{
		internal Transform parent0;
		internal List<Transform> children = new List<Transform>();
		public Vector3 localPosition = Vector3.zero;
		public Quaternion localRotation = Quaternion.identity;
		public Vector3 localScale = Vector3.one;

		public Transform parent{get{return parent0;}set{SetParent(value,true);}}
		public Transform root{get{return parent0 == null ? this : parent0.root;}}
		public int childCount{get{return children.Count;}}

		public void SetParent(Transform p,bool worldPositionStays = true){
			Vector3 pos = position, sc = lossyScale;
			Quaternion rot = rotation;
			if(parent0 != null)parent0.children.Remove(this);
			parent0 = p;
			if(p != null)p.children.Add(this);
			if(!worldPositionStays)return;
			position = pos;
			rotation = rot;
			var ps = p == null ? Vector3.one : p.lossyScale;
			localScale = new Vector3(Div(sc.x,ps.x),Div(sc.y,ps.y),Div(sc.z,ps.z));
			}
		static float Div(float a,float b){return b == 0.0f ? 0.0f : a/b;}

		public Vector3 position{
			get{return parent0 == null ? localPosition : parent0.TransformPoint(localPosition);}
			set{localPosition = parent0 == null ? value : parent0.InverseTransformPoint(value);}
			}
		public Quaternion rotation{
			get{return parent0 == null ? localRotation : parent0.rotation*localRotation;}
			set{localRotation = parent0 == null ? value : Quaternion.Inverse(parent0.rotation)*value;}
			}
		public Vector3 eulerAngles{get{return rotation.eulerAngles;}set{rotation = Quaternion.Euler(value);}}
		public Vector3 localEulerAngles{get{return localRotation.eulerAngles;}set{localRotation = Quaternion.Euler(value);}}
		/// <summary>
		/// Scales multiply axis by axis and ignore any rotation between levels, which Unity's
		/// lossyScale takes into account.
		/// </summary>
		public Vector3 lossyScale{get{return parent0 == null ? localScale : Vector3.Scale(parent0.lossyScale,localScale);}}

		public Vector3 TransformPoint(Vector3 p){
			p = localPosition+localRotation*Vector3.Scale(localScale,p);
			return parent0 == null ? p : parent0.TransformPoint(p);
			}
		public Vector3 InverseTransformPoint(Vector3 p){
			if(parent0 != null)p = parent0.InverseTransformPoint(p);
			p = Quaternion.Inverse(localRotation)*(p-localPosition);
			return new Vector3(Div(p.x,localScale.x),Div(p.y,localScale.y),Div(p.z,localScale.z));
			}
		public Vector3 TransformVector(Vector3 v){return TransformPoint(v)-TransformPoint(Vector3.zero);}

		public Transform Find(string path){
			Transform t = this;
			foreach(var part in path.Split('/')){
				t = t.children.Find(c => c.name == part);
				if(t == null)return null;
				}
			return t;
			}
		internal string Path(){return parent0 == null ? name : parent0.Path()+"/"+name;}
		}
	}
