/*
 * Facade over ALSALIAMaster and FaceSystem. It loads characters and motion files and keeps motions
 * by code. Motion requests are queued, and Update applies at most one per frame. A request is
 * replayed only when the code changes, when MotionR asked for a retry, or when Dir flips the
 * facing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


namespace ALSALIAInterface{
	public class ALSALIAOperator : MonoBehaviour{
		[SerializeField]
		public ALSALIA.ALSALIAUtility util;
		
		[SerializeField]
		ALSALIA.ALSALIAMaster master;
		
		[SerializeField]
		ALSALIA.ALSALIAFmtManager fmter;
		
		[SerializeField]
		ALSALIA.FaceSystem faceSystem;
		
		Dictionary<string,ALSALIA.MotionData> motionLib = new Dictionary<string,ALSALIA.MotionData>();
		
		public static ALSALIAOperator Create(Transform _parent = null){
			// Expects a prefab named "ALSALIAMaster" under Resources that carries this component.
			ALSALIAOperator ret = Instantiate(Resources.Load("ALSALIAMaster") as GameObject).GetComponent<ALSALIAOperator>();
			ret.transform.SetParent(_parent);
			ret.transform.localScale = Vector3.one;
			ret.transform.localPosition = Vector3.zero;
			return ret;
			}
		
		public float Rot{get{return master.Rot;}}
		
		public Vector3 Offset{get{return master.Offset;}}
		
		public float OffsetRot{set{master.OffsetRot = value;}}
		
		public int Face{set{faceSystem.SetPattern(value);}}
		
		public bool Blink{set{faceSystem.SetBlink(value);}}
		
		public string Motion{set{DemandMotion(value);}}
		
		public string MotionR{set{DemandMotion(value,true);}}
		
		string now;
		bool demandRetry;
		string demandMot;
		
		bool dirChanged;
		
		bool isLeft;
		
		public bool Dir{
			set{
				// Only a real change of facing sets dirChanged, so setting the same value does not
				// restart the motion.
				if(isLeft == value)return;
				dirChanged = true;
				isLeft = value;
				}
			}

		public ALSALIA.MotionData DirectMotion{set{master.SetMotion(value,isLeft);}}
		public void DoubleMotion(ALSALIA.MotionData from,ALSALIA.MotionData to){
			master.DoubleMotion(from,to,isLeft);
			}
		
		public IEnumerator LoadCharacter(string path){
			yield return StartCoroutine(fmter.Open(path));
			}
		
		public void BlinkReset(int i){
			faceSystem.CountReset(i);
			}
		
		int face;
		public IEnumerator LoadMotion(string filePath){
			Debug.Log("load motions:"+filePath);
			var www = new WWW(filePath);
			yield return www;
			string json = www.text;
			www.Dispose();
			var myMotion = LitJson.JsonMapper.ToObject<ALSALIA.MotionJson>(json);
			foreach(var s in myMotion.data){
				// Motions are keyed by code, and Dictionary.Add throws if a code repeats across
				// loads.
				motionLib.Add(s.code,s);
				}
			// The file's first motion starts at once with isLeft false.
			master.SetMotion(myMotion.data[0],false);
			}
		
		private void DemandMotion(string code,bool canRetry = false){
			// Unknown codes only log a warning and leave the pending request as it was.
			if(!motionLib.ContainsKey(code)){
				Debug.LogWarning("not found:"+code);
				return;
				}
			demandRetry = canRetry;
			demandMot = code;
			}
		
		[SerializeField]
		Transform legL9,legR9;
		
		void Update(){
			// Returns unless the request differs from what is playing, a retry was asked, or the
			// facing changed. Each accepted request restarts its motion from the first pose.
			if(now == demandMot && !demandRetry && !dirChanged)return;
			dirChanged = false;
			now = demandMot;
			demandRetry = false;
			master.SetMotion(motionLib[demandMot],isLeft);
			}
		}
	}
