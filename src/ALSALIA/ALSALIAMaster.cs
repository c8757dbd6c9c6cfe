/*
 * Builds a character from loaded textures and then animates it on a fixed 0.05 s tick. MakeChara
 * applies textures and formats, spawns hair per face set and cloth pieces per clothing entry, and
 * only then sets standBy. SetMotion and DoubleMotion pick a MotionData and start its first pose
 * through ALSALIAForms, and on each tick UpdateMotion steps through the poses by their wait times.
 * Update turns targetEarth from the forms' yaw and roll. Once standBy is set, it drives the face,
 * legs, sleeves, hair and cloth from the wrapped yaw.
 */
using UnityEngine;
using System.Collections.Generic;

namespace ALSALIA{
	public class ALSALIAMaster : MonoBehaviour{

		[SerializeField]
		FaceSystem faceSystem;
		
		[SerializeField]
		GameObject clothPrefab;
		[SerializeField]
		Transform clothMaster;
		
		[SerializeField]
		GameObject hairPrefab;
		[SerializeField]
		Transform hairMaster;
		
		[SerializeField]
		LegSystem leftLegSystem,rightLegSystem;
		
		[SerializeField]
		Beater beat,beat2;
		
		[SerializeField]
		ALSALIAForms forms;

		[SerializeField]
		ALSALIAUtility utility;
		
		[SerializeField]
		Renderer leftHand,rightHand,face,leftLegMesh,rightLegMesh;
		
		[SerializeField]
		Transform targetEarth;
		
		[SerializeField]
		Bonear body,leftLeg,rightLeg,leftArm,rightArm;
		
		[SerializeField]
		Sleeve leftSleeve,rightSleeve;
		
		[HideInInspector]
		public MotionData playMotion;
		
		public float nowTime;
		[HideInInspector]
		public int koma;
		
		List<ALSALIAClothMethod> cloths = new List<ALSALIAClothMethod>();
		List<CalcHair> hairs = new List<CalcHair>();
		
		public float OffsetRot{set{offsetRot = value;}}
		
		[SerializeField]private bool isEditMode = true;
		bool isLeft;
		bool standBy = false;
		[SerializeField]float next;
		float interval = 0.05f;
		[SerializeField]float realTime;
		PoseData nowPose;
		[SerializeField]float offsetRot;
		
		[SerializeField]Morpher openMorpher;
		public Vector3 Offset{
			get{
				return forms.offsets;
				}
			}
		IIR1d opener = new IIR1d(0.2f);
		
		public float Rot{
			get{
				return forms.fRotZ;
				}
			}
		
		[SerializeField]float ccount;
		
		public static int idleCount;
		
		public void MakeChara(ALSALIAFmtManager data){
			if(data.sleeveTex != null){
				leftSleeve.SetTex(data.sleeveTex);
				rightSleeve.SetTex(data.sleeveTex);
				}
			leftLegSystem.format = data.format;
			rightLegSystem.format = data.format;
			leftLegMesh.material.SetTexture("_MainTex",data.legsTex);
			rightLegMesh.material.SetTexture("_MainTex",data.legsTex);
			leftHand.material.SetTexture("_MainTex",data.handsTex);
			rightHand.material.SetTexture("_MainTex",data.handsTex);
			faceSystem.format = data.format;
			face.material.SetTexture("_MainTex",data.faceTex);
			// Each face set yields one HairSet; its front or back hair is made only when that
			// texture is not null.
			foreach(ALSALIAFmtManager.FaceSetTex fst2 in data.fst){
				HairSet hs = new HairSet();
				hs.rot = fst2.rot;
				if(fst2.frontHairTex != null){
					hs.front = MakeHair(fst2,false);
					}
				if(fst2.backHairTex != null){
					hs.back = MakeHair(fst2,true);
					}
				faceSystem.hairFolder.Add(hs);
				}
			
			foreach(ALSALIAFmtManager.ALSALIAClothesTex mct2 in data.mct){
				// ANY makes both leg pieces, LeftArm makes both arms at _far 0 and 1, and every
				// other pattern makes one body piece.
				switch((CylPattern)mct2.pattern){
					case CylPattern.ANY:
						MakeCloth(mct2,CylPattern.LeftLeg,0);
						MakeCloth(mct2,CylPattern.RightLeg,0);
					break;
					case CylPattern.LeftArm:
						MakeCloth(mct2,CylPattern.LeftArm,0);
						MakeCloth(mct2,CylPattern.RightArm,0);
						MakeCloth(mct2,CylPattern.LeftArm,1);
						MakeCloth(mct2,CylPattern.RightArm,1);
					break;
					default:
					MakeCloth(mct2,CylPattern.Body,0);
					break;
					}
				}
			// Set last, so Update does not drive any part before it has been created.
			standBy = true;
			}
		
		CalcHair MakeHair(ALSALIAFmtManager.FaceSetTex data,bool isBack){
			var s = Instantiate(hairPrefab).GetComponent<CalcHair>();
			s.Limitter = data.limitter;
			s.transform.SetParent(hairMaster);
			s.transform.localScale = Vector3.one*10.0f/3.0f;
			s.transform.localPosition = Vector3.down*0.75f;
			s.transform.localRotation = Quaternion.identity;
			s.gameObject.SetActive(true);
			s.SetData(data,isBack);
			hairs.Add(s);
			return s;
			}
		
		void MakeCloth(ALSALIAFmtManager.ALSALIAClothesTex data,CylPattern pat,int _far=0){
			var s = Instantiate(clothPrefab).GetComponent<ALSALIAClothMethod>();
			s.transform.SetParent(clothMaster);
			s.transform.localScale = Vector3.one;
			s.transform.localPosition = Vector3.zero;
			s.gameObject.SetActive(true);
			s.SetData(data,pat,_far);
			s.useSpace = data.usb;
			cloths.Add(s);
			}
		
		public void SetMotion(MotionData motion,bool _isLeft){
			isLeft = _isLeft;
			isEditMode = false;
			playMotion = motion;
			// timeOffset is in milliseconds: 250 starts nowTime at 0.25 s into the first pose's
			// wait.
			nowTime = motion.timeOffset*0.001f;
			koma = 0;
			nowPose = motion.poses[koma];
			forms.ChangeEuls(nowPose,isLeft);
			}
		
		public void DoubleMotion(MotionData from,MotionData to,bool _isLeft){
			isLeft = _isLeft;
			isEditMode = false;
			koma = 0;
			playMotion = from;
			nowTime = from.timeOffset*0.001f;
			nowPose = from.poses[0];
			// Both arguments get the first pose of from, so the figure snaps to it and ChangeEuls
			// then blends from that snapped pose.
			forms.ChangeDouble(from.poses[0],nowPose,isLeft);
			forms.ChangeEuls(nowPose,isLeft);
			}


		/// <summary>
		/// One fixed step. Once nowTime passes the current pose's waitMS, the excess carries over
		/// and koma wraps by modulo, so the motion loops and moves on at most one pose per step.
		/// poses must hold at least one entry.
		/// </summary>
		void UpdateMotion(){
			if(playMotion == null)return;
			nowTime += interval;
			if(playMotion.poses[koma].waitMS*0.001f < nowTime ){
				nowTime -= playMotion.poses[koma].waitMS*0.001f;
				koma = (koma+1)%playMotion.poses.Length;
				nowPose = playMotion.poses[koma];
				}
			forms.SetForm(nowPose,interval,isLeft);
			}

		
		void Update(){
			float ert=0.0f;
			float nt=0.0f;
			interval = 0.05f;
			realTime = Time.realtimeSinceStartup;
			// Static and shared by all instances: it counts frames since the last tick that ran
			// with standBy set.
			idleCount+=1;
			ccount+=Time.deltaTime;
			// In edit mode the hand-edited pose is applied every frame before the tick gate. In
			// play mode nothing runs until the next tick.
			if(isEditMode){
				nowPose = utility.data;
				ert = forms.fRotY+offsetRot;
				nt = forms.nRotX;
				// The yaw quaternion is on the right, so yaw about y acts first and the roll about
				// z follows.
				targetEarth.rotation = Quaternion.AngleAxis(forms.fRotZ,Vector3.forward)*Quaternion.AngleAxis(ert,Vector3.up);
				forms.SetForm(nowPose,interval,isLeft);
				if(ccount < next)return;
				}else{
				if(ccount < next)return;
				ert = forms.fRotY+offsetRot;
				nt = forms.nRotX;
				targetEarth.rotation = Quaternion.AngleAxis(forms.fRotZ,Vector3.forward)*Quaternion.AngleAxis(ert,Vector3.up);
				UpdateMotion();
				}
			// Only one tick runs per frame. After a stall next jumps to ccount instead of queuing
			// catch-up ticks: ccount 1.00 with next 0.90 gives next 1.00.
			next = Mathf.Max(next+interval,ccount);
			if(!standBy)return;
			idleCount = 0;
			beat.Do();
			beat2.Do();
			// Hand sorting order is the arm's isUra2 times 20, and the legs stay at 10.
			leftHand.sortingOrder = leftArm.isUra2*20;
			rightHand.sortingOrder = rightArm.isUra2*20;
			leftHand.sortingLayerName = "Character";
			rightHand.sortingLayerName = "Character";
			leftLegMesh.sortingOrder = 10;
			rightLegMesh.sortingOrder = 10;
			leftLegMesh.sortingLayerName = "Character";
			rightLegMesh.sortingLayerName = "Character";
			// Legs are mirrored on x when facing left: the scale becomes (-8,8,8) instead of
			// (8,8,8).
			leftLegMesh.transform.localScale = new Vector3(isLeft?-10:10,10,10)*0.8f;
			rightLegMesh.transform.localScale = new Vector3(isLeft?-10:10,10,10)*0.8f;
			ALSALIAStatics.myCount+=1;
			// cl maps yaw into 0–2 with the sign reversed: ert 90 gives -0.5, which wraps to 1.5.
			float cl = ert/-180.0f;
			while(cl < 0.0f)cl+=2.0f;
			while(cl > 2.0f)cl-=2.0f;
			if(!standBy)return;
			
			// Yaw is wrapped into -180..180 for each consumer, so ert 200 becomes -160. The legs
			// add their pose offsets before wrapping.
			float ert2 = ert;
			while(ert2 < -180.0f) ert2+=360.0f;
			while(ert2 > 180.0f) ert2-=360.0f;
			faceSystem.ManualUpdate(ert2,nt);
			
			ert2 = ert+nowPose.leftLegOffset;
			while(ert2 < -180.0f) ert2+=360.0f;
			while(ert2 > 180.0f) ert2-=360.0f;
			leftLegSystem.ManualUpdate(ert2);
			
			ert2 = ert+nowPose.rightLegOffset;
			while(ert2 < -180.0f) ert2+=360.0f;
			while(ert2 > 180.0f) ert2-=360.0f;
			rightLegSystem.ManualUpdate(ert2);
			
			leftSleeve.Calc();
			rightSleeve.Calc();
			foreach(var s in hairs){
				s.CalcMesh();
				}
			// u is 0.1 plus 7.5 times how far the morpher's y sits below 0.15: y 0.05 gives 0.85,
			// and any y of 0.15 or more gives 0.1.
			float u = 0.1f+Mathf.Max(0.0f,(-openMorpher.Rel(0).y+0.15f)*7.5f);
			foreach(var s in cloths){
				s.Called(cl,u);
				// Each cloth piece gets the limb mesh that matches its pattern, and only body
				// pieces pass true.
				if(s.Pattern == CylPattern.Body)s.SetMeshes(body,true);
				if(s.Pattern == CylPattern.LeftLeg)s.SetMeshes(leftLeg,false);
				if(s.Pattern == CylPattern.RightLeg)s.SetMeshes(rightLeg,false);
				if(s.Pattern == CylPattern.LeftArm)s.SetMeshes(leftArm,false);
				if(s.Pattern == CylPattern.RightArm)s.SetMeshes(rightArm,false);
				}
			}
		}
	}
