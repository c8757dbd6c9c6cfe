// Stand-in for the Unity engine, which can't be had here.
// Nothing is pushed: each frame every two colliders whose world boxes overlap or touch get
// OnTriggerStay when either is a trigger, else OnCollisionStay when either has a Rigidbody.
using System.Linq;

namespace UnityEngine{
	public class Rigidbody : Component{
		public Vector3 velocity;
		}

	public class Collision{
		public Collider collider{get;internal set;}
		public GameObject gameObject{get{return collider.gameObject;}}
		}

	public abstract class Collider : Component{
		public bool enabled = true, isTrigger;
		internal abstract Vector3 HalfSize{get;}
		internal abstract Vector3 Center{get;}
		internal Vector3 Min{get{return Center-Abs(Vector3.Scale(HalfSize,transform.lossyScale));}}
		internal Vector3 Max{get{return Center+Abs(Vector3.Scale(HalfSize,transform.lossyScale));}}
		static Vector3 Abs(Vector3 v){return new Vector3(Mathf.Abs(v.x),Mathf.Abs(v.y),Mathf.Abs(v.z));}

		internal static void Contacts(){
			var all = Engine.objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<Collider>()).Where(c => c.enabled).ToList();
			for(int i = 0;i < all.Count;i++)for(int j = i+1;j < all.Count;j++){
				Collider a = all[i], b = all[j];
				if(a.destroyed || b.destroyed)continue;
				Vector3 amin = a.Min, amax = a.Max, bmin = b.Min, bmax = b.Max;
				if(amin.x > bmax.x || bmin.x > amax.x || amin.y > bmax.y || bmin.y > amax.y || amin.z > bmax.z || bmin.z > amax.z)continue;
				// Unlike Unity, a trigger pair gets messages even with no Rigidbody on either
				// side, and no Enter or Exit message is ever sent.
				if(a.isTrigger || b.isTrigger){
					Send(a.gameObject,"OnTriggerStay",b);
					Send(b.gameObject,"OnTriggerStay",a);
					}else if(a.GetComponent<Rigidbody>() != null || b.GetComponent<Rigidbody>() != null){
					Send(a.gameObject,"OnCollisionStay",new Collision{collider = b});
					Send(b.gameObject,"OnCollisionStay",new Collision{collider = a});
					}
				}
			}
		static void Send(GameObject g,string message,object arg){
			foreach(var c in g.components.ToArray()){
				if(c is MonoBehaviour m && m.enabled && !m.destroyed)Engine.Call(m,message,arg);
				}
			}
		}

	public class BoxCollider : Collider{
		public Vector3 center, size = Vector3.one;
		internal override Vector3 HalfSize{get{return size*0.5f;}}
		internal override Vector3 Center{get{return transform.TransformPoint(center);}}
		}

	public class CapsuleCollider : Collider{
		public Vector3 center;
		public float radius = 0.5f, height = 2.0f;
		/// <summary>
		/// The capsule here always stands along local y; Unity's CapsuleCollider can also lie along
		/// x or z.
		/// </summary>
		internal override Vector3 HalfSize{get{return new Vector3(radius,Mathf.Max(height*0.5f,radius),radius);}}
		internal override Vector3 Center{get{return transform.TransformPoint(center);}}
		}
	}
