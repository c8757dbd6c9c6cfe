// Stand-in for the Unity engine, which can't be had here.
// The player loop: whoever hosts the scripts calls Engine.Frame() once a frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine{
	public static class Engine{
		internal static List<GameObject> objects = new List<GameObject>();
		internal static List<Coroutine> coroutines = new List<Coroutine>();
		internal static List<(MonoBehaviour,string,float)> invokes = new List<(MonoBehaviour,string,float)>();
		internal static List<(Object,float)> destroyQueue = new List<(Object,float)>();
		static Dictionary<(Type,string),MethodInfo> methods = new Dictionary<(Type,string),MethodInfo>();

		/// <summary>
		/// Runs one frame of the player loop.
		/// </summary>
		public static void Frame(){
			Time.Advance();
			Input.BeginFrame();
			// FixedUpdate runs exactly once a frame here, right after any pending Start. Unity
			// runs it zero or more times a frame to keep a fixed timestep.
			Each("FixedUpdate");
			Collider.Contacts();
			Each("Update");
			foreach(var i in invokes.Where(i => i.Item3 <= Time.time).ToList()){
				invokes.Remove(i);
				if(i.Item1 != null)Call(i.Item1,i.Item2);
				}
			Resume(c => !(c.wait is WaitForEndOfFrame));
			Each("LateUpdate");
			Camera.Render();
			Resume(c => c.wait is WaitForEndOfFrame);
			// Queued destroys take effect only after the camera step, so an object destroyed
			// during Update still takes part in that frame's rendering. Unity finishes a Destroy
			// before rendering.
			foreach(var d in destroyQueue.Where(d => d.Item2 <= Time.time).ToList()){
				destroyQueue.Remove(d);
				DestroyNow(d.Item1);
				}
			Application.SwitchScene();
			}
		public static void Frames(int n){for(int i = 0;i < n;i++)Frame();}

		/// <summary>
		/// For the host: a live object by name or path, active or not.
		/// </summary>
		public static GameObject Lookup(string nameOrPath){
			return objects.FirstOrDefault(g => g.transform.Path() == nameOrPath) ?? objects.FirstOrDefault(g => g.name == nameOrPath);
			}
		/// <summary>
		/// For the host: destroys every object and forgets what was pending.
		/// </summary>
		public static void Clear(){
			foreach(var g in objects.ToArray())if(g.transform.parent == null)DestroyNow(g);
			coroutines.Clear();
			invokes.Clear();
			destroyQueue.Clear();
			}

		internal static IEnumerable<Behaviour> Behaviours(){
			foreach(var g in objects.ToArray()){
				if(g.destroyed || !g.activeInHierarchy)continue;
				foreach(var c in g.components.ToArray()){
					if(c is Behaviour b && b.enabled && !b.destroyed)yield return b;
					}
				}
			}
		static void Each(string message){
			foreach(var b in Behaviours()){
				if(!b.started){
					b.started = true;
					var r = Call(b,"Start");
					if(r is IEnumerator e)Engine.StartCoroutine((MonoBehaviour)b,e);
					}
				if(!b.destroyed && b.enabled && b.gameObject.activeInHierarchy)Call(b,message);
				}
			}

		internal static MethodInfo Find(Type t,string name){
			if(methods.TryGetValue((t,name),out var m))return m;
			for(var s = t;s != null && m == null;s = s.BaseType){
				m = s.GetMethods(BindingFlags.Instance|BindingFlags.Public|BindingFlags.NonPublic|BindingFlags.DeclaredOnly).FirstOrDefault(x => x.Name == name);
				}
			return methods[(t,name)] = m;
			}
		/// <summary>
		/// Calls a message by name, as Unity does; an exception is printed and the loop goes on.
		/// </summary>
		public static object Call(Object target,string name,params object[] args){
			var m = Find(target.GetType(),name);
			if(m == null)return null;
			try{
				return m.Invoke(target,m.GetParameters().Length == 0 ? null : args);
				}catch(TargetInvocationException e){
				Debug.LogException(e.InnerException);
				}
			return null;
			}

		internal static void Awake(Component c){
			if(!(c is Behaviour b) || b.awoken)return;
			b.awoken = true;
			Call(b,"Awake");
			}
		internal static void Wake(GameObject g){
			if(!g.activeInHierarchy)return;
			foreach(var c in g.components.ToArray())Awake(c);
			foreach(var t in g.transform.children.ToArray())Wake(t.gameObject);
			}
		/// <summary>
		/// Brings objects built from a prefab or scene to life: all are live before any wakes.
		/// </summary>
		internal static void Bring(params GameObject[] roots){
			foreach(var o in roots.SelectMany(All)){
				o.live = true;
				objects.Add(o);
				}
			foreach(var g in roots)Wake(g);
			}
		internal static IEnumerable<GameObject> All(GameObject g){
			yield return g;
			foreach(var t in g.transform.children.ToArray())foreach(var o in All(t.gameObject))yield return o;
			}

		internal static Coroutine StartCoroutine(MonoBehaviour owner,IEnumerator routine){
			var c = new Coroutine{owner = owner,frame = Time.frames};
			c.stack.Push(routine);
			coroutines.Add(c);
			Step(c);
			return c;
			}
		static bool Ready(Coroutine c){
			if(c.wait is WaitForSeconds)return Time.time >= c.until;
			if(c.wait is Coroutine o)return o.done;
			if(c.wait is WWW w)return w.isDone;
			return true;
			}
		static void Resume(Func<Coroutine,bool> which){
			foreach(var c in coroutines.ToArray()){
				if(c.done)continue;
				if(c.stopped || c.owner.destroyed || !c.owner.gameObject.activeInHierarchy){
					coroutines.Remove(c);
					continue;
					}
				if(which(c) && Ready(c) && (c.frame < Time.frames || c.wait is WaitForEndOfFrame))Step(c);
				}
			}
		static void End(Coroutine c){
			c.done = true;
			coroutines.Remove(c);
			}
		static void Step(Coroutine c){
			while(c.stack.Count > 0){
				var e = c.stack.Peek();
				bool more;
				try{
					more = e.MoveNext();
					}catch(Exception ex){
					Debug.LogException(ex);
					End(c);
					return;
					}
				if(c.stopped){
					End(c);
					return;
					}
				if(!more){
					c.stack.Pop();
					continue;
					}
				c.wait = e.Current;
				if(c.wait is IEnumerator inner){
					c.stack.Push(inner);
					continue;
					}
				if(c.wait is WaitForSeconds s)c.until = Time.time+s.seconds;
				return;
				}
			End(c);
			}

		/// <summary>
		/// Sends no OnDisable or OnDestroy, unlike Unity, which calls OnDestroy on the destroyed
		/// behaviours.
		/// </summary>
		internal static void DestroyNow(Object o){
			if(o.destroyed)return;
			if(o is GameObject g){
				g.transform.parent0?.children.Remove(g.transform);
				g.DestroyNow();
				}else if(o is Component c){
				c.gameObject.components.Remove(c);
				c.destroyed = true;
				}else{
				o.DestroyNow();
				}
			}
		}

	public static class Time{
		internal static int frames;
		public static int captureFramerate;
		/// <summary>
		/// deltaTime is this fixed step: one sixtieth of a second unless captureFramerate is set,
		/// not the measured frame time Unity gives. realtimeSinceStartup follows this same game
		/// clock rather than wall time.
		/// </summary>
		static double step{get{return captureFramerate > 0 ? 1.0/captureFramerate : 1.0/60.0;}}
		public static float deltaTime{get{return (float)step;}}
		static double now;
		public static float time{get{return (float)now;}}
		public static float realtimeSinceStartup{get{return (float)now;}}
		internal static void Advance(){
			if(frames > 0)now += step;
			frames++;
			}
		}

	public static class Debug{
		public static void Log(object message){Console.WriteLine(message);}
		public static void LogWarning(object message){Console.WriteLine("Warning: "+message);}
		public static void LogException(Exception e){Console.WriteLine("Exception: "+e);}
		}
	}
