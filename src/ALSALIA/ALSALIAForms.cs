/*
 * Drives a rigged figure's joints from PoseData. Calcs runs each pose value through its own filter
 * into the newEulers targets and the new yaw, roll, neck and offset targets, mirroring left and
 * right slots and signs when the figure faces left. ChangeEuls and ChangeDouble start a new pose
 * by keeping the current targets as the old ones and resetting the blend timer ks, which Update
 * advances each frame. SetForm is then called once per step: it pushes another sample through the
 * filters and eases every joint from old to new targets on a cosine curve. It also repositions
 * baseP relative to BBB.
 */
using UnityEngine;

namespace ALSALIA{
	public class ALSALIAForms : MonoBehaviour{
		
		/// <summary>
		/// Slot count for filtered rotations: 0 and 1 are earth and hip, 2–5 the hand joints, 6–9
		/// the leg joints and 11 feeds NeckRotater.
		/// </summary>
		const int formerc = 12;
		
		public Vector3 NeckRotater;
		
		[SerializeField]
		Transform SKT,baseP;
		
		[SerializeField]
		Transform earth;
		[SerializeField]
		Transform hip;
		
		[SerializeField]
		Transform leftLeg1;
		[SerializeField]
		Transform leftLeg2;
		[SerializeField]
		Transform rightLeg1;
		[SerializeField]
		Transform rightLeg2;
		
		[SerializeField]
		Transform leftHand1;
		[SerializeField]
		Transform leftHand2;
		[SerializeField]
		Transform rightHand1;
		[SerializeField]
		Transform rightHand2;
		
		[SerializeField]
		Transform atf1,atf2;
		
		[SerializeField]
		Transform BBB;
		
		[HideInInspector]
		public float fRotY,fRotZ,nRotX;
		public float offsetRot;
		
		Vector3[] oldEulers = new Vector3[formerc];
		Vector3[] newEulers = new Vector3[formerc];
		
		bool isLeftC;
		float ks;
		Vector3 oldOffset,newOffset;
		float oldNeckX,newNeckX;
		float oldRotsY,oldRotsZ,newRotsY,newRotsZ;
		
		IIR[] iirs = new IIR[formerc];
		IIR1d nnIIR = new IIR1d(1.0f);
		IIR1d rotIIR = new IIR1d(1.0f);
		IIR1d rrIIR = new IIR1d(1.0f);
		IIR offsetIIR = new IIR(1.0f);
		
		public Vector3 offsets{
			get{
				// Cosine ease over the first 0.125 s after a pose change: ks 0 gives 0, ks 0.0625
				// gives 0.5, and from ks 0.125 on it stays 1.
				float s = 0.5f-0.5f*Mathf.Cos(Mathf.Clamp01(8.0f*ks)*Mathf.PI);
				// The x component is negated, so a blended offset of (0.2,0.1,0) reads as
				// (-0.2,0.1,0).
				return Vector3.Scale(new Vector3(-1.0f,1.0f,1.0f),Vector3.Lerp(oldOffset,newOffset,s));
				}
			}
		
		void Awake(){
			for(int i=0;i<formerc;i++){
				iirs[i] = new IIR(1.0f);
				}
			}

		/// <summary>
		/// Keeps the current targets as the start of a new blend and resets ks, then computes fresh
		/// targets in absolute mode, which first passes the raw yaw and neck values to their
		/// filters through Hack.
		/// </summary>
		public void ChangeEuls(PoseData setting,bool isLeft){
			if(isLeft != isLeftC) isLeftC = isLeft;
			ks = 0.0f;
			for(int i=0;i<formerc;i++){
				oldEulers[i] = newEulers[i];
				}
			oldOffset = newOffset;
			oldRotsY = fRotY;
			oldRotsZ = fRotZ;
			oldNeckX = nRotX;
			Calcs(setting,true);
			}
		
		
		/// <summary>
		/// Snaps to settingFrom in one call: every filter's Z flag is raised only for the Calcs
		/// call, and the blend factor is fixed at 1 so each joint takes its new target directly.
		/// The old arrays are not touched, so a following ChangeEuls makes these targets the start
		/// of the next blend.
		/// </summary>
		public void ChangeDouble(PoseData settingFrom,PoseData settingTo,bool isLeft){
			if(isLeft != isLeftC) isLeftC = isLeft;
			ks = 0.0f;
			for(int i=0;i<formerc;i++){
				iirs[i].Z = true;
				}
			rotIIR.Z = true;
			rrIIR.Z = true;
			nnIIR.Z = true;
			offsetIIR.Z = true;
			Calcs(settingFrom,true);
			for(int i=0;i<formerc;i++){
				iirs[i].Z = false;
				}
			rotIIR.Z = false;
			nnIIR.Z = false;
			rrIIR.Z = false;
			offsetIIR.Z = false;
			float s = 1.0f;
			earth.transform.localEulerAngles = Vector3.Lerp(oldEulers[0],newEulers[0],s);
			hip.transform.localEulerAngles = Vector3.Lerp(oldEulers[1],newEulers[1],s);
			
			leftHand1.transform.localEulerAngles = Vector3.Lerp(oldEulers[2],newEulers[2],s);
			leftHand2.transform.localEulerAngles = Vector3.Lerp(oldEulers[3],newEulers[3],s);
			rightHand1.transform.localEulerAngles = Vector3.Lerp(oldEulers[4],newEulers[4],s);
			rightHand2.transform.localEulerAngles = Vector3.Lerp(oldEulers[5],newEulers[5],s);

			leftLeg1.transform.localEulerAngles = Vector3.Lerp(oldEulers[6],newEulers[6],s);
			leftLeg2.transform.localEulerAngles = Vector3.Lerp(oldEulers[7],newEulers[7],s);
			rightLeg1.transform.localEulerAngles = Vector3.Lerp(oldEulers[8],newEulers[8],s);
			rightLeg2.transform.localEulerAngles = Vector3.Lerp(oldEulers[9],newEulers[9],s);
			
			NeckRotater = Vector3.Lerp(oldEulers[11],newEulers[11],s);
			
			// SKT's local rotation is cleared so the world down vector shows the parent's roll:
			// for a parent rolled θ about z, Atan2 gives θ−90°, adding 90° gives θ, and SKT then
			// takes θ/2 as its local z angle, so an upright parent gives 0.
			SKT.transform.localRotation = Quaternion.identity;
			Vector3 downDir = SKT.transform.rotation*Vector3.down;
			float trueAngle = Mathf.Atan2(downDir.y,downDir.x)+90.0f*Mathf.Deg2Rad;
			SKT.transform.localEulerAngles = Vector3.forward*trueAngle*Mathf.Rad2Deg*0.5f;
			
			fRotY = Mathf.Lerp(oldRotsY,newRotsY,s);
			fRotZ = Mathf.Lerp(oldRotsZ,newRotsZ,s);
			nRotX = Mathf.Lerp(oldNeckX,newNeckX,s);
			
			float centerX = 0.5f*(atf1.position.x+atf2.position.x);
			float bottomY = Mathf.Min(atf1.position.y,atf2.position.y);
			centerX = hip.transform.position.x;
			// baseP's local position is BBB's x minus the hip's x, BBB's y minus the lower of atf1
			// and atf2 minus 0.5, plus the eased offset; it is computed after the joints are set,
			// so the world positions read here follow the new pose.
			baseP.transform.localPosition = -centerX*Vector3.right+(BBB.transform.position.x)*Vector3.right+(BBB.transform.position.y-(bottomY)-0.5f)*Vector3.up+Vector3.Lerp(oldOffset,newOffset,s);
			}
		
		/// <summary>
		/// Pushes one sample per target through its filter and stores the outputs as targets. With
		/// absolute true, the yaw and neck filters first get the raw pose values through Hack,
		/// using the same sign flip as below.
		/// </summary>
		void Calcs(PoseData setting,bool absolute){
			if(absolute){
				if(isLeftC){
					rotIIR.Hack(-setting.masRotY);
					nnIIR.Hack(-setting.neckOffset);
					}else{
					rotIIR.Hack(setting.masRotY);
					nnIIR.Hack(setting.neckOffset);
					}
				}
			// Facing left mirrors the figure: left-side values go into the right-side slots and
			// the reverse. The right-hand slots 4 and 5 get negated values either way. Leg Z,
			// neck, yaw, roll, neck offset and horizontal offset are negated.
			if(isLeftC){
				newEulers[0] = iirs[0].Put(Vector3.right*setting.earthX);
				newEulers[1] = iirs[1].Put(Vector3.right*setting.hipX);
				newEulers[4] = iirs[4].Put(-new Vector3(setting.leftHand1Y,0.0f,setting.leftHand1Z));
				newEulers[5] = iirs[5].Put(-new Vector3(setting.leftHand2Y,0.0f,setting.leftHand2Z));
				
				newEulers[2] = iirs[2].Put(new Vector3(setting.rightHand1Y,0.0f,setting.rightHand1Z));
				newEulers[3] = iirs[3].Put(new Vector3(setting.rightHand2Y,0.0f,setting.rightHand2Z));
				
				newEulers[8] = iirs[8].Put(new Vector3(setting.leftLeg1X,setting.leftLeg1Y,-setting.leftLeg1Z));
				newEulers[9] = iirs[9].Put(new Vector3(setting.leftLeg2X,0.0f,0.0f));
				newEulers[6] = iirs[6].Put(new Vector3(setting.rightLeg1X,setting.rightLeg1Y,-setting.rightLeg1Z));
				newEulers[7] = iirs[7].Put(new Vector3(setting.rightLeg2X,0.0f,0.0f));
				
				newEulers[10] = iirs[10].Put(Vector3.back*setting.earthX*setting.masRotY*0.01f);
				newEulers[11] = iirs[11].Put(Vector3.back*(-setting.neckX));
				
				newRotsY = rotIIR.Put(-setting.masRotY);
				newRotsZ = rrIIR.Put(-setting.masRotZ);
				newNeckX = nnIIR.Put(-setting.neckOffset);
				// Offsets are in hundredths: offSetX 50 and offSetY 20 become (0.5,0.2,0), with x
				// negated when facing left.
				newOffset = offsetIIR.Put(0.01f*(-Vector3.right*setting.offSetX+Vector3.up*setting.offSetY));
				}else{
				newEulers[0] = iirs[0].Put(Vector3.right*setting.earthX);
				newEulers[1] = iirs[1].Put(Vector3.right*setting.hipX);

				newEulers[2] = iirs[2].Put(new Vector3(setting.leftHand1Y,0.0f,setting.leftHand1Z));
				newEulers[3] = iirs[3].Put(new Vector3(setting.leftHand2Y,0.0f,setting.leftHand2Z));
				
				newEulers[4] = iirs[4].Put(-new Vector3(setting.rightHand1Y,0.0f,setting.rightHand1Z));
				newEulers[5] = iirs[5].Put(-new Vector3(setting.rightHand2Y,0.0f,setting.rightHand2Z));
				
				newEulers[6] = iirs[6].Put(new Vector3(setting.leftLeg1X,setting.leftLeg1Y,setting.leftLeg1Z));
				newEulers[7] = iirs[7].Put(new Vector3(setting.leftLeg2X,0.0f,0.0f));
				newEulers[8] = iirs[8].Put(new Vector3(setting.rightLeg1X,setting.rightLeg1Y,setting.rightLeg1Z));
				newEulers[9] = iirs[9].Put(new Vector3(setting.rightLeg2X,0.0f,0.0f));
				
				newEulers[10] = iirs[10].Put(Vector3.back*setting.earthX*setting.masRotY*0.01f);
				newEulers[11] = iirs[11].Put(Vector3.back*(setting.neckX));
				
				newRotsY = rotIIR.Put(setting.masRotY);
				newRotsZ = rrIIR.Put(setting.masRotZ);
				newNeckX = nnIIR.Put(setting.neckOffset);
				newOffset = offsetIIR.Put(0.01f*(Vector3.right*setting.offSetX+Vector3.up*setting.offSetY));
				}
			}
		
		void Update(){ks += Time.deltaTime;}
		
		/// <summary>
		/// Meant to run once per step of length interval. Each call pushes one sample into every
		/// filter, so the filters advance per call.
		/// </summary>
		public void SetForm(PoseData setting, float interval,bool isLeft){
			for(int i=0;i<formerc;i++){
				// Filter rate is interval·speed/10, clamped to 0–1 for the joints only. Interval
				// 0.05 with speed 100 gives 0.5 everywhere, while speed 300 gives 1 for the joints
				// but 1.5 for the yaw, roll, neck and offset filters.
				iirs[i].SetHz(Mathf.Clamp01(interval*setting.speed*0.1f));
				}
			offsetIIR.SetHz(setting.speed*interval*0.1f);
			rotIIR.SetHz(setting.speed*interval*0.1f);
			rrIIR.SetHz(setting.speed*interval*0.1f);
			nnIIR.SetHz(setting.speed*interval*0.1f);
			// s is read before Calcs, so a step right after a pose change (ks 0) still shows the
			// old pose.
			float s = 0.5f-0.5f*Mathf.Cos(Mathf.Clamp01(8.0f*ks)*Mathf.PI);
			
			Calcs(setting,false);
			earth.transform.localEulerAngles = Vector3.Lerp(oldEulers[0],newEulers[0],s);
			hip.transform.localEulerAngles = Vector3.Lerp(oldEulers[1],newEulers[1],s);

			leftHand1.transform.localEulerAngles = Vector3.Lerp(oldEulers[2],newEulers[2],s);
			leftHand2.transform.localEulerAngles = Vector3.Lerp(oldEulers[3],newEulers[3],s);
			rightHand1.transform.localEulerAngles = Vector3.Lerp(oldEulers[4],newEulers[4],s);
			rightHand2.transform.localEulerAngles = Vector3.Lerp(oldEulers[5],newEulers[5],s);

			leftLeg1.transform.localEulerAngles = Vector3.Lerp(oldEulers[6],newEulers[6],s);
			leftLeg2.transform.localEulerAngles = Vector3.Lerp(oldEulers[7],newEulers[7],s);
			rightLeg1.transform.localEulerAngles = Vector3.Lerp(oldEulers[8],newEulers[8],s);
			rightLeg2.transform.localEulerAngles = Vector3.Lerp(oldEulers[9],newEulers[9],s);

			NeckRotater = Vector3.Lerp(oldEulers[11],newEulers[11],s);

			SKT.transform.localRotation = Quaternion.identity;
			Vector3 downDir = SKT.transform.rotation*Vector3.down;
			float trueAngle = Mathf.Atan2(downDir.y,downDir.x)+90.0f*Mathf.Deg2Rad;
			SKT.transform.localEulerAngles = Vector3.forward*trueAngle*Mathf.Rad2Deg*0.5f;
			
			fRotY = Mathf.Lerp(oldRotsY,newRotsY,s);
			fRotZ = Mathf.Lerp(oldRotsZ,newRotsZ,s);
			nRotX = Mathf.Lerp(oldNeckX,newNeckX,s);
			
			float centerX = 0.5f*(atf1.position.x+atf2.position.x);
			float bottomY = Mathf.Min(atf1.position.y,atf2.position.y);
			centerX = hip.transform.position.x;
			baseP.transform.localPosition = -centerX*Vector3.right+(BBB.transform.position.x)*Vector3.right+(BBB.transform.position.y-(bottomY)-0.5f)*Vector3.up+Vector3.Lerp(oldOffset,newOffset,s);
			}
		}
	}
