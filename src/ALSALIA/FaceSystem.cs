/*
 * Chooses the face cell and hair set to show for a viewing rotation and animates blinking.
 * ManualUpdate first updates nowPat, the eye state from 0 to 2, either from a random countdown or,
 * when ALSALIAStatics.fixFace is set, from kcount and isCloser. DispHair then shows only the hair
 * set whose rot, or its negation, is nearest the rotation. Finally the nearest face rotation picks
 * nowRot and the mirror sign ik, and a unit quad is rebuilt with UVs that select that cell from
 * the face sheet. Start must run before ManualUpdate because it creates m.
 */
using UnityEngine;
using System.Collections.Generic;
namespace ALSALIA
{
    public class FaceSystem : MonoBehaviour
    {
        [SerializeField]
        private GameObject target;
        [SerializeField]
        private Transform mirror;
        
        public int ihk;
        public int ik;
        public List<HairSet> hairFolder = new List<HairSet>();
        public PartsFormats format; 
        private int nowHairRot;
        private int nowRot;
        private int nowPat;
        private bool blink = true;
        /// <summary>
        /// Selects how nowPat moves: 0 rises and falls around counts 6 and 4, 1 sits at 1 with a
        /// peak at 2, and 2 climbs to 2 and stays there.
        /// </summary>
        private int isCloser = 0;
        public void SetBlink(bool _blink)
        {
            blink=_blink;
        }
        public void SetPattern(int _pattern)
        {
            isCloser=_pattern;
        }
        Mesh m;
        void Start()
        {
            m = new Mesh();
        }

        /// <summary>
        /// Tries each hair rot with both signs, folds the gap into 0 to 180 and keeps the smallest:
        /// for a rotation of 100 and rots {0, 90}, k = -1 with rot 90 gives |-100 + 90| = 10 and
        /// wins. Ties keep the first match, which favours k = -1.
        /// </summary>
        private void DispHair(float _Rotate)
        {
            int dist = 9999;
            ihk = -1;
            for (int k = -1; k <= 1; k += 2)
            {
                for (int j = 0; j < hairFolder.Count; j++)
                {
                    int dif = Mathf.Abs((int)-_Rotate - hairFolder[j].rot * k);
                    dif = 180 - Mathf.Abs(180 - dif);
                    if (dif < dist)
                    {
                        nowHairRot = j;
                        ihk = k;
                        dist = dif;
                    }
                }
            }

            // Only the chosen hair set stays active; null front or back parts are skipped.
            for (int i = 0; i < hairFolder.Count; i++)
            {
                if(hairFolder[i].front != null)
                    hairFolder[i].front.gameObject.SetActive(i == nowHairRot);
                if(hairFolder[i].back != null)
                    hairFolder[i].back.gameObject.SetActive(i == nowHairRot);
            }
            
        }
        /// <summary>
        /// Countdown shared by both modes; CountReset sets it from outside, which is the only way
        /// it changes while fixFace is on.
        /// </summary>
        int kcount = 0;
        public void CountReset(int count = 0)
        {
            kcount = count;
        }
        public void ManualUpdate(float _Rotate, float _plus)
        {

            
            

            if (!ALSALIAStatics.fixFace)
            {
                

                
                // Random.Range with ints excludes the upper bound, so a new countdown is 15 to 74
                // steps.
                if (kcount == 0)
                {
                    kcount = Random.Range(15, 75);
                }
                kcount--;
                // Only even counts change the state; with isCloser 0 it rises at counts 6 and 4
                // and falls on the other even counts, giving a short blink near the end of each
                // countdown.
                if (kcount % 2 == 0)
                {
                   if(isCloser == 0)
                   {
                        if (kcount == 4 || kcount == 6)
                        {
                            if(nowPat < 2)nowPat++;
                        }
                        else
                        {
                            if(nowPat > 0)
                                nowPat--;
                        }
                   }
                   else
                   if(isCloser == 1)
                   {
                        if (kcount == 4)
                        {
                            nowPat = 2;
                        }
                        else
                        {
                            nowPat = 1;
                        }
                   }
                   else
                   {
                    if(nowPat < 2)nowPat++;
                   }
                }
            }
            else
            {
                // When blinking is off the state stays 0; isCloser values other than 0 to 2 leave
                // nowPat unchanged.
                if(!blink){
                    nowPat = 0;
                }else
                switch(isCloser)
                {
                    case 0:
                        
                        nowPat =0;
                        if(kcount == 2 || kcount == 4 )
                        {
                            nowPat = 1;
                        }
                        if(kcount == 3 )
                        {
                            nowPat = 2;
                        }
                    break;
                    case 1:
                        nowPat = 1;
                        if(kcount==2)
                        {
                            nowPat = 2;
                        }
                    break;
                    case 2:
                        nowPat = 2;
                    break;
                }
            }
            

            DispHair(_Rotate);

            nowRot = 0;
            int dist = 9999;
            ik = -1;
            for (int k = -1; k <= 1; k += 2)
            {
                for (int j = 0; j < format.faceRots.Length; j++)
                {
                    int dif = Mathf.Abs((int)-_Rotate - format.faceRots[j] * k - (int)_plus);
                    // Wraps the gap as the hair does; _plus can take it past 360, hence the
                    // modulo.
                    dif = 180 - Mathf.Abs(180 - dif % 360);
                    if (dif < dist)
                    {
                        nowRot = j;
                        ik = k;
                        dist = dif;
                    }
                }
            }

            // ik is -1 or 1, so the mirror's x scale flips the face when the negated rotation
            // matched best.
            mirror.localScale = new Vector3(ik, 1, 1);



            Vector3[] ver = new Vector3[4];
            ver[0] = new Vector3(-0.5f, -0.5f, 0);
            ver[1] = new Vector3(-0.5f, 0.5f, 0);
            ver[2] = new Vector3(0.5f, -0.5f, 0);
            ver[3] = new Vector3(0.5f, 0.5f, 0);

            Vector2[] uv = new Vector2[4];
            // Cell center: column nowPat of faceV, row nowRot of faceRots.Length; ah is the
            // horizontal half-size and aw the vertical one. With faceV 3, 8 rotations, nowPat 1
            // and nowRot 2, u spans 0.333 to 0.667 and v spans 0.25 to 0.375.
            Vector2 bv = new Vector2((nowPat * 2.0f + 1) / (format.faceV * 2), (nowRot * 2.0f + 1) / (format.faceRots.Length * 2));
            float aw = 1.0f / (format.faceRots.Length * 2);
            float ah = 1.0f / (format.faceV * 2);
            uv[0] = bv + new Vector2(-ah, -aw);
            uv[1] = bv + new Vector2(-ah, aw);
            uv[2] = bv + new Vector2(ah, -aw);
            uv[3] = bv + new Vector2(ah, aw);
            int[] ts = new int[6] { 0,1,2,2,1,3};
            m.vertices = ver;
            m.uv = uv;
            m.triangles = ts;
            target.GetComponent<MeshFilter>().mesh = m;
            target.GetComponent<MeshRenderer>().sortingLayerName = "Character";
        }
    }

    
}
