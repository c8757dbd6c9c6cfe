// Stand-in for the Unity engine, which can't be had here.
namespace UnityEngine {
	public static class Random {
		static System.Random rng = new System.Random(0);

		// The max is excluded.
		public static int Range(int min, int max) {
			return min < max ? rng.Next(min, max) : min;
		}

		public static Vector2 insideUnitCircle {
			get {
				double r = System.Math.Sqrt(rng.NextDouble()), t = rng.NextDouble() * 2.0 * System.Math.PI;
				return new Vector2((float)(r * System.Math.Cos(t)), (float)(r * System.Math.Sin(t)));
			}
		}
	}
}
