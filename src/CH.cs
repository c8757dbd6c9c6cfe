/*
 * Loads a character and then three motion sets from folders beside the data path. Pressing A turns
 * the character a full circle, one degree per frame, and saves a screenshot every ten degrees.
 */
using UnityEngine;
using System.Collections;
using ALSALIAInterface;
public class CH : MonoBehaviour
{

    ALSALIAOperator op;

	IEnumerator Start ()
	{

        op = ALSALIAOperator.Create(null);



		var filePath = "file://" + Application.dataPath + "/../CharaData/suzuranV2/data.json";
		var motionPath = "file://" + Application.dataPath + "/../MotionData/";



        // Each load is awaited before the next starts, so the motions load only after the
        // character, in the order daily, action, standard.
        yield return StartCoroutine(op.LoadCharacter(filePath));
                yield return StartCoroutine(op.LoadMotion(motionPath + "_01_dailySet.json"));
		yield return StartCoroutine(op.LoadMotion(motionPath + "_02_actionSet.json"));
		yield return StartCoroutine(op.LoadMotion(motionPath + "_00_standardSet.json"));
		


	

	}


    // Update is called once per frame
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.A))
        {
            StartCoroutine("TurnAndCapture");
        }
    }

    IEnumerator TurnAndCapture()
    {
        int i = 0;
        // i runs from 0 to 359. Shots fall at 0, 10, … 350 and are named i/10, so 350 gives
        // asd35.png, 36 files in all. Each shot comes after a yield, so one frame has passed since
        // the new angle was set.
        while (i < 360f)
        {
            op.OffsetRot = i;
            yield return null;

            if(i % 10 == 0)
            {
                Application.CaptureScreenshot("Record/asd" + ((i/10).ToString("D2")) + ".png");
            }
            i++;
        }
    }


}
