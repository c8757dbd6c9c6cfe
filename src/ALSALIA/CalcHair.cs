/*
 * Builds and animates a hair mesh of 66 by 76 vertices whose rows are offset by half a cell,
 * making a hex grid. SetData picks the textures and calls MakeMesh. MakeMesh flood-fills the morph
 * texture into numbered regions, each seeded by a strongly green pixel. Each vertex is pulled
 * toward its region's seed point by the texture's blue value, which gives fixed bases, rels and
 * movement amounts mags. CalcMesh then rotates each rel about its base each frame, using a
 * smoothed Morpher offset plus a clock-driven sway. CalcMesh depends on the arrays MakeMesh
 * allocates, so SetData must run first.
 */
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Linq;

using UnityEngine;
using UnityEngine.UI;

using ALSALIAInterface;

namespace ALSALIA
{
  public class CalcHair : MonoBehaviour
  {
		const int yoko = 66; // 横分割数
		const int tate = 76; // 縦分割数
		[SerializeField]
		private FaceSystem masterFace;
		[SerializeField]
		private int order;
		[SerializeField]
		private Morpher morpher; // 歪ませるやつ

    /// <summary>
    /// Indexed by region number; entry 0 is the point used by cells that belong to no region.
    /// </summary>
    List<Vector2> fulcrumdatails = new List<Vector2>();
		Texture2D morph; // 歪みテクスチャ
		int[] fulcrums; // 支点テクスチャ
		Vector3[] vertices = new Vector3[yoko * tate]; // 頂点データ
		Vector3[] bases; // 頂点基本データ
		Vector3[] ppp = new Vector3[yoko * tate]; // 毛先移動
		Vector3[] pppb = new Vector3[yoko * tate]; // 毛先移動（平滑化）
		Vector3[] rels; // 移動補助ベクトル
		float[] mags; // 移動度
		Mesh mesh;
		
		// TextureのPixel32
		Color32[] mpxls;
    int mem_w;
    int mem_h;

    [SerializeField]
    private int hencount = 0;
    [SerializeField]
    private int imax = 0;
    public void SetData(ALSALIAFmtManager.FaceSetTex data,bool isBack){
      if (isBack) {
        GetComponent<MeshRenderer>().material.SetTexture("_MainTex",data.backHairTex);
        morph = data.backHairMorphTex;
      } else {
        morph = data.frontHairMorphTex;
        GetComponent<MeshRenderer>().material.SetTexture("_MainTex",data.frontHairTex);
      }

			GetComponent<MeshRenderer>().sortingOrder = isBack ? -800 : 800;
      GetComponent<MeshRenderer>().sortingLayerName = "Character";
      MakeMesh();
    }

		public bool Limitter
		{
			set
			{
				morpher.limitter = value;
			}
		}

    // 頂点計算
		public void CalcMesh()
		{
      imax = 0;
	  float ih = this.transform.eulerAngles.z * Mathf.Deg2Rad * -masterFace.ihk;
		float ihb = -0.025f;

			for (int i = 0; i < tate; i++)
			{ // 行ループ
				for (int j = 0; j < yoko; j++)
				{ // 列ループ
					int p = i * yoko + j; // 位置
					if (mags[p] > 0) // 移動度がゼロでないなら計算する
					{
            imax = Mathf.Max(imax, (int)(1000f * Time.deltaTime * mags[p]));
						// The argument to Rel grows with frame time and movement amount: at 1/60 s
						// and mags 0.4 it is (int)(750·0.0167·0.4) = 5.
						Vector3 rel = morpher.Rel((int)(750f * Time.deltaTime * mags[p])); // 歪みベクトルを求める
            ppp[p] = rel - Vector3.Scale(Vector3.right, rels[p]) *3f* Mathf.Max(0f, -rel.normalized.y + 0.5f) * 0.015f*(float)(-masterFace.ihk); // 歪みベクトルを足し算
					}
				}
			}

			hencount = 0;
			for (int sc = 0; sc < 4; sc++){

				for (int i = 0; i < (yoko) * (tate); i++)
				{ // 行ループ
					pppb[i] = ppp[i];
				}

				for (int i = 0; i < tate; i++)
				{ // 行ループ
					for (int j = 0; j < yoko; j++)
					{ // 列ループ
						int p = i * yoko + j; // 位置
						if (mags[p] > 0) // 移動度がゼロでないなら計算する
						{
							// The vertex counts three times, plus up to six hex neighbours. Odd
							// rows sit half a cell right, so even rows take their diagonals on the
							// left and odd rows on the right.
							int wcc = 3;
							Vector3 pppss = pppb[p] * 3;
							if (i % 2 == 0){
								if (j > 0) { wcc ++; pppss = pppss + pppb[p - 1]; }
								if (j < yoko - 1) { wcc ++; pppss = pppss + pppb[p + 1]; }
								if (i > 0) { wcc ++; pppss = pppss + pppb[p - yoko]; }
								if (i < tate - 1) { wcc ++; pppss = pppss + pppb[p + yoko]; }
								if (j > 0 && i > 0) { wcc ++; pppss = pppss + pppb[p - yoko - 1]; }
								if (j > 0 && i < tate - 1) { wcc ++; pppss = pppss + pppb[p + yoko - 1]; }

							} else {
								if (j > 0) { wcc ++; pppss = pppss + pppb[p - 1]; }
								if (j < yoko - 1) { wcc ++; pppss = pppss + pppb[p + 1]; }
								if (i > 0) { wcc ++; pppss = pppss + pppb[p - yoko]; }
								if (i < tate - 1) { wcc ++; pppss = pppss + pppb[p + yoko]; }
								if (j < yoko - 1 && i > 0) { wcc ++; pppss = pppss + pppb[p - yoko + 1]; }
								if (j < yoko - 1 && i < tate - 1) { wcc ++; pppss = pppss + pppb[p + yoko + 1]; }
							}

							ppp[p] = pppss / wcc;
						}
					}
				}
			}

			for (int i = 0; i < tate; i++)
			{ // 行ループ
				for (int j = 0; j < yoko; j++)
				{ // 位置
					int p = i * yoko + j; 
					if (mags[p] > 0) // 移動度がゼロでないなら計算する
					{
						// 計算方法 : 頂点(中心)を軸に回転させる
						float q = Mathf.Atan2(ppp[p].x * -masterFace.ihk, ppp[p].y) + ih; // 回転角度
						q += Mathf.Sin(ALSALIAStatics.Clock) * 4 * Mathf.Deg2Rad * 0.5f + Mathf.Sin(mags[p] * 20f + ALSALIAStatics.Clock * 2f) * 0.5f * Mathf.Deg2Rad;
						// Rotates the rel vector by angle q, then stretches its y by the offset
						// length over 0.4.
						Vector3 q1 = new Vector3(rels[p].x * Mathf.Cos(q) + rels[p].y * Mathf.Sin(q), rels[p].x * -Mathf.Sin(q) + rels[p].y * Mathf.Cos(q), 0);
						q1.y *= ppp[p].magnitude / 0.4f;
						vertices[p] = q1 + bases[p];
						Vector3 pt = this.transform.TransformPoint(vertices[p]);
						// j1 is how far the point lies below world height -0.5. Half of it is
						// added back in world space, and after returning to local space j1 divided
						// by the x scale is taken off y.
						float j1 = Mathf.Max(0,(-0.5f) - pt.y);
						pt.y += j1 * 0.5f;
						vertices[p] = this.transform.InverseTransformPoint(pt);
						j1 /= this.transform.lossyScale.x;
						vertices[p].y -= j1;
					}
				}
			}
			// メッシュ反映
			mesh.vertices = vertices;
			GetComponent<MeshFilter>().mesh = mesh;
		}

    private void FulLoops(int i,int j,int n){
      // A 4-connected flood fill that writes region number n, stopping at edges, cells already
      // filled and near-black pixels. Cells wait on a stack of their own, so a large region
      // cannot overflow the call stack.
      var todo = new Stack<(int, int)>();
      todo.Push((i, j));
      while (todo.Count > 0){
        (i, j) = todo.Pop();
        if (i < 0 || j < 0 || j >= mem_h || i >= mem_w) continue; // 範囲外
        if (fulcrums[j*mem_w + i] != 0) continue; // 記録されているなら終了
        if (mpxls[j*mem_w + i].r < 16 && mpxls[j*mem_w + i].g < 16 && mpxls[j*mem_w + i].b < 16)continue; // 黒なら終了
        fulcrums[j*mem_w + i] = n;
        todo.Push((i - 1, j));
        todo.Push((i + 1, j));
        todo.Push((i, j - 1));
        todo.Push((i, j + 1));
      }
    }
    // メッシュ生成
		private void MakeMesh()
		{
			mpxls = morph.GetPixels32();
      mem_h = morph.height;
      mem_w = morph.width;
      fulcrums = new int[mem_w * mem_h];
      int fulcrumcount = 1;
      fulcrumdatails.Add(new Vector2(0.5f, 10.5f)); // 支点なし
      for (int j = mem_h - 1;j > 0; j--){
        for (int i = 0; i < mem_w; i++){
	  // Each unassigned, strongly green pixel starts a new region. The fill spreads over any
	  // non-black pixels, and the seed's normalised position becomes the region's point.
	  if (mpxls[j*mem_w+i].g > 240 && mpxls[j*mem_w+i].r < 32 && mpxls[j*mem_w+i].b < 32 && fulcrums[j*mem_w+i] == 0) {
            FulLoops(i, j, fulcrumcount);
						float qx = (float)i / mem_w;
						float qy = (float)j / mem_h;
            fulcrumdatails.Add(new Vector2(qx, qy));
            fulcrumcount ++;
          }
        }
      }
       mesh = new Mesh(); // メッシュ
      bases = new Vector3[yoko * tate];
      rels = new Vector3[yoko * tate];
      mags = new float[yoko * tate];
      vertices = new Vector3[yoko * tate];
			
      Vector2[] uv = new Vector2[(yoko) * (tate)];

      int[] triangles=new int[((yoko-1) * (tate-1) * 2) * 3]; // 三角データ
      float[] blends = new float[yoko * tate]; // 歪み度
      float[] blendsb = new float[yoko * tate]; // 歪み度（複写）
      int[] fulcrumInds = new int[yoko * tate]; // 支点番号
      int[] fulcrumIndsb = new int[yoko * tate]; // 支点番号（複写）

			float j3 = Mathf.Sqrt(3) / 2f;
			for (int i = 0; i < tate; i++)
			{ // 行ループ
				for (int j = 0; j < yoko; j++)
				{ // 列ループ
					int p = i * yoko + j; // 位置
          // Columns are one unit apart and rows √3/2 apart, odd rows shifted by √3/4, all divided
          // by 64.
          Vector2 uvs=new Vector2(j+ ((i%2)*j3/2f), i*j3)/64 ;

					int mx = (int)Mathf.Clamp(uvs.x * morph.width, 0, morph.width - 1);
					int my = (int)Mathf.Clamp(uvs.y * morph.height, 0, morph.height - 1);

					blends[p] = mpxls[my * morph.width + mx].b/256f;
					fulcrumInds[p] = fulcrums[my * morph.width + mx];
				}
			}

			// 歪み度と支点を周囲に広げる
			for (int sc = 0; sc < 2; sc++)
			{
				// Two dilation passes spread both blend and region index over hex neighbours;
				// where regions meet, the higher index wins.
				for (int i = 0; i < tate; i++)
				{ // 行ループ
					for (int j = 0; j < yoko; j++)
					{ // 列ループ
						int p = i * yoko + j; // 位置
						blendsb[p] = blends[p];
						fulcrumIndsb[p] = fulcrumInds[p];
					}
				}

				for (int i = 0; i < tate; i++)
				{ // 行ループ
					for (int j = 0; j < yoko; j++)
					{ // 列ループ
						int p = i * yoko + j; // 位置
						if (j > 0) { blends[p] = Mathf.Max(blends[p], blendsb[p - 1]); fulcrumInds[p] = Mathf.Max(fulcrumInds[p], fulcrumIndsb[p - 1]); }
						if (j < yoko - 1) { blends[p] = Mathf.Max(blends[p], blendsb[p + 1]); fulcrumInds[p] = Mathf.Max(fulcrumInds[p], fulcrumIndsb[p + 1]); }
						if (i > 0) { blends[p] = Mathf.Max(blends[p], blendsb[p - yoko]); fulcrumInds[p] = Mathf.Max(fulcrumInds[p], fulcrumIndsb[p - yoko]); }
						if (i < tate - 1) { blends[p] = Mathf.Max(blends[p], blendsb[p + yoko]); fulcrumInds[p] = Mathf.Max(fulcrumInds[p], fulcrumIndsb[p + yoko]); }
						if (i % 2 == 0)
						{
							if (j > 0 && i > 0) { blends[p] = Mathf.Max(blends[p], blendsb[p - yoko - 1]); fulcrumInds[p] = Mathf.Max(fulcrumInds[p], fulcrumIndsb[p - yoko - 1]); }
							if (j > 0 && i < tate - 1) { blends[p] = Mathf.Max(blends[p], blendsb[p + yoko - 1]); fulcrumInds[p] = Mathf.Max(fulcrumInds[p], fulcrumIndsb[p + yoko - 1]); }
						}
						else
						{
							if (j < yoko - 1 && i > 0) { blends[p] = Mathf.Max(blends[p], blendsb[p - yoko + 1]); fulcrumInds[p] = Mathf.Max(fulcrumInds[p], fulcrumIndsb[p - yoko + 1]); }
							if (j < yoko - 1 && i < tate - 1) { blends[p] = Mathf.Max(blends[p], blendsb[p + yoko + 1]); fulcrumInds[p] = Mathf.Max(fulcrumInds[p], fulcrumIndsb[p + yoko + 1]); }
						}

						Vector2 uvs = new Vector2(j + ((i % 2) * j3 / 2f), i * j3) / 64;
						uv[p] = uvs;
						// 計算方法 : 歪み度をもとにベース座標とルール座標の間を算出する。
						Vector3 base1 = Vector2.Lerp(uvs, fulcrumdatails[fulcrumInds[p]], blends[p]); // ベース座標
						bases[p] = base1;
						rels[p] = new Vector3(uvs.x, uvs.y, 0) - bases[p]; // 移動補助ベクトル
						bases[p] -= new Vector3(0.5f, 0.5f, 0); // オフセット
						vertices[p] = bases[p]; // 頂点計算
						mags[p] = Vector3.Scale(new Vector3(2, 1, 1), rels[p]).magnitude; // 移動度計算
					}
				}
			}


			for (int i = 0; i < tate - 1; i++)
			{ // 行ループ
				for (int j = 0; j < yoko - 1; j++)
				{ // 列ループ
					// Each cell takes six indices. The split diagonal flips with row parity to
					// follow the row offset.
					int p = (i * (yoko-1) + j) * 6; // 位置
          if (i%2 == 0)
          {
            triangles[0 + p] = i * (yoko) + j + 0;
            triangles[2 + p] = i * (yoko) + j + 1;
            triangles[1 + p] = (i + 1) * (yoko) + j + 0;
            triangles[4 + p] = (i + 1) * (yoko) + j + 0;
            triangles[3 + p] = i * (yoko) + j + 1;
            triangles[5 + p] = (i + 1) * (yoko) + j + 1;
          }
          else
          {
            triangles[0 + p] = i * (yoko) + j + 0;
            triangles[2 + p] = (i + 1) * (yoko) + j + 1;
            triangles[1 + p] = (i + 1) * (yoko) + j + 0;
            triangles[4 + p] = (i + 1) * (yoko) + j + 1;
            triangles[3 + p] = i * (yoko) + j + 0;
            triangles[5 + p] = i * (yoko) + j + 1;
          }
				}
			}
      // Vertices must be set before triangles, since Unity rejects triangle indices beyond the
      // current vertex count.
      CalcMesh();
      mesh.uv = uv;
      mesh.triangles = triangles;

      GetComponent<MeshFilter>().mesh = mesh;
    }
  }
}
