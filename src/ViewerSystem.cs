/*
 * Runs a character preview and image export screen. Awake resets the shared air vector, begins
 * loading each motion JSON under MotionData into motionLib and both motion dropdowns, fills the
 * character dropdown from the CharaData folders, and starts a 0.1-second counter. Picking a
 * character destroys any earlier doll and builds a new one over several frames. Most playback and
 * export commands return early until a doll exists. Dropdown indices are used directly as
 * motionLib indices, so the options and motionLib must stay in the same order.
 */
using UnityEngine;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using ALSALIA;
using LitJson;
using UnityEngine.UI; //!!UIを使うときのおまじない。

public class ViewerSystem : MonoBehaviour
{
    [SerializeField] InputField fileNameMas;//エクスポートファイル名
    [SerializeField] Text helpMessage;//ヘルプ・ステータス表示用テキスト
    [SerializeField] GameObject masterUI;//キャラ読み込み後に表示するUI
    ALSALIAMaster master;//読み込んだキャラの制御本体
    [SerializeField] Dropdown motionSelector;//遷移前モーション選択用セレクター
    [SerializeField] Dropdown motionSelector2;//遷移後モーション選択用セレクター
    [SerializeField] Dropdown selector;//プレビュー用キャラ選択ドロップダウン
    public string nowPath;//選択中キャラのフォルダ名
    List<MotionData> motionLib = new List<MotionData>();//モーションデータ群
    List<string> clibs = new List<string>();//キャラフォルダ名（ドロップダウンリストと同順）
    List<string> mlibs = new List<string>();

    ALSALIAInterface.ALSALIAOperator doll;//プレビュー用に配置する3Dキャラクター
    int recent;//現在使用中モーションの番号
    int fromNum;//遷移元モーションの番号
    int toNum;//遷移先モーションの番号
    [SerializeField] InputField nums;//エクスポート画像の枚数
    [SerializeField] InputField interval;//エクスポート画像の間隔

    /// <summary>
    /// ヘルプメッセージ表示OFF
    /// </summary>
    public void ZeroHelp()
    {
        // The help methods and the export coroutines all share this one Text, which each of them
        // shows again.
        helpMessage.text = string.Empty;
        helpMessage.gameObject.SetActive(false);
    }

    /// <summary>
    /// ヘルプメッセージ
    /// </summary>
    public void PreviewHelp()
    {
        helpMessage.text = "現在の設定でプレビュー再生します。";
        helpMessage.gameObject.SetActive(true);
    }
    public void FreeHelp(string text)
    {
        helpMessage.text = text;
        helpMessage.gameObject.SetActive(true);
    }
    /// <summary>
    /// ヘルプメッセージ
    /// </summary>
    public void ExportAlignHelp()
    {
        helpMessage.text = "現在の設定で横一列画像形式で出力します。";
        helpMessage.gameObject.SetActive(true);
    }
    /// <summary>
    /// ヘルプメッセージ
    /// </summary>
    public void ExportAnimeHelp()
    {
        helpMessage.text = "現在の設定で連番画像形式で出力します。";
        helpMessage.gameObject.SetActive(true);
    }
    /// <summary>
    /// ヘルプメッセージ
    /// </summary>
    public void ExportOnceHelp()
    {
        helpMessage.text = "現在の一枚絵を出力します。";
        helpMessage.gameObject.SetActive(true);
    }
    /// <summary>
    /// ヘルプメッセージ
    /// </summary>
    public void DropDownHelp()
    {
        helpMessage.text = "キャラクターを選択します。";
        helpMessage.gameObject.SetActive(true);
    }
    /// <summary>
    /// ヘルプメッセージ
    /// </summary>
    public void IntervalHelp()
    {
        helpMessage.text = "エクスポートの間隔を指定します。";
        helpMessage.gameObject.SetActive(true);
    }
    /// <summary>
    /// ヘルプメッセージ
    /// </summary>
    public void KomaHelp()
    {
        helpMessage.text = "エクスポートの枚数を指定します。";
        helpMessage.gameObject.SetActive(true);
    }
    /// <summary>
    /// ヘルプメッセージ
    /// </summary>
    public void BeforeMotionHelp()
    {
        helpMessage.text = "遷移前モーションを選択します。";
        helpMessage.gameObject.SetActive(true);
    }
    /// <summary>
    /// ヘルプメッセージ
    /// </summary>
    public void AfterMotionHelp()
    {
        helpMessage.text = "遷移後モーションを選択します。";
        helpMessage.gameObject.SetActive(true);
    }
    /// <summary>
    /// ヘルプメッセージ
    /// </summary>
    public void AirHelp()
    {
        helpMessage.text = "風をドラッグで操作します。";
        helpMessage.gameObject.SetActive(true);
    }
    /// <summary>
    /// ヘルプメッセージ
    /// </summary>
    public void ExitHelp()
    {
        helpMessage.text = "トップページに戻ります。";
        helpMessage.gameObject.SetActive(true);
    }
    /// <summary>
    /// トップレベルへ移行
    /// </summary>
    public void BackTitle()
    {
        // Loads the scene by name, so "TopMenu" must be in the build's scene list; Escape in
        // Update does the same.
        Application.LoadLevel("TopMenu");
    }

    void Awake()
    {
        //風の初期値
        ALSALIAStatics.air = Vector3.zero;
        //モーションデータを読み込み
        StartCoroutine(LoadMotion());
        //キャラ一覧を読み込み
        SetDropDown();
        // LoadMotion runs over several frames because it yields for each file, while SetDropDown
        // finishes before Awake returns.
        StartCoroutine(MyCounter());
    }

    /// <summary>
    /// キャラ一覧をドロップダウンに設定
    /// </summary>
    void SetDropDown()
    {
        List<Dropdown.OptionData> op = new List<Dropdown.OptionData>();
        // Index 0 is a placeholder shown in the dropdown, so clibs[n] always matches option n and
        // OnValueChanged can ignore 0.
        clibs.Add("choose a character");
        Dropdown.OptionData dsp00 = new Dropdown.OptionData("choose a character");
        op.Add(dsp00);
        // The path is relative to the working directory, and Substring(10) removes the ten
        // characters of "CharaData/", so "CharaData/sample" is listed as "sample".
        string[] dirs = Directory.GetDirectories("CharaData/", "*", SearchOption.TopDirectoryOnly);
        foreach (string d in dirs)
        {
            // Only folders that hold a data.json become options.
            if (File.Exists(d + "/data.json"))
            {
                clibs.Add(d.Substring(10));
                Dropdown.OptionData dspx = new Dropdown.OptionData(d.Substring(10));
                op.Add(dspx);
            }
        }
        selector.options = op;
        // Until a character is chosen, nowPath holds the placeholder text.
        nowPath = "" + clibs[0];
    }
    public void OnValueChanged(int result)
    {
        if (result == 0) { return; }
        nowPath = "" + clibs[result];
        Debug.Log("start load:" + clibs[result]);
        // The old doll is destroyed first, so only one preview doll exists; master is reassigned
        // in MakeDoll.
        if (doll != null) { Destroy(doll.gameObject); }
        StartCoroutine(MakeDoll(nowPath));
    }


    IEnumerator MakeDoll(string folderName)
    {
        helpMessage.text = "キャラデータ読み込み中……";
        helpMessage.gameObject.SetActive(true);

        doll = ALSALIAInterface.ALSALIAOperator.Create(null);
        master = doll.GetComponent<ALSALIAMaster>();

        doll.transform.localScale = Vector3.one;
        doll.transform.localPosition = Vector3.zero;

        // Built from the parent of Application.dataPath, while SetDropDown scans a path relative
        // to the working directory; both must point at the same CharaData folder.
        string filePath = "file://" + Application.dataPath + "/../CharaData/" + folderName + "/data.json";
        yield return StartCoroutine(doll.LoadCharacter(filePath));

        // The control UI appears only after LoadCharacter's coroutine has finished.
        masterUI.SetActive(true);
        helpMessage.text = "キャラデータを読みこみました。";
    }

    /// <summary>
    /// モーションデータを読み込みドロップダウンに設定
    /// </summary>
    public IEnumerator LoadMotion()
    {
        string[] files = Directory.GetFiles("MotionData/", "*.json", SearchOption.TopDirectoryOnly);
        List<Dropdown.OptionData> op = new List<Dropdown.OptionData>();

        foreach (string mm in files)
        {
            // Files are read one at a time, and the coroutine waits for each read before parsing.
            WWW www = new WWW("file://" + Application.dataPath + "/../" + mm);
            yield return www;
            string data = www.text;
            www.Dispose();

            try
            {
                MotionJson myMotion = JsonMapper.ToObject<MotionJson>(data);
                foreach (MotionData dd in myMotion.data)
                {
                    //表示名未設定ならコードに置き換え
                    string dspName = dd.name;
                    // When a motion has no name, its code is shown in the dropdown instead.
                    if (dspName == null) { dspName = dd.code; }

                    Dropdown.OptionData dsp = new Dropdown.OptionData(dspName);
                    op.Add(dsp);
                    // The option and the motion are added together, so option n always refers to
                    // motionLib[n].
                    motionLib.Add(dd);
                }
            }
            catch
            {
                // A file that throws shows this error and is skipped; the files after it still
                // load.
                helpMessage.gameObject.SetActive(true);
                helpMessage.text = "エラー：" + mm + "を正しく読み込めませんでした。";
            }
        }
        // Both selectors share one list and are set only after every file is read, so they stay
        // empty until then.
        motionSelector.options = op;
        motionSelector2.options = op;
    }

    /// <summary>
    /// プレビュー再生
    /// </summary>
    public void Retry()
    {
        if (doll == null) { return; }
        // Indexes motionLib directly, so at least one motion must have loaded; recent starts at 0.
        doll.DirectMotion = motionLib[recent];
    }

    /// <summary>
    /// 遷移用プレビュー再生
    /// </summary>
    public void LetsPlay()
    {
        if (doll == null) { return; }
        // Starts the transition without the one-frame morphReset or the later switch that
        // PlayTransition does.
        doll.DoubleMotion(motionLib[fromNum], motionLib[toNum]);
    }

    /// <summary>
    /// 遷移前モーションを選択
    /// </summary>
    public void OnValueChangedMotionFrom(int result)
    {
        // Only stored here; it takes effect when a transition preview or an export starts.
        fromNum = result;
    }
    /// <summary>
    /// 遷移後モーションを選択
    /// </summary>
    public void OnValueChangedMotionTo(int result)
    {
        toNum = result;
    }

    /// <summary>
    /// プレビュー用モーションを選択
    /// </summary>
    public void OnValueChangedMotion(int result)
    {
        if (doll == null) { return; }
        // While no doll exists, the selection is not stored either.
        recent = result;
        doll.DirectMotion = motionLib[result];
    }
    
    public void OnSelectFace(int result)
    {
        if (doll == null) { return; }
        doll.Face = result;
    }

    public void OnChangeBlink(bool k)
    {
        if (doll == null) { return; }
        doll.Blink = k;
    }

    IEnumerator MyCounter()
    {
        // Uses real time, so Time.captureFramerate during export does not change its rate.
        float next = Time.realtimeSinceStartup;
        while (true)
        {
            while (Time.realtimeSinceStartup < next)
            {
                yield return null;
            }
            // next moves in fixed steps, so a late frame catches up: if a frame comes at 0.45 s
            // while next is 0.1, the count goes up four times (at next 0.1, 0.2, 0.3 and 0.4)
            // before it waits for 0.5.
            next += 0.1f;
            ALSALIAStatics.myCount++;
        }
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            Application.LoadLevel("TopMenu");
        }
    }

    /// <summary>
    /// 遷移用プレビュー再生開始
    /// </summary>
    public void Prev()
    {
        if (doll == null) { return; }
        StartCoroutine("PlayTransition");
    }
    IEnumerator PlayTransition()
    {
        doll.DoubleMotion(motionLib[fromNum], motionLib[toNum]);

        // morphReset stays true for one yielded frame and is then cleared.
        ALSALIAStatics.morphReset = true;
        yield return null;
        ALSALIAStatics.morphReset = false;

        // After 0.2 seconds the doll changes to the target motion alone.
        yield return new WaitForSeconds(0.2f);
        doll.DirectMotion = motionLib[toNum];
    }
    /// <summary>
    /// 横一列静止画エクスポートコマンド
    /// </summary>
    public void Export()
    {
        if (doll == null) { return; }
        // int.Parse throws on text that is not a number, before any coroutine starts.
        StartCoroutine(RecordAlign(int.Parse(nums.text)));
    }
    public void ExportSingle()
    {
        if (doll == null) { return; }
        StartCoroutine(Record());
    }
    public void ExportRen()
    {
        if (doll == null) { return; }
        StartCoroutine(RecordRen(int.Parse(nums.text)));
    }

    /// <summary>
    /// 静止画1枚エクスポート
    /// </summary>
    IEnumerator Record()
    {
        helpMessage.text = "エクスポートしています……";
        helpMessage.gameObject.SetActive(true);

        string mPath = "Export/" + fileNameMas.text;

        int width = 256;
        int height = 256;

        var tex = new Texture2D(width, height, TextureFormat.RGBA32, false);

        // The loop runs only once.
        for (int i = 0; i < 1; i++)
        {
            // Capture waits until ALSALIAMaster.idleCount is zero.
            while (ALSALIAMaster.idleCount != 0)
            {
                yield return null;
            }
            // ReadPixels reads what has been rendered, so it has to wait until the end of the
            // frame.
            yield return new WaitForEndOfFrame();

            // Reads screen pixels 256 to 511 on both axes, counted from the bottom left, into the
            // texture at 0,0; the screen must be at least 512x512.
            tex.ReadPixels(new Rect(256, 256, width, height), 0, 0);
            tex.Apply();

            byte[] bytes = tex.EncodeToPNG();
            // Overwrites any file with the same name; File.WriteAllBytes throws if the Export
            // folder does not exist.
            File.WriteAllBytes(mPath + ".png", bytes);

            yield return null;
        }
        Destroy(tex);
        helpMessage.text = "Exportフォルダに" + mPath + ".pngを出力しました。";
        helpMessage.gameObject.SetActive(true);
    }

    /// <summary>
    /// 連番静止画エクスポート
    /// </summary>
    IEnumerator RecordRen(int koma)
    {
        // Saves one frame every inter frames; a value below 1 becomes 1. For example, inter=3
        // saves frames 0, 3, 6 and so on. Read first, so bad text sets nothing.
        int inter = Mathf.Max(1, int.Parse(interval.text));
        helpMessage.text = "エクスポートしています……";
        helpMessage.gameObject.SetActive(true);

        // With a capture framerate of 60, game time moves 1/60 s per rendered frame however long
        // saving takes, so saved frames are evenly spaced.
        Time.captureFramerate = 60;
        ALSALIAStatics.fixFace = true;

        int width = 256;
        int height = 256;

        Texture2D tex = new Texture2D(width, height, TextureFormat.RGBA32, false);

        // The same start as PlayTransition: a transition, one frame of morphReset, then the target
        // motion after 0.2 seconds.
        doll.DoubleMotion(motionLib[fromNum], motionLib[toNum]);

        ALSALIAStatics.morphReset = true;
        yield return null;
        ALSALIAStatics.morphReset = false;

        yield return new WaitForSeconds(0.2f);
        doll.DirectMotion = motionLib[toNum];
        int framesLeft = 0;
        // Blinking is reset with index 0 before the first capture and with the next index after
        // each saved frame.
        doll.BlinkReset(0);
        try
        {
            for (int i = 0; i < koma; )
            {
                while (ALSALIAMaster.idleCount != 0)
                {
                    yield return null;
                }
                yield return new WaitForEndOfFrame();

                // After a capture framerate is set to inter, it is counted down on this same pass,
                // so the next capture comes inter frames later.
                if (framesLeft == 0)
                {
                    tex.ReadPixels(new Rect(256, 256, width, height), 0, 0);
                    tex.Apply();
            
                    byte[] bytes = tex.EncodeToPNG();
                    // D4 pads the index to four digits, so i=12 gives "_0012".
                    string mPath = "Export/" + fileNameMas.text + "_" + i.ToString("D4");
                    File.WriteAllBytes(mPath + ".png", bytes);
                    i++;
                    doll.BlinkReset(i);
                    framesLeft = inter;
                }
                framesLeft--;
                yield return null;
            }
        }
        finally
        {
            // Also run when a write throws, so the frame rate and face lock never stay on.
            Destroy(tex);

            ALSALIAStatics.fixFace = false;
            Time.captureFramerate = 0;
        }

        helpMessage.text = "Exportフォルダに連番pngファイルを出力しました。";
        helpMessage.gameObject.SetActive(true);
    }
    /// <summary>
    /// 横一列静止画エクスポート
    /// </summary>
    IEnumerator RecordAlign(int koma)
    {
        // Same rule as in RecordRen: one frame is captured every inter frames, with a minimum of
        // 1.
        int inter = Mathf.Max(1, int.Parse(interval.text));
        helpMessage.text = "エクスポートしています……";
        helpMessage.gameObject.SetActive(true);

        Time.captureFramerate = 60;
        ALSALIAStatics.fixFace = true;
        doll.BlinkReset(0);
        string mPath = "Export/" + fileNameMas.text;

        int width = 256;
        int height = 256;


        // One texture is allocated for each frame before recording starts, and all of them are
        // kept until the strip is built.
        var texes = new Texture2D[koma];
        for (int ch = 0; ch < koma; ch++)
        {
            texes[ch] = new Texture2D(width, height, TextureFormat.RGBA32, false);
        }

        doll.DoubleMotion(motionLib[fromNum], motionLib[toNum]);

        ALSALIAStatics.morphReset = true;
        yield return null;
        ALSALIAStatics.morphReset = false;

        yield return new WaitForSeconds(0.2f);
        doll.DirectMotion = motionLib[toNum];
        int framesLeft = 0;
        for (int i = 0; i < koma; )
        {
            while (ALSALIAMaster.idleCount != 0)
            {
                yield return null;
            }
            yield return new WaitForEndOfFrame();

            if (framesLeft == 0)
            {
                texes[i].ReadPixels(new Rect(256, 256, width, height), 0, 0);
                texes[i].Apply();

                framesLeft = inter;
                i++;
                doll.BlinkReset(i);
            }
            framesLeft--;
            yield return null;
        }
        // The frames are placed side by side in one strip that is koma times as wide.
        var maxTex = new Texture2D(width * koma, height, TextureFormat.RGBA32, false);
        Color32[] maxCol = new Color32[width * height * koma];
        for (int n = 0; n < koma; n++)
        {
            Color32[] tCol = texes[n].GetPixels32();
            for (int i = 0; i < width; i++)
            {
                for (int j = 0; j < height; j++)
                {
                    // Pixel (i, j) of frame n goes to row j, column n*width+i; with koma=3, n=2,
                    // i=0 and j=1 that gives 1*768+512 = 1280, where the third frame starts in row
                    // 1.
                    maxCol[j * width * koma + i + width * n] = tCol[j * width + i];
                }
            }
        }
        maxTex.SetPixels32(maxCol);
        maxTex.Apply();

        byte[] bytes = maxTex.EncodeToPNG();

        // The frame textures and the strip are destroyed once the PNG bytes exist.
        for (int ch = 0; ch < koma; ch++)
        {
            Destroy(texes[ch]);
        }
        Destroy(maxTex);

        ALSALIAStatics.fixFace = false;
        Time.captureFramerate = 0;

        // Written after the restore above, so a failed write leaves nothing on.
        File.WriteAllBytes(mPath + ".png", bytes);

        helpMessage.text = "Exportフォルダに" + mPath + ".pngを出力しました。";
        helpMessage.gameObject.SetActive(true);
    }
}
