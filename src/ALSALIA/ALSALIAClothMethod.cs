/*
 * Drives one clothing piece drawn by an outer and an inner renderer that share one mesh and
 * receive the same shader properties. SetData stores a loaded texture set and pattern, and keeps
 * the red channel of the morph textures. It swaps in arm materials when needed and calls
 * CalcWidthMap, which scans the width and side masks into one-pixel-wide lookup textures for both
 * materials. SetMeshes builds the mesh through a Bonear on its first call, lets the bone update it
 * on each call, and derives render order from depth and the bone's isUra values. Called forwards
 * rotation and, for the body pattern only, an opening amount.
 */
using UnityEngine;


namespace ALSALIA
{
    public class ALSALIAClothMethod : MonoBehaviour
    {

        /// <summary>
        /// Put on the outer (O) and inner (I) renderers by SetData when the pattern is an arm;
        /// every later property write then targets them.
        /// </summary>
        [SerializeField] private Material isVMatI;
        [SerializeField] private Material isVMatO;

        [SerializeField]
        private CylPattern pattern;
        [SerializeField]
        private Texture2D front;
        [SerializeField]
        private Texture2D back;
        [SerializeField]
        private Texture2D widthMapSrc;
        [SerializeField]
        private Texture2D sideMapSrc;
        public bool useSpace;
        [SerializeField]
        private Renderer outerRenderer;
        [SerializeField]
        private Renderer innerRenderer;
        /// <summary>
        /// Last sorting orders written by SetMeshes; serialized, so they show in the Inspector.
        /// </summary>
        [SerializeField]
        private int cOuter;
        [SerializeField]
        private int cInner;

        /// <summary>
        /// Overwritten by SetData; the outer side gets +depth and the inner side -depth, so the
        /// outer surface sorts above the inner one.
        /// </summary>
        [SerializeField]
        private int depth = 10;
        /// <summary>
        /// Lets SetMeshes create mm only once; later calls reuse it.
        /// </summary>
        private bool atFirst = true;

        /// <summary>
        /// Red channel of the morph front texture in GetPixels order (row by row from the bottom),
        /// length pxlFW * pxlFH; the back arrays follow the same layout.
        /// </summary>
        public float[] pxlFront;
        public float[] pxlBack;
        public int pxlFW;
        public int pxlFH;
        public int pxlBW;
        public int pxlBH;
        /// <summary>
        /// One entry per row (per column for arms): r is the covered span as a fraction of the scan
        /// length minus 0.01, b is its midpoint, and g and a are the same for the side map; wcs2
        /// only gets its g channel filled, and only for non-arm patterns.
        /// </summary>
        public Color[] wcs;
        public Color[] wcs2;
        /// <summary>
        /// Set by SetData; a value of 1 makes SetMeshes take the sorting order from the bone's
        /// isUra2 instead of isUra.
        /// </summary>
        public int far;
        /// <summary>
        /// The outer renderer's material, captured after CalcWidthMap has set all its properties.
        /// </summary>
        public Material morphSrc;

        /// <summary>
        /// SetMeshes later reads the depth, pattern and far stored here.
        /// </summary>
        public void SetData(ALSALIAFmtManager.ALSALIAClothesTex data, CylPattern pat,int _far)
        {
            // A missing morph texture leaves the earlier array and size as they were.
            if (data.morphFrontTex != null)
            {
                pxlFW = data.morphFrontTex.width;
                pxlFH = data.morphFrontTex.height;
                Color[] pixels = data.morphFrontTex.GetPixels();
                pxlFront = new float[pixels.Length];
                for (int i = 0; i < pixels.Length; i++)
                {
                    pxlFront[i] = pixels[i].r;
                }
            }

            if (data.morphBackTex != null)
            {
                pxlBW = data.morphBackTex.width;
                pxlBH = data.morphBackTex.height;
                Color[] pixels = data.morphBackTex.GetPixels();
                pxlBack = new float[pixels.Length];
                for (int i = 0; i < pixels.Length; i++)
                {
                    pxlBack[i] = pixels[i].r;
                }

            }
            
            far = _far;
            
            // The material swap comes first so that _Far here and every property CalcWidthMap sets
            // land on the arm materials.
            if (pat == CylPattern.LeftArm || pat == CylPattern.RightArm)
            {
                outerRenderer.material = isVMatO;
                innerRenderer.material = isVMatI;
                outerRenderer.material.SetInt("_Far", _far);
                innerRenderer.material.SetInt("_Far", _far);
            }

            // CalcWidthMap reads all of these fields, so they must be assigned before it is
            // called.
            this.front = data.frontTex;
            this.back = data.backTex;
            this.widthMapSrc = data.widthMapTex;
            this.sideMapSrc = data.sideMapTex;
            this.depth = data.depth;
            this.pattern = pat;
            CalcWidthMap();

            morphSrc = outerRenderer.material;
        }

        public CylPattern Pattern
        {
            get
            {
                return pattern;
            }
        }
        
        private Mesh mm;
        /// <summary>
        /// The first call builds mm through bone.MakeMesh; each call then passes it to bone.Demand
        /// with this component, assigns it to both filters, and sets shader rank and sorting order.
        /// </summary>
        public void SetMeshes(Bonear bone,bool doMorph = false)
        {
            if (atFirst)
            {
                mm = new Mesh();
                bone.MakeMesh(ref mm);
                atFirst = false;
            }

            bone.Demand(this,ref mm);
            outerRenderer.GetComponent<MeshFilter>().mesh = mm;
            innerRenderer.GetComponent<MeshFilter>().mesh = mm;
            // isUra times rankStep shifts both sides together: with depth 10 and isUra = -1, a
            // body piece gets outer 10 - 20 = -10 and inner -10 - 20 = -30, while a leg gets 9 and
            // -11.
            int rankStep = 20;
            if (pattern == CylPattern.LeftLeg || pattern == CylPattern.RightLeg)
            {
                rankStep = 1;
            }

            int i = bone.isUra * rankStep;

            // The shader rank always follows isUra; only the sorting order below switches to
            // isUra2 when far is 1, so the two can differ.
            outerRenderer.material.SetInt("_Rank", depth + i);
            innerRenderer.material.SetInt("_Rank", -depth + i);

            if (far == 1)
            {
                i = bone.isUra2 * rankStep;
            }


            // The chained assignment also records the values in cOuter and cInner.
            outerRenderer.sortingOrder = cOuter = depth + i;
            innerRenderer.sortingOrder = cInner = -depth + i;
            
            outerRenderer.sortingLayerName = "Character";
            innerRenderer.sortingLayerName = "Character";

        }
        /// <summary>
        /// For each row (each column for arms), finds the first and last pixel whose alpha exceeds
        /// 0.5 in the width map and, if present, the side map. It turns span and midpoint into
        /// fractions and uploads them as 1 × size textures, together with the front and back
        /// textures and the per-pattern center and flip values.
        /// </summary>
        private void CalcWidthMap()
        {
            

            Color[] colors = widthMapSrc.GetPixels();
            Color[] colors2 = null;
            if (sideMapSrc != null)
            {
                colors2 = sideMapSrc.GetPixels();
            }
            // Set to 1 only for the right arm and sent to the shaders as _VINV.
            int vinv = 0;
            int width = widthMapSrc.width;
            int height = widthMapSrc.height;

            float center = 0.5f;


            bool isVert = false;
            switch (pattern)
            {
                case CylPattern.Body:

                    break;
                case CylPattern.LeftLeg:
                    center = 0.45f;
                    break;
                case CylPattern.RightLeg:
                    center = 0.55f;
                    break;
                case CylPattern.RightArm:
                    center = 0.65f;
                    isVert = true;
                    vinv = 1;
                    break;
                case CylPattern.LeftArm:
                    center = 0.65f;
                    isVert = true;
                    break;
            }
            // Arms keep one entry per column, the other patterns one per row.
            int size = isVert ? width : height;
            Texture2D widthMap = new Texture2D(1, size);
            Texture2D sideMap = new Texture2D(1, size);
            wcs = new Color[size];
            wcs2 = new Color[size];
            if (isVert)
            {
                for (int i = 0; i < width; i++)
                {
                    // Starting at mid-height means a column with no covered pixel gives a span of
                    // 0 (stored as -0.01) and a midpoint near 0.5.
                    int l = height / 2;
                    int r = height / 2;
                    int l2 = height / 2;
                    int r2 = height / 2;

                    for (int k = 0; k < height; k++)
                    {
                        if (colors[k * width + i].a > 0.5f)
                        {
                            l = k;
                            break;
                        }
                    }

                    for (int k = height - 1; k >= 0; k--)
                    {
                        if (colors[k * width + i].a > 0.5f)
                        {
                            r = k;
                            break;
                        }
                    }
                    var pl = Mathf.Abs(l - r);
                    // For arms the spans run down a column, so they are divided by height.
                    wcs[i].r = ((float)pl) / height - 0.01f;

                    if (pl > 40)
                    {
                        Debug.Log(i + ":" + l + "," + r);
                    }
                    // With height 64 and covered rows 10 to 50, r = 40/64 - 0.01 = 0.615 and b =
                    // (10 + 50) / 2 / 64 = 0.469.
                    wcs[i].b = ((l + r) / 2f) / height;
                    if (sideMapSrc != null)
                    {
                        for (int k = 0; k < height; k++)
                        {
                            if (colors2[k * width+i].a >0.5f)
                            {
                                l2 = k;
                                break;
                            }
                        }

                        for (int k = height - 1; k >= 0; k--)
                        {
                            if (colors2[k * width + i].a > 0.5f)
                            {
                                r2 = k;
                                break;
                            }
                        }
                        var pl2 = Mathf.Abs(l2 - r2);
                        wcs[i].g = ((float)pl2) / height - 0.01f;
                        wcs[i].a = ((l2 + r2) / 2f) / height;
                    }
                    else
                    {
                        // Without a side map the side span copies the main span and is centered at
                        // 0.5.
                        wcs[i].g = wcs[i].r;
                        wcs[i].a = 0.5f;
                    }
                }

            }
            else
            {
                for (int i = 0; i < height; i++)
                {
                    int l = width / 2;
                    int r = width / 2;
                    int l2 = width / 2;
                    int r2 = width / 2;

                    // Legs scan only their own half: the right leg from mid-width rightwards, the
                    // left leg up to mid-width.
                    for (int k = (int)(pattern == CylPattern.RightLeg ? (width/2f): 0); k < (pattern == CylPattern.LeftLeg ? width / 2 + 1 : width); k++)
                    {
                        if (colors[i * width + k].a > 0.5f)
                        {
                            l = k;
                            break;
                        }
                    }

                    // The reverse scan mirrors the forward one: for a 100-pixel-wide left leg both
                    // cover columns 0 to 50, and for a right leg 50 to 99.
                    for (int k = (int)(pattern == CylPattern.LeftLeg ? (width / 2f) : width - 1); k >= (pattern == CylPattern.RightLeg ? width / 2 : 0); k--)
                    {
                        if (colors[i * width + k].a > 0.5f)
                        {
                            r = k;
                            break;
                        }
                    }
                    var pl = Mathf.Abs(l - r);
                    wcs[i].r = ((float)pl) / width - 0.01f;
                    wcs[i].b = ((l + r) / 2f) / width;
                    if (sideMapSrc != null)
                    {
                        for (int k = 0; k < width; k++)
                        {
                            if (colors2[i * width + k].a > 0.5f)
                            {
                                l2 = k;
                                break;
                            }
                        }

                        for (int k = width - 1; k >= 0; k--)
                        {
                            if (colors2[i * width + k].a > 0.5f)
                            {
                                r2 = k;
                                break;
                            }
                        }
                        var pl2 = Mathf.Abs(l2 - r2);
                        wcs[i].g = ((float)pl2) / width - 0.01f;
                        wcs[i].a = ((l2 + r2) / 2f) / width;
                    }
                    else
                    {
                        // With no side map the body's side span is three quarters of its main
                        // span; legs copy it unchanged.
                        wcs[i].g = wcs[i].r * ((pattern == CylPattern.Body)?0.75f:1f);
                        wcs[i].a = 0.5f;
                    }
                }
                // kp becomes the first row from the bottom whose center pixel is not fully
                // transparent, or the row at 65% of the height if that comes first.
                int kp = 0;
                for (int i = 0; i < height; i++)
                {
                    if (colors[i * width + width / 2].a != 0 || (float)i / height >= 0.65f)
                    {
                        kp = i;
                        break;
                    }
                }

                // Fills the wcs2 g channel from kp down to row 1 with (distance / height)^1.5:
                // with height 100 and kp 40, row 40 gets 0, row 39 about 0.001 and row 1 about
                // 0.244; row 0 and rows above kp stay 0.
                int qr=0;
                for (; kp > 0; kp--)
                {
                    var ii = ((float)qr) / height;
                    wcs2[kp].g = Mathf.Pow(ii, 1.5f);
                    qr++;
                }
            }
            float VRatio = 1.0f;
            widthMap.SetPixels(wcs);
            // Bilinear filtering lets the shader blend between neighbouring entries of the 1 ×
            // size maps.
            widthMap.filterMode = FilterMode.Bilinear;
            widthMap.Apply();
            sideMap.SetPixels(wcs2); sideMap.filterMode = FilterMode.Bilinear;
            sideMap.Apply();

            // Base order from depth alone; SetMeshes later replaces it with the isUra offsets.
            outerRenderer.sortingOrder = depth;
            innerRenderer.sortingOrder = -depth;

            outerRenderer.material.SetTexture("_FrontTex", front);
            innerRenderer.material.SetTexture("_FrontTex", front);
            outerRenderer.material.SetTexture("_BackTex", back);
            innerRenderer.material.SetTexture("_BackTex", back);
            
            outerRenderer.material.SetFloat("_Center", center);
            innerRenderer.material.SetFloat("_Center", center);
            outerRenderer.material.SetTexture("_WidthMap", widthMap);
            innerRenderer.material.SetTexture("_WidthMap", widthMap);
            outerRenderer.material.SetTexture("_OpenMap", sideMap);
            innerRenderer.material.SetTexture("_OpenMap", sideMap);
            outerRenderer.material.SetFloat("_Ratio", VRatio);
            innerRenderer.material.SetFloat("_Ratio", VRatio);
            outerRenderer.material.SetInt("_Rank", depth); 
            innerRenderer.material.SetInt("_Rank", -depth); 
            outerRenderer.material.SetInt("_VINV", vinv);
            innerRenderer.material.SetInt("_VINV", vinv);
        }

        /// <summary>
        /// _R goes to both renderers on every call; _O is applied only for the body pattern, so
        /// other pieces keep their last _Open.
        /// </summary>
        public void Called(float _R,float _O)
        {
            innerRenderer.material.SetFloat("_Rotate", _R);
            outerRenderer.material.SetFloat("_Rotate", _R);
            
            if(pattern!=CylPattern.Body){return;}
            innerRenderer.material.SetFloat("_Open", _O);
            outerRenderer.material.SetFloat("_Open", _O);
        }
    }
}
