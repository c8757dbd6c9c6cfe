/*
 * Declares the shapes of motion data. PoseData holds integer pose values: speed, wait time,
 * rotations for the body, limbs and neck, and offsets. MotionJson wraps an array of MotionData,
 * which ViewerSystem fills by passing a motion file's text to LitJson's JsonMapper.ToObject.
 * Warning 0649 is turned off here because this code never assigns these fields.
 */
using UnityEngine;
using ALSALIA;

#pragma warning disable 0649 // SerializeField付きメンバへの警告が出るので止める

namespace ALSALIA
{
    public struct PoseData
    {
        public int speed;
        public int waitMS;
        public int masRotY;
        public int masRotZ;
        public int earthX;
        public int hipX;
        public int leftHand1Y;
        public int leftHand1Z;
        public int leftHand2Y;
        public int leftHand2Z;
        public int rightHand1Y;
        public int rightHand1Z;
        public int rightHand2Y;
        public int rightHand2Z;
        public int leftLeg1X;
        public int leftLeg1Y;
        public int leftLeg1Z;
        public int leftLeg2X;
        public int rightLeg1X;
        public int rightLeg1Y;
        public int rightLeg1Z;
        public int rightLeg2X;
        public int neckX;
        public int offSetY;
        public int offSetX;

        public int neckOffset;
        public int leftLegOffset;
        public int rightLegOffset;
    }
    public struct MotionJson
    {
        public MotionData[] data;
    }
}

#pragma warning restore 0649
