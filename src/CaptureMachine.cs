/*
 * RecordSec picks a timestamped prefix under record/ and starts a coroutine. After one second, the
 * coroutine reads the bottom-left 512×320 screen pixels at the end of each frame for the requested
 * seconds. It writes numbered PNGs only on frames where ALSALIAMaster.idleCount is 1. Elapsed
 * seconds are logged about once per second.
 */
using UnityEngine;
using System.Collections;
using System.IO;
using ALSALIA;

public class CaptureMachine : MonoBehaviour
{


    private string mPath;

    public void RecordSec(float sec)
    {
        // Frame numbers are appended straight after the stamp as four digits: 0000, 0001, and so
        // on.
        mPath = "record/" + System.DateTime.Now.ToString("yyyyMMdd-HHmmss");

        StartCoroutine(Record(sec));
    }



    IEnumerator Record(float sec)
    {
        yield return new WaitForSeconds(1f);


        var count = 0;
        var width = 512;
        var height = 320;
        
		var tex = new Texture2D(width, height, TextureFormat.RGB24, false);
		

        var endTime = Time.realtimeSinceStartup + sec;


		 // Starts at the loop start and moves forward one second per log, so the first pass logs
		 // 1.
		 float nextLogTime = Time.realtimeSinceStartup;
		int elapsedSeconds = 1;
        for (; Time.realtimeSinceStartup < endTime; )
        {
			if(nextLogTime < Time.realtimeSinceStartup)
			{
				Debug.Log(elapsedSeconds);
				nextLogTime += 1;
				elapsedSeconds +=1;
			}
			

			
			// ReadPixels needs a finished frame, which is why it waits for end of frame.
			yield return new WaitForEndOfFrame();

			if (ALSALIAMaster.idleCount == 1)
			{
				tex.ReadPixels(new Rect(0, 0, width, height), 0, 0);
				tex.Apply();
				var bytes = tex.EncodeToPNG();
				File.WriteAllBytes(mPath + count.ToString("D4") + ".png", bytes);

				count++;
			}
        }


        // One texture is reused for every frame and freed only when recording ends.
        Destroy(tex);








    }

}
