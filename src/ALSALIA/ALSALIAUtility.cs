/*
 * Holds the hand-edited pose, whose speed starts at 100.
 */
using UnityEngine;
using LitJson;
namespace ALSALIA{
	public class ALSALIAUtility : MonoBehaviour{
		public PoseData data;
		
		void Awake(){
			data.speed = 100;
			}
		}
	}
