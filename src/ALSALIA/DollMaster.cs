/*
 * Plain data shapes that describe a character. ALSALIAClothes holds texture names, a depth, a
 * pattern number and a flag for each garment. FaceSet holds front and back hair textures with a
 * rotation. PartsFormats holds the face, leg and hand textures with their rotation arrays and
 * sizes. ALSALIAChara collects arrays of hair sets and clothes together with the part formats and
 * a name.
 */
using UnityEngine;

using LitJson;


namespace ALSALIA
{
    public enum CylPattern
    {
        Body = 0,
        LeftArm,
        RightArm,
        LeftLeg,
        RightLeg,
        /// <summary>
        /// Each member after Body takes the next value in turn, so ANY is 5.
        /// </summary>
        ANY
    }
    public struct ALSALIAClothes
    {
        public string frontTexName;
        public string backTexName;
        public string morphFrontTexName;
        public string morphBackTexName;
        public string widthMapTexName;
        public string sideMapTexName;
        public int depth;
        public int pattern;
        public bool useSpaceBone;
    }
    public struct FaceSet
    {
        public string backHairTexName;
        public string backHairMorphTexName;
        public string frontHairTexName;
        public string frontHairMorphTexName;
        public bool crampFront;
        public int rot;
    }
    public struct PartsFormats
    {
        public string faceTexName;
        public int[] faceRots;
        public int faceV;
        public string legsTexName;
        public int[] legsRots;
        public string handsTexName;
        public int handsH;
    }
    public struct ALSALIAChara
    {
        public Extensions extensions;
        public FaceSet[] hairSets;
        public ALSALIAClothes[] clothes;
        public PartsFormats datail;
        public string name;
    }
}
