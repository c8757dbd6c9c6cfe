/*
 * Shared flags and a tick counter. Clock turns myCount or real time into a phase angle.
 */
using UnityEngine;
namespace ALSALIA{
	public static class ALSALIAStatics{
		public static bool fixFace = false;
		public static bool morphReset = false;
		public static Vector3 air = Vector3.zero;
		public static Vector3 morphResetVec = Vector3.down;
		public static Vector3 morphVec = Vector3.down;
		public static bool clockFix = true;
		public static int myCount = 0;
		public static float Clock{
			get{
				if(clockFix){
					// Integer division drops odd counts, so the clock steps every other tick:
					// myCount 5 gives 4·π/24 = π/6.
					return (float)(myCount/2*2)*Mathf.PI/24.0f;
					}
				return Time.realtimeSinceStartup*Mathf.PI;
				}
			}
		}
	}
