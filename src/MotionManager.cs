/*
 * Links 22 UI sliders to the pose fields of master.data. Every frame, Update copies the slider
 * values into the pose. Export puts the pose on the system clipboard as JSON. Import parses the
 * clipboard into a pose and writes its values back into the sliders. The slider index is the only
 * link between slider and field, so Update and Import must use the same order. helpMessage reports
 * the result of each action.
 */
using UnityEngine;
using LitJson;
using ALSALIA;
using UnityEngine.UI;

public class MotionManager : MonoBehaviour
{
    [SerializeField]
    private Text helpMessage;

    [SerializeField]
    public  ALSALIAUtility master;
    [SerializeField]
    private SliderMng[] slgs;
// Update is called once per frame
    void Update()
    {
        // Without a master there is no pose to drive, so the sliders are ignored.
        if(master == null)
        {
            return;
        }
        // Slider order: 0–1 master rotation, 2 earth, 3 hip, 4–11 hands, 12–17 legs, 18–19 offset,
        // 20–21 neck. slgs must hold at least 22 entries.
        master.data.masRotY = slgs[0].num;
        master.data.masRotZ = slgs[1].num;
        master.data.earthX = slgs[2].num;
        master.data.hipX = slgs[3].num;
        master.data.leftHand1Y = slgs[4].num;
        master.data.leftHand1Z = slgs[5].num;
        master.data.leftHand2Y = slgs[6].num;
        master.data.leftHand2Z = slgs[7].num;
        master.data.rightHand1Y = slgs[8].num;
        master.data.rightHand1Z = slgs[9].num;
        master.data.rightHand2Y = slgs[10].num;
        master.data.rightHand2Z = slgs[11].num;
        master.data.leftLeg1X = slgs[12].num;
        master.data.leftLeg1Z = slgs[13].num;
        master.data.leftLeg2X = slgs[14].num;
        master.data.rightLeg1X = slgs[15].num;
        master.data.rightLeg1Z = slgs[16].num;
        master.data.rightLeg2X = slgs[17].num;
        master.data.offSetX = slgs[18].num;
        master.data.offSetY = slgs[19].num;
        master.data.neckX = slgs[20].num;
        master.data.neckOffset = slgs[21].num;
	
    }

    public void Export()
    {
        if (master == null) return;
        // Serialises the whole PoseData; the message then tells the user that the current motion
        // data was copied to the clipboard.
        GUIUtility.systemCopyBuffer = LitJson.JsonMapper.ToJson(master.data);
        helpMessage.gameObject.SetActive(true);
        helpMessage.text = "クリップボードへ現在のモーションデータを書き出しました。";

    }

    public void Import()
    {
        if (master == null) return;

        var ss = GUIUtility.systemCopyBuffer;
        
		// Any parsing exception is read as the clipboard not holding pose data. The assignment
		// never happens in that case, so the pose and sliders stay as they were.
		try{
        	master.data = JsonMapper.ToObject<PoseData>(ss);
		
		}catch{

 helpMessage.gameObject.SetActive(true);
        helpMessage.text = "エラー：クリップボードにポーズデータが入っていません。";
		return;
		}
	
        // The sliders must be updated, or the next Update would copy the old slider values over
        // the imported pose.
        slgs[0].num = master.data.masRotY;
        slgs[1].num = master.data.masRotZ;
        slgs[2].num = master.data.earthX;
        slgs[3].num = master.data.hipX;
        slgs[4].num = master.data.leftHand1Y;
        slgs[5].num = master.data.leftHand1Z;
        slgs[6].num = master.data.leftHand2Y;
        slgs[7].num = master.data.leftHand2Z;
        slgs[8].num = master.data.rightHand1Y;
        slgs[9].num = master.data.rightHand1Z;
        slgs[10].num = master.data.rightHand2Y;
        slgs[11].num = master.data.rightHand2Z;
        slgs[12].num =master.data.leftLeg1X;
        slgs[13].num = master.data.leftLeg1Z;
        slgs[14].num = master.data.leftLeg2X;
        slgs[15].num = master.data.rightLeg1X;
        slgs[16].num = master.data.rightLeg1Z;
        slgs[17].num = master.data.rightLeg2X;
        slgs[18].num = master.data.offSetX;
        slgs[19].num = master.data.offSetY;
        slgs[20].num = master.data.neckX;
        slgs[21].num = master.data.neckOffset;
		helpMessage.gameObject.SetActive(true);
		 helpMessage.text = "クリップボードよりモーションデータを読みこみました。";

    }
}
