/*
 * Loads a character package: Open downloads a JSON file through WWW and maps it into ALSALIAChara
 * with LitJson. It then loads each named texture from the JSON's directory one after another,
 * filling the public fields and the fst and mct arrays before passing itself to master.MakeChara.
 * LoadTex2DFromFileCor caches textures by name in texLib and hands back its result in the shared
 * field it, which Open reads right after each yield, so the loads must stay sequential.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LitJson;

namespace ALSALIA
{
    public class ALSALIAFmtManager : MonoBehaviour
    {

        /// <summary>
        /// One hair set: front and back textures with their morph textures, the rotation it is
        /// shown at, and limitter copied from crampFront.
        /// </summary>
        public struct FaceSetTex
        {
            public Texture2D backHairTex;
            public Texture2D backHairMorphTex;
            public Texture2D frontHairTex;
            public Texture2D frontHairMorphTex;

            public int rot;
            public bool limitter;
        }
        /// <summary>
        /// One clothing piece as handed to ALSALIAClothMethod.SetData; pattern is kept as the raw
        /// JSON integer and usb comes from useSpaceBone.
        /// </summary>
        public struct ALSALIAClothesTex
        {
            public Texture2D frontTex;
            public Texture2D backTex;
            public Texture2D morphFrontTex;
            public Texture2D morphBackTex;
            public Texture2D widthMapTex;
            public Texture2D sideMapTex;

            public int depth;
            public int pattern;
            
            public bool usb;
        }

        [SerializeField]
        private ALSALIAMaster master;




        /// <summary>
        /// Hides the inherited Object.name, so it holds the character name from the JSON, not the
        /// GameObject's name.
        /// </summary>
        [HideInInspector]
        public string name;
        [HideInInspector]
        public Texture2D sleeveTex;
        [HideInInspector]
        public Texture2D faceTex;
        [HideInInspector]
        public Texture2D handsTex;
        [HideInInspector]
        public Texture2D legsTex;

        [HideInInspector]
        public FaceSetTex[] fst;
        [HideInInspector]
        public ALSALIAClothesTex[] mct;
        [HideInInspector]
        public PartsFormats format;
        

        /// <summary>
        /// Keyed by the relative file name, so a texture named more than once is downloaded once
        /// and the same Texture2D is shared.
        /// </summary>
        private Dictionary<string, Texture2D> texLib = new Dictionary<string, Texture2D>();
        
        private string dirPath;
        private string filePath;
        /// <summary>
        /// Result slot for LoadTex2DFromFileCor; only meaningful right after that coroutine
        /// finishes.
        /// </summary>
        Texture2D it;

        /// <summary>
        /// A null name sets it to null without loading; a cached name returns the stored texture;
        /// otherwise the file is fetched from dirPath plus the name and then cached.
        /// </summary>
        private IEnumerator LoadTex2DFromFileCor(string filePath)
        {
            if (filePath == null)
            {
                it = null;
                yield break;
            }

            if (texLib.ContainsKey(filePath))
            {
                it = texLib[filePath];
                yield break;
            }
            else
            {
                WWW www = new WWW(dirPath + filePath);
                yield return www;

                var tex = www.texture;
                www.Dispose();
                texLib.Add(filePath, tex);
                it = texLib[filePath];
                yield break;
            }
        }

        public IEnumerator Open(string filePath)
        {
            print(filePath);
            // For "a/b/chara.json" dirPath becomes "a/b/"; a path with no '/' makes Substring
            // throw.
            dirPath = filePath.Substring(0, filePath.LastIndexOf("/")) + "/";

            WWW www = new WWW(filePath);
            yield return www;

            string jsonSrc = www.text;
            www.Dispose();

            ALSALIAChara chara = JsonMapper.ToObject<ALSALIAChara>(jsonSrc);
            

            
            // Body textures load first; the sleeve texture loads only if the optional extensions
            // section names one.
            yield return StartCoroutine(LoadTex2DFromFileCor(chara.datail.legsTexName));
            legsTex = it;
            yield return StartCoroutine(LoadTex2DFromFileCor(chara.datail.handsTexName));
            handsTex = it;
            yield return StartCoroutine(LoadTex2DFromFileCor(chara.datail.faceTexName));
            faceTex = it;
            if(chara.extensions != null && chara.extensions.sleeveTexName != null)
            {
                yield return StartCoroutine(LoadTex2DFromFileCor(chara.extensions.sleeveTexName));
                sleeveTex = it;
            }
            

            format = chara.datail;

            fst = new FaceSetTex[chara.hairSets.Length];
            mct = new ALSALIAClothesTex[chara.clothes.Length];
            name = chara.name;
            for(int i=0;i<fst.Length;i++)
            {

                yield return StartCoroutine(LoadTex2DFromFileCor(chara.hairSets[i].backHairTexName));
                fst[i].backHairTex = it;
                yield return StartCoroutine(LoadTex2DFromFileCor(chara.hairSets[i].backHairMorphTexName));
                fst[i].backHairMorphTex = it;

                yield return StartCoroutine(LoadTex2DFromFileCor(chara.hairSets[i].frontHairTexName));
                fst[i].frontHairTex = it;
                yield return StartCoroutine(LoadTex2DFromFileCor(chara.hairSets[i].frontHairMorphTexName));
                fst[i].frontHairMorphTex = it;

                fst[i].limitter = chara.hairSets[i].crampFront;
                fst[i].rot = chara.hairSets[i].rot;
            }
            for (int i = 0; i < mct.Length; i++)
            {
                yield return StartCoroutine(LoadTex2DFromFileCor(chara.clothes[i].frontTexName));
                mct[i].frontTex = it;
                yield return StartCoroutine(LoadTex2DFromFileCor(chara.clothes[i].backTexName));
                // A missing back or width map falls back to the front texture; missing morph and
                // side maps stay null, which SetData and CalcWidthMap check for.
                mct[i].backTex = (it == null)? mct[i].frontTex :it;
                yield return StartCoroutine(LoadTex2DFromFileCor(chara.clothes[i].widthMapTexName));
                mct[i].widthMapTex = (it == null)? mct[i].frontTex :it;
                
                yield return StartCoroutine(LoadTex2DFromFileCor(chara.clothes[i].morphFrontTexName));
                mct[i].morphFrontTex = it;
                yield return StartCoroutine(LoadTex2DFromFileCor(chara.clothes[i].morphFrontTexName));
                mct[i].morphBackTex = it;
                yield return StartCoroutine(LoadTex2DFromFileCor(chara.clothes[i].sideMapTexName));
                mct[i].sideMapTex = it;
                mct[i].depth = chara.clothes[i].depth;
                mct[i].usb = chara.clothes[i].useSpaceBone;
                mct[i].pattern = chara.clothes[i].pattern;
            }

            // Runs only after every texture has loaded, so MakeChara sees complete data.
            master.MakeChara(this);


            yield return null;
        }
    }
}
