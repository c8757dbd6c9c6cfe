/*
 * Plays one clip on the attached AudioSource, either fully 3D or 2D, then destroys its own
 * GameObject 0.1 s after the clip ends.
 */
using UnityEngine;

public class OneShotSrc2 : MonoBehaviour {
//ワンショットの音を再生するためのスピーカークラス
//再生が終わったらゲームオブジェクト自身をdestoroyする


//生成はSound2が行います

    public OneShotSrc2()
    {
    }

	public void PlaySE(AudioClip clip, bool is3d) {

		//3D音源は生成時に指定します

		GetComponent<AudioSource>().spatialBlend = is3d ? 1f : 0f;
		GetComponent<AudioSource>().PlayOneShot(clip);
		Destroy(gameObject, clip.length+0.1f);
	}
}
