/*
 * Sets up an outer and an inner renderer from a width map image, then steps their shared rotation
 * through 16 stops, 0.1 s apart. CalcWidthMap scans every full row of the width map, and of the
 * side map if one is set, for the first and last opaque columns. It packs width and centre
 * fractions into a 1×H texture and hands it to both materials with the front and back textures, a
 * pattern-dependent centre and signed sort ranks. Turn converts each 22.5° stop to a 0..2 value
 * and passes it to Called.
 */
using System.Collections;
using UnityEngine;
using ALSALIA;

public class ssc528 : MonoBehaviour
{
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
    [SerializeField]
    private Renderer outerRenderer;
    [SerializeField]
    private Renderer innerRenderer;

    /// <summary>
    /// One entry per source row: r is front width, b front centre, g side width and a side centre,
    /// as fractions of W. wcs2 keeps its zero-initialised colours, so the open map is all zero.
    /// </summary>
    public Color[] wcs;
    public Color[] wcs2;
    [SerializeField]
    private float _Rotate;

    [SerializeField]
    private int depth = 10;

    void Start()
    {
        CalcWidthMap();

		StartCoroutine("Turn");

      
    }
    public CylPattern Pattern
    {
        get
        {
			return this.pattern;
        }
    }

	IEnumerator Turn()
	{
		var count = 0;
		var tex = new Texture2D(256, 256, TextureFormat.RGB24, false);
		while(true)
		{

			// Example: count 1 gives 22.5°, then -0.125, which wraps to 1.875; count 8 gives -1,
			// which wraps to 1.
			_Rotate = count * 22.5f;

			var _R = _Rotate / (-180f);
			while(_R < 0)
			{
				_R += 2f;
			}
			while(_R > 2f)
			{
				_R -= 2f;
			}			
			Called(_R);
			
			var mPath = "record/" + System.DateTime.Now.ToString("yyyyMMdd-HHmmss");

			// Stops 0 to 15 are applied, and the loop ends once count reaches 16.
			count ++;
			if(count == 16)
			{
				break;
			}
			yield return new WaitForSeconds(0.1f);
		}
		Destroy(tex);
	}

    void Update()
    {
    }
	/// <summary>
	/// Sets the same rotation value on both materials so the two layers stay aligned.
	/// </summary>
	public void Called(float _R)
	{
		innerRenderer.material.SetFloat("_Rotate", _R);
		outerRenderer.material.SetFloat("_Rotate", _R);
	}

    void CalcWidthMap()
    {

        var srcC = widthMapSrc.GetPixels();
        Color[] sideMapC = null;

        var vi = 0;

        var W = widthMapSrc.width;
        var H = widthMapSrc.height;

        var tex = new Texture2D(1, H);
        var tex2 = new Texture2D(1, H);

        var cR = 0.5f;
        var reversed = false;
        // The pattern picks _Center: 0.5 for body, 0.45 for the left leg, 0.55 for the right leg
        // and 0.65 for either arm. Arms are marked reversed, and only the right arm sets _VINV to
        // 1.
        switch (pattern)
        {
            case CylPattern.Body:
                break;

            case CylPattern.LeftLeg:
                cR =  0.45f;
                break;
            case CylPattern.RightLeg:
                cR = 0.55f;
                break;
				
			case ALSALIA.CylPattern.RightArm:
				cR = 0.65f;
				reversed = true;
				vi = 1;
                break;
            case ALSALIA.CylPattern.LeftArm:
                cR = 0.65f;
				reversed = true;
                break;

        }

        wcs = new Color[H];
        wcs2 = new Color[H];

        if(sideMapSrc != null)
        {
            sideMapC = sideMapSrc.GetPixels();
        }

        if (reversed)
        {


        }
        else
        {
            for (var i = 0; i < H; i++)
            {
                // Defaults span the whole row, so a row with no opaque pixel reads as full width,
                // r 0.99, centred at 0.5.
                var s = 0; 
                var t = W; 
                var u = 0; 
                var v = W; 
				
                // Every pattern scans the full row. Index i*W+j counts rows from the bottom, since
                // GetPixels starts there, and alpha above 0.5 counts as covered.
                for (var j = 0;
                    j < W;
                    j++)
                {
                    if (srcC[i * W + j].a > 0.5f)
                    {
                        s = j;
                        break;
                    }
                }

                for (var j = W - 1;
                    j >= 0;
                    j--)
                {

                    if (srcC[i * W + j].a > 0.5f)
                    {
                        
                        t = j;
                        break;
                    }
                }


                var frontWidth = Mathf.Abs(s - t);
                // Dividing by half of W and then by 2 equals dividing by W. Example: W 100, s 20
                // and t 70 give r = 50/50/2 - 0.01 = 0.49 and b = 90/2/100 = 0.45.
                wcs[i].r = frontWidth / (W * 0.5f) / 2f - 0.01f;
                wcs[i].b = (s + t) / 2f / W;



                // The side map gives its own width and centre for the g and a channels, scanned
                // the same way.
                if (sideMapSrc != null)
                {
                    for (var j = 0; j < W; j++)
                    {
                        if (sideMapC[i * W + j].a > 0.5f)
                        {
                            u = j;
                            break;
                        }
                    }

                    for (int j = W - 1; j >= 0; j--)
                    {

                        if (sideMapC[i * W + j].a > 0.5f)
                        {
                            v = j;
                            break;
                        }
                    }

                    var sideWidth = Mathf.Abs(u - v);
                    wcs[i].g = sideWidth / (W * 0.5f) / 2f - 0.01f;
                    wcs[i].a = (u + v) / 2f / W;

                }
                else
                {
                    // Without a side map, side width equals front width for every pattern, and the
                    // side centre is 0.5.
                    wcs[i].g = wcs[i].r;
                    wcs[i].a = 0.5f;
                }

            }
        }

		var ratio = 1f;



        // Both textures are one pixel wide with one pixel per source row. The default format holds
        // 8 bits per channel, so values are clamped to 0..1 and quantised.
        tex.SetPixels(wcs);
        tex.Apply();

        tex2.SetPixels(wcs2);
        tex2.Apply();


        // The outer layer sorts at +depth and the inner at -depth, so the outer draws in front;
        // _Rank receives the same signed values.
        outerRenderer.sortingOrder = depth;
        innerRenderer.sortingOrder = -depth;


        // Reading .material gives each renderer its own material instance, so these settings apply
        // per renderer.
        outerRenderer.material.SetTexture("_FrontTex", front);
        innerRenderer.material.SetTexture("_FrontTex", front);
        outerRenderer.material.SetTexture("_BackTex", back);
        innerRenderer.material.SetTexture("_BackTex", back);
        outerRenderer.material.SetFloat("_Center",cR);
        innerRenderer.material.SetFloat("_Center", cR);
        outerRenderer.material.SetTexture("_WidthMap", tex);
        innerRenderer.material.SetTexture("_WidthMap", tex);
        outerRenderer.material.SetTexture("_OpenMap", tex2);
        innerRenderer.material.SetTexture("_OpenMap", tex2);

        outerRenderer.material.SetFloat("_Ratio", ratio);
        innerRenderer.material.SetFloat("_Ratio", ratio);
        outerRenderer.material.SetInt("_Rank", depth);
        innerRenderer.material.SetInt("_Rank", -depth);
        outerRenderer.material.SetInt("_VINV", vi);
        innerRenderer.material.SetInt("_VINV", vi);



    }

}
