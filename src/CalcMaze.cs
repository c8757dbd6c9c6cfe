/*
 * Centres a 0..1 coordinate on zero and scales it. Values inside the scaled interior return -9 as
 * space; all others return 0.
 */
using UnityEngine;

public class CalcMaze : MonoBehaviour {

	void Start () {

		
		// With x 1 and sc 1, kou is 0.5 and the threshold is 0, so it is not space; kou becomes
		// 1.0 and the call returns 0.
		Calc(1f, 1f);
	
	}

	private float Calc(float x, float sc)
	{
		var kou = x - 0.5f;
		kou *= sc;
		if(Mathf.Abs(kou) < sc - 1f)
		{
			Debug.Log("is space");
			return -9f;
		}
		else
		{
			if(kou < 0)
			{
				kou += sc -1;
			}
			else{
				kou -= sc -1;
			}
			kou += 0.5f;

			while(kou < 0)
			{
				x += 2f;
			}
			while(kou > 2)
			{
				x -= 2f;
			}
			return 0;
		}
	}

}
