/*
 * Sets up an outer and an inner renderer from a width map image, then steps their rotation through
 * 16 stops and takes a screenshot at each. CalcWidthMap scans each row of the width map, and of
 * the side map if one is set, for its first and last opaque columns. It packs width and centre
 * fractions into a 1×H texture and gives that texture to both materials, together with the front
 * and back textures, a pattern-dependent centre and signed sort ranks. Turn converts each stop to
 * a 0..2 value and passes it to Called.
 */
using System.Collections;
using UnityEngine;
using ALSALIA;

public class sc528 : MonoBehaviour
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
    /// each as a fraction of W. wcs2 keeps its zero-initialised colours, so the open map is all
    /// zero.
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

			// Stops are 22.5° apart. Dividing by -180 and wrapping into 0..2 turns count 1 (22.5°)
			// into -0.125 and then 1.875; count 0 stays 0.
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
			
			// capture!
			var mPath = "record/" + System.DateTime.Now.ToString("yyyyMMdd-HHmmss");

			Application.CaptureScreenshot(mPath +  "_" + count.ToString("D2") + ".png");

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
	/// Sets the same rotation value on both materials so the inner and outer layers stay aligned.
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
                // Defaults to the middle column, so a row with no opaque pixel in range gets width
                // 0 (r -0.01), centred at 0.5 for even W.
                var s = W/2; 
                var t = W/2; 
                var u = W/2; 
                var v = W/2; 
                // The left leg scans columns 0 to W/2 inclusive, the right leg W/2 to W-1, and
                // other patterns the whole row. Index i*W+j counts rows from the bottom, since
                // GetPixels starts there.
                for (var j = (pattern == CylPattern.RightLeg ? W / 2 : 0);
                    j < (pattern == CylPattern.LeftLeg ? W / 2 + 1 : W);
                    j++)
                {
                    // Alpha above 0.5 counts as covered.
                    if (srcC[i * W + j].a > 0.5f)
                    {
                        s = j;
                        break;
                    }
                }

                for (var j = (pattern == CylPattern.LeftLeg ? W / 2 : W - 1);
                    j >= (pattern == CylPattern.RightLeg ? W / 2 : 0);
                    j--)
                {

                    if (srcC[i * W + j].a > 0.5f)
                    {
                        t = j;
                        break;
                    }
                }


                // Example: W 100, s 20 and t 70 give r = 50/100 - 0.01 = 0.49 and b = 90/2/100 =
                // 0.45.
                var frontWidth = Mathf.Abs(s - t);
                wcs[i].r = (float)frontWidth / W - 0.01f;
                wcs[i].b = (s + t) / 2f / W;


                if (sideMapSrc != null)
                {
                    // The side map is always scanned across the full row, whatever the pattern.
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
                    wcs[i].g = (float)sideWidth / W - 0.01f;

					wcs[i].a = (u + v) / 2f / W;
                }
                else
                {
                    // Without a side map, side width copies front width, cut to 75% for the body,
                    // and the side centre is 0.5.
                    wcs[i].g = wcs[i].r * (pattern == CylPattern.Body ? 0.75f : 1);
                    wcs[i].a = 0.5f;
                }

            }
        }

		var ratio = 1f;



        // Both textures are one pixel wide with one pixel per source row. The default format holds
        // 8 bits per channel, so values are clamped to 0..1 and quantised; for example, -0.01 is
        // stored as 0.
        tex.SetPixels(wcs);
        tex.Apply();

        tex2.SetPixels(wcs2);
        tex2.Apply();


        // The outer layer sorts at +depth and the inner at -depth, so the outer draws in front of
        // the inner and of anything ordered between them; _Rank gets the same signed values.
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
