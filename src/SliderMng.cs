/*
 * Keeps a Slider and an InputField showing the same integer num, which Update copies into both
 * unless wait is set.
 */
using UnityEngine;
using UnityEngine.UI;

public class SliderMng : MonoBehaviour { 
	[SerializeField] Slider ss;
	[SerializeField] InputField ii;
	bool wait=false;
	public int num=0;
	void Update(){
		if(ss==null)return;
		if(ii==null)return;
		if(!wait){
			ss.value = (float)num;
			ii.text = num.ToString ();
		}
	}
	public void B () {
		num = (int)ss.value;
		wait = false;
	}
	public void IP () {
		// A failed parse sets num to 0 and wait to true, so Update stops overwriting the typed
		// text until B runs.
		wait= !int.TryParse (ii.text, out num);
	}
}
