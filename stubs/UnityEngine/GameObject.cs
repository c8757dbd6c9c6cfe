// Stand-in for the Unity engine, which can't be had here.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine{
	public class GameObject : Object{
		internal List<Component> components = new List<Component>();
		internal bool activeSelf0 = true, live, keep;
		public string tag = "Untagged";

		public GameObject() : this("New Game Object"){}
		public GameObject(string name){
			this.name = name;
			Add(typeof(Transform));
			live = true;
			Engine.objects.Add(this);
			}
		internal GameObject(string name,bool asset){
			this.name = name;
			Add(typeof(Transform));
			}

		public Transform transform{get{return (Transform)components[0];}}
		public bool activeSelf{get{return activeSelf0;}}
		public bool activeInHierarchy{get{return activeSelf0 && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);}}

		/// <summary>
		/// Sends no OnEnable or OnDisable, unlike Unity. Turning on a live object only runs any
		/// Awake still pending.
		/// </summary>
		public void SetActive(bool value){
			if(activeSelf0 == value)return;
			activeSelf0 = value;
			if(value && live)Engine.Wake(this);
			}

		internal Component Add(Type type){
			var c = (Component)Activator.CreateInstance(type,true);
			c.gameObject = this;
			components.Add(c);
			return c;
			}
		public T AddComponent<T>() where T : Component{
			var c = Add(typeof(T));
			if(live && activeInHierarchy)Engine.Awake(c);
			return (T)c;
			}

		public T GetComponent<T>(){
			foreach(var c in components)if(c is T t && !c.destroyed)return t;
			return default(T);
			}
		public Component GetComponent(Type type){
			foreach(var c in components)if(type.IsInstanceOfType(c) && !c.destroyed)return c;
			return null;
			}
		public T[] GetComponents<T>(){return components.OfType<T>().ToArray();}
		/// <summary>
		/// Returns this object's own component even when the object is inactive. Unity's version
		/// finds components only on active objects.
		/// </summary>
		public T GetComponentInChildren<T>(){
			var t = GetComponent<T>();
			if(t != null)return t;
			foreach(var ch in transform.children){
				if(!ch.gameObject.activeSelf)continue;
				t = ch.gameObject.GetComponentInChildren<T>();
				if(t != null)return t;
				}
			return default(T);
			}
		public T[] GetComponentsInChildren<T>(bool includeInactive = false){
			var ret = components.OfType<T>().ToList();
			foreach(var ch in transform.children){
				if(includeInactive || ch.gameObject.activeSelf)ret.AddRange(ch.gameObject.GetComponentsInChildren<T>(includeInactive));
				}
			return ret.ToArray();
			}

		internal override void DestroyNow(){
			if(destroyed)return;
			destroyed = true;
			live = false;
			Engine.objects.Remove(this);
			foreach(var ch in transform.children.ToArray())ch.gameObject.DestroyNow();
			foreach(var c in components)c.destroyed = true;
			}
		}
	}
