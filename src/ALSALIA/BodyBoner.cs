/*
 * Builds a grid of body-cloth vertices along a spine chain and then drapes it. CalcVertices takes
 * seven anchors from the lowest point up to the head and flattens them into this transform's XY
 * plane. It then smooths a centre line and lays a row of haba+1 vertices across it for each row.
 * When front pixels exist, CalcCylUV gives each vertex a coverage value, three passes spread it,
 * and covered vertices are pushed by the Morpher offsets, limited along their normals. The morph
 * values read from src stay in fields between calls.
 */
using System.Security.Cryptography;
using System.Linq;

using UnityEngine;
using UnityEngine.UI;

using ALSALIAInterface;

namespace ALSALIA
{
	// 胴体ボーン
	public class BodyBoner:Bonear
	{
		[SerializeField]
		private GetCent
			c1,
			c2;
		[SerializeField]
		private Transform kneeLPoint;
		[SerializeField]
		private Transform kneeRPoint;
		[SerializeField]
		private Transform hipPoint;
		[SerializeField]
		private Transform centerPoint;
		[SerializeField]
		private Transform spinePoint;
		[SerializeField]
		private Transform neckPoint;
		[SerializeField]
		private Transform headPoint;
		[SerializeField]
		private Morpher testPoint;
		private float _Rotate;
		private float _Center;
		private float _Ratio;
		private float _Debug1;
		private float _Open;

		/// <summary>
		/// Ascending breakpoints that split the height fraction 0..1 into six segments, one per
		/// pair of neighbouring anchors.
		/// </summary>
		float[] vdata = new float[]
		{
			0f, 0.2585f,
			0.471f, 0.5585f,
			0.671f, 0.696f, 1f
		};

		[SerializeField]
		int[] ccc = new int[12];

		Vector3[] rels = new Vector3[7]; // 移動補助ベクトル

		/// <summary>
		/// Finds the vdata segment holding j/tate and lerps between its two anchors. For j/tate =
		/// 0.5 the loop stops at i = 2 because 0.5 is not above 0.5585. Then k = (0.5 - 0.471) /
		/// 0.0875 ≈ 0.33, so the point lies a third of the way from bases[2] to bases[3].
		/// </summary>
		private Vector3 GetBS(float j)
		{
			int i = 0;
			for (; i < 6 && j / tate > vdata[i + 1]; i++) ;
			float k = (j / tate - vdata[i]) / (vdata[i + 1] - vdata[i]);
			return Vector3.Lerp(bases[i], bases[i + 1], k);
		}

		protected override void CalcVertices(ALSALIAClothMethod src)
		{
			bases[0] = c2.transform.position;
			bases[1] = c1.transform.position;
			bases[2] = hipPoint.position;
			bases[3] = centerPoint.position;
			bases[4] = spinePoint.position;
			bases[5] = neckPoint.position;
			bases[6] = headPoint.position;

			rels[0] = c2.GetComponent<Morpher>().Rel(0);
			rels[1] = c1.GetComponent<Morpher>().Rel(0);
			rels[2] = hipPoint.GetComponent<Morpher>().Rel(0);
			rels[3] = centerPoint.GetComponent<Morpher>().Rel(0);
			rels[4] = spinePoint.GetComponent<Morpher>().Rel(0);
			rels[5] = neckPoint.GetComponent<Morpher>().Rel(0);
			rels[6] = headPoint.GetComponent<Morpher>().Rel(0);


			// With useSpace the two lowest anchors come from backPos; otherwise the lowest anchor
			// is set half a unit past c1, in the hip-to-c1 direction.
			if (src.useSpace)
			{ // 補正なし（バックパック用バックス？)
				bases[0] = c2.backPos;
				bases[1] = c1.backPos;
			}
			else
			{ // 補正あり
				bases[0] = bases[1] + (bases[1] - bases[2]).normalized / 2f;
			}
			// 局所座標系に移行(turn)
			for (int i = 0; i < 7; i++)
			{
				bases[i] = this.transform.InverseTransformPoint(bases[i]);
				bases[i].z = 0;
			}
			// 回転生成
			for (int j = 0; j < 7; j++)
			{
				// Each rotation looks along the chain using the neighbours on both sides, clamped
				// at the ends. So anchor 0 uses bases[1] - bases[0] and anchor 6 uses bases[6] -
				// bases[5].
				quaList[j] = Quaternion.LookRotation(bases[Mathf.Min(6, j + 1)] - bases[Mathf.Max(0, j - 1)]);
				ratioList[j] = 1f;
				if (j < 2)
				{
					// The two lowest anchors widen with knee spread: knees 0.4 apart give 0.4 /
					// 0.25 = 1.6, and any spread under 0.25 stays at 1.
					ratioList[j] = Mathf.Max((kneeLPoint.position - kneeRPoint.position).magnitude / 0.25f, 1f);
				}

				if (j < 2)
				{
					ratioList[j] = Mathf.Max((kneeLPoint.position - kneeRPoint.position).magnitude / 0.25f, 1f);
				}
			}

			if (src.pxlFront != null)
			{
				_Open = src.morphSrc.GetFloat("_Open");
				_Rotate = src.morphSrc.GetFloat("_Rotate");
				_Center = src.morphSrc.GetFloat("_Center");
				_Ratio = src.morphSrc.GetFloat("_Ratio");
				_Debug1 = src.morphSrc.GetFloat("_Debug1");
			}
			else
			{

			}

			Vector3[] vec = new Vector3[tate + 1];
			Vector3[] vecS = new Vector3[tate + 1];
			Vector3[] vecST = new Vector3[tate + 1];

			for (int i = 0; i <= tate; i++)
			{
				int k = 0;
				float j = (float)i / (float)tate * 0.5f;
				float j1 = (float)Mathf.Max(0, i - 1) / (float)tate * 0.5f;
				float j2 = (float)Mathf.Min(tate, i + 1) / (float)tate * 0.5f;

				for (; k < 2 && j > vdata[k + 1]; k++) ;
				float l = (j - vdata[k]) / (vdata[k + 1] - vdata[k]);
				Vector3 basS = GetBS(i);
				vecS[i] = basS;
			}

			// 座標調整
			for (int i1 = 0; i1 < 2; i1++)
			{
				for (int i = 0; i <= tate; i++)
				{
					vecST[i] = vecS[i];
				}
				for (int i = 0; i <= tate; i++)
				{
					// This is a 1-2-1 filter run twice. The end rows count themselves as their
					// missing neighbour.
					vecS[i] = vecST[i] * 0.5f + vecST[i == 0 ? 0 : i - 1] * 0.25f + vecST[i == tate ? tate : i + 1] * 0.25f;
				}
			}

			for (int i = 0; i <= tate; i++)
			{ // 行ループ
			  // 補正を求める
				int k = 0;
				float j = (float)i / (float)tate;
				for (; k < 6 && j > vdata[k + 1]; k++) ;
				float l = (j - vdata[k]) / (vdata[k + 1] - vdata[k]);
				Vector3 bas = vecS[i];
				Quaternion qua = Quaternion.Slerp(quaList[k], quaList[k + 1], l);
				float ratio = Mathf.Lerp(ratioList[k], ratioList[k + 1], l);

				vec[i] = Vector3.Lerp(rels[k], rels[k + 1], l);


				// Turns the row's forward direction a quarter turn about Z, giving a sideways axis
				// whose length is the width ratio.
				Vector3 sideAxis = Quaternion.AngleAxis(90f, Vector3.forward) * qua * Vector3.forward * -ratio;

				for (int i2 = 0; i2 <= haba; i2++)
				{ // 列ループ
					// Column haba/2 sits on the spine line, and columns 0 and haba sit at ±sideAxis/2.
					vertices[i * (haba + 1) + i2] = (sideAxis * (i2 - haba / 2f) / (float)haba) + bas;
					nm[i * (haba + 1) + i2] = (((sideAxis * (i2 - haba / 2f) / (float)haba).normalized * ((Mathf.Abs(i2 - haba)) * 1f/ (float)haba)).normalized);
					uv[i * (haba + 1) + i2] = new Vector2((i2) / (haba * 2f) + 0.25f,j);
					// Tightness is the wcs row's red value minus twice the column's distance from
					// centre as a fraction of haba, floored at 0. With r = 0.8 the centre column
					// gets 0.8 and an edge column gets 0.
					tight[i * (haba + 1) + i2] = Mathf.Max(0, src.wcs[Mathf.Min(src.wcs.Length - 1, (int)(src.wcs.Length * j))].r - 2f * (Mathf.Abs(i2 - haba / 2f) / (float)haba));
					if (src.pxlFront.Length > 0)
					{
						float d = CalcCylUV(uv[i * (haba + 1) + i2],src);
						uL[i * (haba + 1) + i2] = d;
					}

					colors[i * (haba + 1) + i2] = new UnityEngine.Color(1, 0, 0, 0);

				}
			}

		  // Without front pixels uL was never filled, so the vertices stay on the plain grid.
		  if (src.pxlFront.Length == 0)
			{
				return;
			}

			// 平滑化処理
			for (int q = 0; q < 3; q++)
			{
				ccc[q] = 0;
				for (int i = 0; i <= tate; i++)
				{
					for (int i2 = 0; i2 <= haba; i2++)
					{
						int a = i * (haba + 1) + i2;
						uLp[a] = uL[a];
					}
				}


				for (int i = 0; i <= tate; i++)
				{
					for (int i2 = 0; i2 <= haba; i2++)
					{
						int a = i * (haba + 1) + i2;
						 uL[a] = uLp[a];
						// A negative value marks an uncovered vertex. It takes the largest of its
						// four neighbours, so coverage can grow one cell outward per pass.
						if (uL[a] < 0)
						{
							if (i2 > 0) uL[a] = Mathf.Max(uL[a], uLp[a - 1]);
							if (i2 < haba) uL[a] = Mathf.Max(uL[a], uLp[a + 1]);
							if (i > 0) uL[a] = Mathf.Max(uL[a], uLp[a - (haba + 1)]);
							if (i < tate) uL[a] = Mathf.Max(uL[a], uLp[a + (haba + 1)]);
						}
						else
						{
								// A covered vertex counts itself with weight 4 and each covered
								// neighbour, clamped to 0..1, with weight 1. A value of 1 with two
								// neighbours at 0.5 gives (4 + 1) / 6 ≈ 0.83.
								int wght = 4;
								uL[a] = uLp[a] * 4f;
								if (i2 > 0 && uLp[a - 1] >= 0) { wght++; uL[a] += Mathf.Clamp01(uLp[a - 1]); }
								if (i2 < haba && uLp[a + 1] >= 0) { wght++; uL[a] += Mathf.Clamp01(uLp[a + 1]); }
								if (i > 0 && uLp[a - (haba + 1)] >= 0) { wght++; uL[a] += Mathf.Clamp01(uLp[a - (haba + 1)]); }
								if (i < tate && uLp[a + (haba + 1)] >= 0) { wght++; uL[a] += Mathf.Clamp01(uLp[a + (haba + 1)]); }
								uL[a] /= wght;
						}
					}
				}
			}

			// 座標調整
			int qq = 0;
			for (int i = 0; i <= tate; i++)
			{
				for (int i2 = 0; i2 <= haba; i2++)
				{
					int a = i * (haba + 1) + i2;
					if (uL[a] >= 0)
					{

						Vector3 drape = -vec[i];
						drape.y = (drape.y + 0.15f) / 1.5f;
						drape.x = Mathf.Clamp(drape.x, -0.55f, 0.55f);


						drape.x += Mathf.Sin(ALSALIAStatics.Clock + uv[a].x * 60f) * 0.02f;
						drape *= uL[a];
						if (UnityEngine.Input.GetKeyDown(KeyCode.Y))
						{
						}

						float s = Vector3.Dot(nm[a], drape);

						// If the drape goes into the body along the normal by more than the
						// tightness, the excess is removed. With s = -0.3 and tight 0.1 this adds
						// nm·0.2, leaving a normal part of -0.1 for a unit normal.
						if (s < -tight[a])
						{
							drape -= nm[a] * (s + tight[a]);
						}

						vertices[a] += drape;
					}
				}
			}

		}

		/// <summary>
		/// Returns the back plus front pixel values for a point, or -1 when the row width is under
		/// 0.01 or the point misses the circle. wcs gives the width (r), a ratio (g) and centre
		/// offsets (b, a); wcs2.g widens the section by _Open.
		/// </summary>
		float CalcCylUV(Vector2 uv, ALSALIAClothMethod src)
		{
			int devType = 0;
			Vector2 v = uv;
			v.x -= _Center;
			float angle=0f;
			Color j = src.wcs[Mathf.Min(src.wcs.Length - 1, (int)((uv.y) * src.wcs.Length))];

			Color j2 = src.wcs2[Mathf.Min(src.wcs2.Length - 1, (int)((uv.y) * src.wcs2.Length))];

			float sizx = 1f + 2f * _Open * j2.g;
			float w = v.x * 2;

			float a = sizx;
			float b = 0;
			float c = b;
			float d = a;
			float angle2 = -_Rotate * 3.1415f;
			// a becomes a divisor at 310, so when its cosine is near zero _Rotate itself is raised
			// by 0.01, and the change stays in the field.
			if (Mathf.Abs(Mathf.Cos(angle2)) < 0.01f)
			{
				_Rotate += 0.01f;
				angle2 = -_Rotate * 3.1415f;
			}
			a = Mathf.Cos(angle2) * d - Mathf.Sin(angle2) * c;
			b = Mathf.Sin(angle2) * d + Mathf.Cos(angle2) * c;

			b *= j.g / j.r * _Ratio;

			w += a * (j.b - _Center);
			w += b * (j.a - 0.5f);

			if (j.r < 0.01f)
			{
				return -1f;
			}

			float l1, l2, l3, l4;

			a *= j.r;
			b *= j.r;

			// Points lie on y = l2·x + l3. Putting that into x² + y² = 1 gives x² + 2·l1·x + l4 =
			// 0, whose roots are e ± √f; f < 0 means no crossing.
			l2 = -b / a;
			l3 = w / a;

			l1 = 2 * l2 * l3 / (1 + l2 * l2) * 0.5f;
			l4 = ((l3 * l3) - 1) / (1 + l2 * l2);

			float e = (-l1);
			float f = (l1 * l1) - l4;

			if (f < 0)
			{
				return -1;
			}
			float x1 = e + Mathf.Sqrt(f);
			float y = x1 * l2 + l3;
			float x2 = e - Mathf.Sqrt(f);
			float y2 = x2 * l2 + l3;

			float h = -Mathf.Atan2(x1, y);
			if (devType == 1 ^ Mathf.Abs(_Rotate - 1f) > 0.5f)
			{
				h = -Mathf.Atan2(x2, y2);
			}
			h /= 3.14f;

			angle = h - Mathf.Sin(h * 3.1416f * 2) * 0.001f * _Debug1;
			angle = Mathf.Repeat(angle + 200f, 2f);

			float cs0 = 0;
			float cs1 = 0;
			float cs2 = 0;

			float a0 = angle;
			a0 += 1;
			if (a0 > 1.5) a0 -= 2;
			float b0 = a0 - 0.5f;
			b0 *= 0.975f;
			// The weight is 1 while |b0| ≤ 0.475 and falls to 0 at 0.5: b0 = 0.49 gives (1 -
			// 0.98)·20 = 0.4.
			float mp = Mathf.Clamp01((1f - Mathf.Abs(b0) * 2f) * 20f);
			b0 += 0.5f;
			var css = j.r;
			Vector2 squ = uv;
			squ.x = 1f - (j.b - b0 * css + css * 0.5f);

			int pp2 = src.pxlBW * (Mathf.Min((int)(src.pxlBH * squ.y), src.pxlBH - 1)) + Mathf.Min((int)(src.pxlBW * squ.x), src.pxlBW - 1);

			cs0 = src.pxlBack[pp2] * mp;

			float a1 = angle;
			if (a1 > 1.5) a1 -= 2;
			float b1 = a1 - 0.5f;
			b1 *= 0.975f;
			float mp2 = Mathf.Clamp01((1f - Mathf.Abs(b1) * 2f) * 20f);
			b1 += 0.5f;
			var cs = j.r;
			Vector2 squ2 = uv;
			squ2.x = j.b + b1 * cs - cs * 0.5f;
			int pp = src.pxlFW * (Mathf.Min((int)(src.pxlFH * squ2.y), src.pxlFH - 1)) + Mathf.Min((int)(src.pxlFW * squ2.x), src.pxlFW - 1);

			cs1 = src.pxlFront[pp] * mp2;
			return (cs0 + cs1);

		}
	}
}
