/*
 * Low-pass filters a Vector3 stream, one sample per Put call, keeping three past inputs and two
 * past outputs; Z turns it into a pass-through that keeps the history primed.
 */
using UnityEngine;

public class IIR {
	public bool Z;

	bool zero;
	float a1,a2,b1,b2,b3;
	Vector3[] inq = new Vector3[3];
	Vector3[] outq = new Vector3[2];

	public IIR( float hz = 1){
		SetHz (hz);
		zero = true;

	}

	public void Hack(Vector3 k){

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

		// These are the coefficients of a second-order Butterworth low-pass, mapped by the
		// bilinear transform with a sample step of 1, and they sum to unity gain, so a constant
		// input stays constant; for example, hz = 1 gives b1 ≈ 0.645 and a1 ≈ -1.158.
		a1 = -(-8 + 2 * wc2) / deno;
		a2 = -(4 - 2 * fnum + wc2) / deno;
		b1 = b3 = wc2 / deno;
		b2 = b1 * 2;
	}

	public Vector3 Put(Vector3 data){
		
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

		Vector3 ret = outq[1] * a1 + outq[0] * a2 + (inq[2] * b1 + inq[1] * b2 + inq[0] * b3);

		inq[0] = inq[1];
		inq[1] = inq[2];
		inq[2] = data;
		outq[0] = outq[1];
		outq[1] = ret;

		return ret;
	}
}
