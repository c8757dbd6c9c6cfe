/*
 * Applies the same two-pole low-pass as the Vector3 filter to a single float stream; the first Put
 * fills all five history slots with its sample, so the output starts settled.
 */
using UnityEngine;

public class IIR1d {
	public bool Z;

	bool zero;
	float a1,a2,b1,b2,b3;
	float[] inq = new float[3];
	float[] outq = new float[2];

	public IIR1d( float hz = 1){
		SetHz (hz);
		zero = true;

	}

	public void Hack(float k){

		inq [0] = k;
		inq [1] = k;
		inq [2] = k;
		outq [0] = k;
		outq [1] = k;
	}

	public void SetHz(float hz){
		float Pi = Mathf.PI;
		float wc = 2 * Pi * hz;
		float wc2 = Mathf.Pow (wc, 2);
		float fnum = Mathf.Sqrt (2) * wc;
		float deno = 4 + 2 * fnum + wc2;

		a1 = -(-8 + 2 * wc2) / deno;
		a2 = -(4 - 2 * fnum + wc2) / deno;
		b1 = b3 = wc2 / deno;
		b2 = b1 * 2;
	}

	public float Put(float data){

		if (Z) { Hack (data); return data;}
		if (zero) {
			for (int i = 0; i < 3; i++) {
				inq [i] = data;
			}
			for (int i = 0; i < 2; i++) {
				outq [i] = data;
			}
			zero = false;
		}

		// inq[2] and outq[1] hold the newest values, and the current data joins the history only
		// after this output has been computed.
		float ret = outq[1] * a1 + outq[0] * a2 + (inq[2] * b1 + inq[1] * b2 + inq[0] * b3);

		inq[0] = inq[1];
		inq[1] = inq[2];
		inq[2] = data;
		outq[0] = outq[1];
		outq[1] = ret;

		return ret;
	}
}
