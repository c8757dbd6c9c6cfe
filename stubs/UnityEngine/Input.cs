// Stand-in for the Unity engine, which can't be had here.
using System.Collections.Generic;

namespace UnityEngine{
	public enum KeyCode{None,A,R,Y,Z,Escape,UpArrow,DownArrow,RightArrow,LeftArrow}

	/// <summary>
	/// Keys and the mouse position are set by whoever drives the loop.
	/// </summary>
	public static class Input{
		static HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), last = new HashSet<KeyCode>();
		public static Vector3 mousePosition;

		public static void SetKey(KeyCode key,bool isHeld){
			if(isHeld)held.Add(key);else held.Remove(key);
			}
		internal static void BeginFrame(){
			down.Clear();
			foreach(var k in held)if(!last.Contains(k))down.Add(k);
			last = new HashSet<KeyCode>(held);
			}
		public static bool GetKey(KeyCode key){return last.Contains(key);}
		public static bool GetKeyDown(KeyCode key){return down.Contains(key);}
		}
	}
