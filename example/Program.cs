// The start: does the host's part that Unity does for the scripts. Loads a scene and turns typed
// commands, one a line, into frames, input and UI events, printing what the screen would show.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class Host{
	public static void Main(string[] args){
		Application.scenesFolder = "example/Scenes";
		Application.LoadScene(args.Length > 0 ? args[0] : "TopMenu");
		string line;
		while((line = Console.ReadLine()) != null)Run(line);
		}

	/// <summary>
	/// Runs one command: frames, key, mouse, drag, set, call, show, clipboard, scene.
	/// </summary>
	public static void Run(string line){
		var w = line.Split(' ',StringSplitOptions.RemoveEmptyEntries);
		if(w.Length == 0)return;
		try{
			switch(w[0]){
				case "frames": Engine.Frames(int.Parse(w[1])); break;
				case "key":
					var keys = w[1].Split('+').Select(Enum.Parse<KeyCode>).ToArray();
					foreach(var k in keys)Input.SetKey(k,true);
					Engine.Frames(w.Length > 2 ? int.Parse(w[2]) : 1);
					foreach(var k in keys)Input.SetKey(k,false);
					break;
				case "mouse": Input.mousePosition = new Vector3(F(w[1]),F(w[2]),0); break;
				case "drag": Drag(Find(w[1]),new Vector3(F(w[2]),F(w[3]),0)); break;
				case "set": Set(Find(w[1]),string.Join(" ",w.Skip(2))); break;
				case "call": Call(Find(w[1]),w[2],w.Skip(3).ToArray()); break;
				case "show": Show(Find(w[1])); break;
				case "clipboard":
					if(w.Length > 1)GUIUtility.systemCopyBuffer = line.Substring(10);
					else Console.WriteLine(GUIUtility.systemCopyBuffer);
					break;
				case "scene": Application.LoadScene(w[1]); break;
				default: Console.WriteLine("unknown command: "+w[0]); break;
				}
			}catch(Exception e){
			Console.WriteLine("error: "+(e is TargetInvocationException ? e.InnerException : e).Message);
			}
		}

	static float F(string s){return float.Parse(s,CultureInfo.InvariantCulture);}

	static GameObject Find(string name){
		var g = Engine.Lookup(name);
		if(g == null)throw new Exception("no object "+name);
		return g;
		}

	static void Drag(GameObject g,Vector3 at){
		Input.mousePosition = at;
		var e = new PointerEventData{position = at};
		foreach(var h in g.GetComponents<IBeginDragHandler>())h.OnBeginDrag(e);
		foreach(var h in g.GetComponents<IDragHandler>())h.OnDrag(e);
		foreach(var h in g.GetComponents<IEndDragHandler>())h.OnEndDrag(e);
		}

	static void Set(GameObject g,string value){
		var input = g.GetComponent<InputField>();
		var slider = g.GetComponent<Slider>();
		var drop = g.GetComponent<Dropdown>();
		if(input != null)input.text = value;
		else if(slider != null)slider.value = F(value);
		else if(drop != null)drop.value = int.Parse(value);
		else throw new Exception(g.name+" has no InputField, Slider or Dropdown");
		}

	/// <summary>
	/// A button or UI event: a public method (optional parameters may be left out), or a
	/// property setter or getter, of a component, static ones too. A method of one parameter takes
	/// the rest of the line; overloads taking engine objects are tried last.
	/// </summary>
	static void Call(GameObject g,string member,string[] args){
		const BindingFlags all = BindingFlags.Public|BindingFlags.Instance|BindingFlags.Static;
		int n = args.Length;
		foreach(var c in g.GetComponents<Component>()){
			var t = c.GetType();
			var ms = t.GetMethods(all).Where(x => x.Name == member).OrderBy(x => x.GetParameters().Count(q => typeof(UnityEngine.Object).IsAssignableFrom(q.ParameterType)));
			var m = ms.FirstOrDefault(x => x.GetParameters().Count(q => !q.IsOptional) <= n && n <= x.GetParameters().Length)
				?? ms.FirstOrDefault(x => x.GetParameters().Length == 1 && n > 1);
			var p = t.GetProperty(member,all);
			if(m != null){
				var ps = m.GetParameters();
				var values = ps.Length == 1 && n > 1 ? new[]{Arg(ps[0].ParameterType,string.Join(" ",args))} : ps.Select((q,i) => i < n ? Arg(q.ParameterType,args[i]) : q.DefaultValue).ToArray();
				var r = m.Invoke(m.IsStatic ? null : c,values);
				if(r is System.Collections.IEnumerator e)((MonoBehaviour)c).StartCoroutine(e);
				else if(r != null)Console.WriteLine(r);
				return;
				}
			if(p != null && n > 0 && p.CanWrite){
				p.SetValue(p.SetMethod.IsStatic ? null : c,Arg(p.PropertyType,string.Join(" ",args)));
				return;
				}
			if(p != null && n == 0 && p.CanRead){
				Console.WriteLine(p.GetValue(p.GetMethod.IsStatic ? null : c) ?? "null");
				return;
				}
			}
		throw new Exception("no member "+member+" on "+g.name);
		}
	/// <summary>
	/// An argument: a Vector3 as x,y,z; an engine object as the name of an object, giving
	/// its component of that type or a component's property of that type.
	/// </summary>
	static object Arg(Type t,string s){
		if(t == typeof(Vector3)){
			var v = s.Split(',').Select(F).ToArray();
			return new Vector3(v[0],v[1],v[2]);
			}
		if(typeof(UnityEngine.Object).IsAssignableFrom(t)){
			var g = Find(s);
			foreach(var c in g.GetComponents<Component>()){
				if(t.IsInstanceOfType(c))return c;
				var p = c.GetType().GetProperties().FirstOrDefault(x => x.PropertyType == t && x.CanRead);
				if(p != null)return p.GetValue(c);
				}
			throw new Exception(s+" has no "+t.Name);
			}
		return Convert.ChangeType(s,t,CultureInfo.InvariantCulture);
		}

	static void Show(GameObject g){
		var t = g.transform;
		var path = g.name;
		for(var p = t.parent;p != null;p = p.parent)path = p.name+"/"+path;
		Console.WriteLine(path+(g.activeInHierarchy ? " active" : " inactive")+" position "+t.position+" euler "+t.eulerAngles+" scale "+t.localScale);
		var text = g.GetComponent<Text>();
		var input = g.GetComponent<InputField>();
		var slider = g.GetComponent<Slider>();
		var drop = g.GetComponent<Dropdown>();
		if(text != null)Console.WriteLine("text: "+text.text);
		if(input != null)Console.WriteLine("input: "+input.text);
		if(slider != null)Console.WriteLine("slider: "+slider.value);
		if(drop != null)Console.WriteLine("dropdown: "+drop.value+" of ["+string.Join(", ",drop.options.Select(o => o.text))+"]");
		}
	}
