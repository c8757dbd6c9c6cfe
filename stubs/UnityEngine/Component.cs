// Stand-in for the Unity engine, which can't be had here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine{
	public class Component : Object{
		public GameObject gameObject{get;internal set;}
		public Transform transform{get{return gameObject.transform;}}
		public override string name{get{return gameObject.name;}set{gameObject.name = value;}}
		public string tag{get{return gameObject.tag;}set{gameObject.tag = value;}}
		public T GetComponent<T>(){return gameObject.GetComponent<T>();}
		public T GetComponentInChildren<T>(){return gameObject.GetComponentInChildren<T>();}
		public T[] GetComponentsInChildren<T>(bool includeInactive = false){return gameObject.GetComponentsInChildren<T>(includeInactive);}
		}

	public class Behaviour : Component{
		/// <summary>
		/// A plain field in this stub: changing it sends no OnEnable or OnDisable, unlike Unity's
		/// enabled property, which does.
		/// </summary>
		public bool enabled = true;
		internal bool awoken, started;
		}

	public class MonoBehaviour : Behaviour{
		public static void print(object message){Debug.Log(message);}

		public Coroutine StartCoroutine(IEnumerator routine){return Engine.StartCoroutine(this,routine);}
		public Coroutine StartCoroutine(string methodName){
			return StartCoroutine((IEnumerator)Engine.Find(GetType(),methodName).Invoke(this,null));
			}
		public void StopCoroutine(Coroutine routine){if(routine != null)routine.stopped = true;}
		public void Invoke(string methodName,float time){
			Engine.invokes.Add((this,methodName,Time.time+time));
			}
		}

	public class YieldInstruction{}
	public class WaitForSeconds : YieldInstruction{
		internal float seconds;
		public WaitForSeconds(float seconds){this.seconds = seconds;}
		}
	public class WaitForEndOfFrame : YieldInstruction{}
	public class Coroutine : YieldInstruction{
		internal MonoBehaviour owner;
		internal Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal object wait;
		internal float until;
		internal int frame;
		internal bool stopped, done;
		}
	}
