// Stand-in for the Unity engine, which can't be had here.
// Prefabs and scenes in the JSON object format, and Instantiate's copy of a hierarchy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine{
	internal static class ObjectFormat{
		const BindingFlags Fields = BindingFlags.Instance|BindingFlags.Public|BindingFlags.NonPublic|BindingFlags.DeclaredOnly;

		internal static GameObject LoadPrefab(string json){
			var pending = new List<(Component,JsonElement)>();
			var root = Build(JsonDocument.Parse(json).RootElement,null,pending);
			foreach(var (c,e) in pending)SetFields(c,e,p => Resolve(root,p));
			return root;
			}

		internal static void LoadScene(string json){
			var pending = new List<(Component,JsonElement)>();
			var roots = new List<GameObject>();
			foreach(var e in JsonDocument.Parse(json).RootElement.GetProperty("objects").EnumerateArray())roots.Add(Build(e,null,pending));
			foreach(var (c,e) in pending)SetFields(c,e,p => {
				var parts = p.Split('/',2);
				var r = roots.Find(g => g.name == parts[0]);
				return r == null || parts.Length == 1 ? r : r.transform.Find(parts[1])?.gameObject;
				});
			Engine.Bring(roots.ToArray());
			}

		static GameObject Resolve(GameObject root,string path){
			if(path == root.name || path == ".")return root;
			return root.transform.Find(path)?.gameObject;
			}

		static GameObject Build(JsonElement e,Transform parent,List<(Component,JsonElement)> pending){
			GameObject g;
			if(e.TryGetProperty("prefab",out var pf)){
				g = Clone(Resources.Load<GameObject>(pf.GetString()),null);
				}else{
				g = new GameObject(e.GetProperty("name").GetString(),true);
				}
			if(e.TryGetProperty("name",out var n))g.name = n.GetString();
			if(e.TryGetProperty("active",out var a))g.activeSelf0 = a.GetBoolean();
			if(e.TryGetProperty("tag",out var tg))g.tag = tg.GetString();
			var t = g.transform;
			if(e.TryGetProperty("position",out var p))t.localPosition = (Vector3)Read(typeof(Vector3),p,null);
			if(e.TryGetProperty("scale",out var s))t.localScale = (Vector3)Read(typeof(Vector3),s,null);
			if(parent != null){
				t.parent0 = parent;
				parent.children.Add(t);
				}
			if(e.TryGetProperty("components",out var cs)){
				foreach(var c in cs.EnumerateArray()){
					var type = FindType(c.GetProperty("type").GetString());
					pending.Add((type == typeof(Transform) ? t : g.Add(type),c));
					}
				}
			if(e.TryGetProperty("children",out var ch)){
				foreach(var c in ch.EnumerateArray())Build(c,t,pending);
				}
			return g;
			}

		static Dictionary<string,Type> types = new Dictionary<string,Type>();
		internal static Type FindType(string name){
			if(types.TryGetValue(name,out var t))return t;
			Assembly.Load("Assembly-CSharp");
			var all = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => {try{return a.GetTypes();}catch(ReflectionTypeLoadException ex){return ex.Types.Where(x => x != null).ToArray();}}).Where(x => typeof(Component).IsAssignableFrom(x)).ToList();
			t = all.FirstOrDefault(x => x.FullName == name) ?? all.FirstOrDefault(x => x.Name == name);
			if(t == null)throw new Exception("unknown component type "+name);
			return types[name] = t;
			}

		internal static FieldInfo Field(Type t,string name){
			for(;t != null;t = t.BaseType){
				var f = t.GetField(name,Fields);
				if(f != null)return f;
				}
			return null;
			}

		static void SetFields(object target,JsonElement e,Func<string,GameObject> resolve){
			foreach(var p in e.EnumerateObject()){
				if(p.Name == "type")continue;
				// Any field named in the JSON is set, including private ones without
				// SerializeField, and a property is set when no field matches. Unity's loading
				// fills only serialized fields.
				var f = Field(target.GetType(),p.Name);
				var prop = f == null ? target.GetType().GetProperty(p.Name) : null;
				if(f == null && prop == null)throw new Exception("no field "+p.Name+" in "+target.GetType());
				if(f != null)f.SetValue(target,Read(f.FieldType,p.Value,resolve));
				else prop.SetValue(target,Read(prop.PropertyType,p.Value,resolve));
				}
			}

		static object Read(Type t,JsonElement v,Func<string,GameObject> resolve){
			if(v.ValueKind == JsonValueKind.Null)return null;
			if(t == typeof(string))return v.GetString();
			if(t == typeof(bool))return v.GetBoolean();
			if(t.IsEnum)return v.ValueKind == JsonValueKind.String ? Enum.Parse(t,v.GetString()) : Enum.ToObject(t,v.GetInt32());
			if(t.IsPrimitive)return Convert.ChangeType(v.GetDouble(),t);
			if(t == typeof(Vector2) || t == typeof(Vector3)){
				var n = v.EnumerateArray().Select(x => x.GetSingle()).ToArray();
				if(t == typeof(Vector2))return new Vector2(n[0],n[1]);
				return new Vector3(n[0],n[1],n[2]);
				}
			if(t.IsArray){
				var items = v.EnumerateArray().Select(x => Read(t.GetElementType(),x,resolve)).ToArray();
				var arr = Array.CreateInstance(t.GetElementType(),items.Length);
				for(int i = 0;i < items.Length;i++)arr.SetValue(items[i],i);
				return arr;
				}
			if(t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)){
				var list = (IList)Activator.CreateInstance(t);
				foreach(var x in v.EnumerateArray())list.Add(Read(t.GetGenericArguments()[0],x,resolve));
				return list;
				}
			// Each material value becomes its own new Material with only the shader read and no
			// properties set. Unity references point at a shared material asset instead.
			if(t == typeof(Material)){
				return new Material(v.TryGetProperty("shader",out var sh) ? Shader.Find(sh.GetString()) : null);
				}
			if(t == typeof(Shader))return Shader.Find(v.GetString());
			if(t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t)){
				var path = v.GetString();
				if(path == "")return null;
				var g = resolve(path);
				if(g == null)throw new Exception("no object at "+path);
				return t == typeof(GameObject) ? g : g.GetComponent(t);
				}
			if(typeof(Object).IsAssignableFrom(t))return Resources.Load(v.GetString(),t);
			var o = Activator.CreateInstance(t,true);
			SetFields(o,v,resolve);
			return o;
			}

		/// <summary>
		/// Instantiate's copy: fresh components, serialized fields copied, references inside the copy pointed at the copies.
		/// </summary>
		internal static GameObject Clone(GameObject src,Transform parent){
			var map = new Dictionary<Object,Object>();
			var copy = CloneTree(src,parent,map);
			foreach(var pair in map.ToList()){
				if(pair.Key is Component c && !(c is Transform))CopyFields(c,(Component)pair.Value,map);
				}
			return copy;
			}
		static GameObject CloneTree(GameObject src,Transform parent,Dictionary<Object,Object> map){
			var g = new GameObject(src.name,true){tag = src.tag,activeSelf0 = src.activeSelf0};
			map[src] = g;
			var t = g.transform;
			map[src.transform] = t;
			t.localPosition = src.transform.localPosition;
			t.localRotation = src.transform.localRotation;
			t.localScale = src.transform.localScale;
			if(parent != null){
				t.parent0 = parent;
				parent.children.Add(t);
				}
			foreach(var c in src.components){
				if(c is Transform)continue;
				map[c] = g.Add(c.GetType());
				if(c is Behaviour b)((Behaviour)map[c]).enabled = b.enabled;
				}
			foreach(var ch in src.transform.children)CloneTree(ch.gameObject,t,map);
			return g;
			}

		static void CopyFields(object from,object to,Dictionary<Object,Object> map){
			bool engine = from.GetType().Assembly == typeof(Object).Assembly;
			for(var t = from.GetType();t != typeof(Behaviour) && t != typeof(Component) && t != typeof(object);t = t.BaseType){
				foreach(var f in t.GetFields(Fields)){
					if(f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute)))continue;
					if(!engine && !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null)continue;
					if(!Serializable(f.FieldType))continue;
					f.SetValue(to,Copy(f.GetValue(from),map));
					}
				}
			}
		static bool Serializable(Type t){
			if(t.IsArray)return Serializable(t.GetElementType());
			if(t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))return Serializable(t.GetGenericArguments()[0]);
			// Accepts any struct and nested arrays or lists. Unity copies a custom struct only
			// when it carries [Serializable], and does not serialize nested arrays or lists.
			return t.IsPrimitive || t.IsEnum || t == typeof(string) || t.IsValueType || typeof(Object).IsAssignableFrom(t) || t.IsDefined(typeof(SerializableAttribute),false);
			}
		static object Copy(object v,Dictionary<Object,Object> map){
			if(v == null || v is string || v.GetType().IsValueType)return v;
			if(v is Object o)return map.TryGetValue(o,out var m) ? m : o;
			if(v is Array a){
				var arr = Array.CreateInstance(a.GetType().GetElementType(),a.Length);
				for(int i = 0;i < a.Length;i++)arr.SetValue(Copy(a.GetValue(i),map),i);
				return arr;
				}
			if(v is IList l){
				var list = (IList)Activator.CreateInstance(v.GetType());
				foreach(var x in l)list.Add(Copy(x,map));
				return list;
				}
			// The copy keeps the value's runtime type, even a subclass of the field's type. Unity
			// copies a plain serializable class by the field's declared type.
			var c = Activator.CreateInstance(v.GetType(),true);
			CopyFields(v,c,map);
			return c;
			}
		}
	}
