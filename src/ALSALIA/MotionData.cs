/*
 * Plain data for one motion: its poses, loop flag, labels and time offset.
 */
using UnityEngine;

namespace ALSALIA
{
    public class MotionData
    {
        public PoseData[] poses;
        public bool isLoop;
        public string code;
        public string name;
        public int timeOffset;
    }
}
