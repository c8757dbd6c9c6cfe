/*
 * Pairs a front and a back hair mesh with an integer rotation value.
 */
using System.Security.Cryptography;

using UnityEngine;
using UnityEngine.UI;

using ALSALIAInterface;

namespace ALSALIA
{
	// 髪毛
	public class HairSet
	{
		public CalcHair front;
		public CalcHair back;

		public int rot = 0;
	}
}
