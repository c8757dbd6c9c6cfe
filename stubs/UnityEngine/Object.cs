// Stand-in for the Unity engine, which can't be had here.
using System;
using System.Collections.Generic;

namespace UnityEngine{
	[AttributeUsage(AttributeTargets.Field)]
	public class SerializeField : Attribute{}
	[AttributeUsage(AttributeTargets.Field)]
	public class HideInInspector : Attribute{}

	public enum HideFlags{HideInHierarchy = 1}

	public class Object{
		public virtual string name{get;set;}
		public HideFlags hideFlags;
		internal bool destroyed;

		public static bool operator ==(Object a,Object b){
			bool an = (object)a == null || a.destroyed, bn = (object)b == null || b.destroyed;
			if(an || bn)return an && bn;
			return ReferenceEquals(a,b);
			}
		public static bool operator !=(Object a,Object b){return !(a == b);}
		public override bool Equals(object o){return o is Object u ? this == u : o == null && destroyed;}
		public override int GetHashCode(){return base.GetHashCode();}
		public override string ToString(){return name+" ("+GetType().FullName+")";}

		public static T Instantiate<T>(T original) where T : Object{return (T)Instantiate((Object)original);}
		public static Object Instantiate(Object original){
			var go = original as GameObject ?? ((Component)original).gameObject;
			var copy = ObjectFormat.Clone(go,null);
			copy.name = go.name+"(Clone)";
			copy.transform.localPosition = go.transform.position;
			copy.transform.localRotation = go.transform.rotation;
			Engine.Bring(copy);
			if(original is GameObject)return copy;
			return copy.components[go.components.IndexOf((Component)original)];
			}
		public static Object Instantiate(Object original,Vector3 position,Quaternion rotation){
			// The copy's Awake has already run at the original's position. Unity sets the given
			// position and rotation before Awake.
			var o = Instantiate(original);
			var t = o is GameObject g ? g.transform : ((Component)o).transform;
			t.position = position;
			t.rotation = rotation;
			return o;
			}
		public static void Destroy(Object obj,float t = 0.0f){
			if(obj == null)return;
			Engine.destroyQueue.Add((obj,Time.time+t));
			}
		public static void DontDestroyOnLoad(Object target){
			var go = target as GameObject ?? (target as Component)?.gameObject;
			if(go != null)go.transform.root.gameObject.keep = true;
			}
		internal virtual void DestroyNow(){destroyed = true;}
		}
	}
