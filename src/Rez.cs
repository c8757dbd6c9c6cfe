/*
 * Schedules music and effects on a beat grid. RezData is read from JSON, from Resources or an
 * AssetBundle, and its clips are cached by tag. Run starts the clock, and from then on each Update
 * lets BGMTask play phase clips on beats at the part boundaries, while queued tasks fire on their
 * own pulses. Every static member goes through the instance set in Awake, so a Rez must exist
 * before any of them is called.
 */
using UnityEngine;
using System.Collections.Generic;

using LitJson; //Json依存

public class RezData {
	//Jsonシリアライザの依存情報です
	//データ構造だけを記述しているので厳密にクラスで管理できないのは容認してください

    public RezPhase[] phases;
    public RezSE[] ses;
    public double BPM = 120;
    public int partTime = 4;
}

public class Rez : MonoBehaviour {
	//音楽の再生要求を管理するクラスです
	//リズムゲームのタイミング認識システムも持っています
	//シングルトンです

	//BPM(ゲーム内はすべて4拍子で管理してる）から再生計画を作ります

	//BGMの次のパートへの遷移はモーション(or渡されたフラグ)と同期して呼ばれ
	//その後、次のパート頭が今使われてます(.oggの頭にタイムスタンプ仕込んで同期取れるかなぁ？)

	//普通はシーン側に持たせるんじゃないの、って話
	//シーン切り替え時にクリアされるし、でも攻撃して死ぬぐらいまではSEは残る保証は欲しいし

    private string motherPath;
    private static Rez self;
    private AssetBundle localBundle;

    private float oldTime;
    private float startTime;
    private float nowTime;
    /// <summary>
    /// This beat count is subtracted from every grid position. It starts at PartTime and grows on
    /// each phase transition, so that positions restart at 0 in the new phase.
    /// </summary>
    private int offsetSeq;
    private int phase;

	//次のフレーズで遷移する(予約しとくよ)
	private bool toNextP;
	//遷移連続
	private bool toNextT;
	//このフレーズの最後で次を使うから、遷移しといて
	private bool preNext;

    private RezData data;

    private Dictionary<string, AudioClip> clips = new Dictionary<string, AudioClip>();

    class RezTask
    {
        public int seq;
        public int count;
        public RezTask(int _s, int _c)
        {
            seq = _s;
            count = _c;
        }
    }

    /// <summary>
    /// Holds queued effects by clip tag: seq is the pulse subdivision and count is how many more
    /// pulses will play the clip.
    /// </summary>
    private Dictionary<string, RezTask> rezList = new Dictionary<string, RezTask>();


	//シーン開始時の計測開始から2秒後に始まります


    public static int PartTime
    {
        get
        {
            return self.data.partTime;
        }
    }

    public static void SetTask(string key, int seq, int max = 999)
    {
        self._SetTask(key, seq, max);
    }
    public static void PlaySE(string key)
    {
        Sound2.PlaySE(self.clips[key], true);
    }

	private bool ready;
	public static bool Next {
		set {self.toNextP = value;}
	}

	/// <summary>
	/// Returns true once after each phase transition, then false until the next transition.
	/// </summary>
	public static bool PresentNext() {
		if (self.preNext) {
			self.preNext = false;
			return true;
		}
		return false;
	}
		

    private RezPhase NowPhase
    {
        get
        {
            return data.phases[phase % data.phases.Length];
        }
    }

    public static void LoadJson(string path){
        self.motherPath = path;
        var text = Resources.Load(self.motherPath + "/sound/main") as TextAsset;
        // Reads main from <path>/sound in Resources; the clips are then loaded from the same
        // folder by file name.
        self.data = JsonMapper.ToObject<RezData>(text.text);
        self.LoadClips();
    }

    public static void LoadJsonFromAssetBundle(AssetBundle bundle)
    {
        self.localBundle = bundle;
        var text = bundle.LoadAsset<TextAsset>("main");
        self.data = JsonMapper.ToObject<RezData>(text.text);
        self.LoadClipsFromAssetBundle();
    }
    private void LoadClipsFromAssetBundle()
    {
        foreach(RezSE rezSE in data.ses){
            CheckClipFromAssetBundle(rezSE.tag, rezSE.file);
        }
        foreach(RezPhase fase in data.phases){
            // Phase clips use their file name as the tag, which is the key BGMTask looks them up
            // by.
            CheckClipFromAssetBundle(fase.firstStr,fase.firstStr);
            CheckClipFromAssetBundle(fase.secondStr,fase.secondStr);
            CheckClipFromAssetBundle(fase.changeStr,fase.changeStr);
        }
    }



    private void CheckClipFromAssetBundle(string tag,string file)
    {
        if (file == string.Empty)
        {
            return;
        }
        if (tag == null) return;
        if (clips.ContainsKey(tag))
        {
            //プリロード済み
            return;
        }
        var clip = localBundle.LoadAsset<AudioClip>(file) as AudioClip;

        if (clip == null)
        {
            return;
        }
        clips.Add(tag, clip);

    }

	/// <summary>
	/// Skips, without logging, empty file names, null tags, tags already cached (the first entry
	/// wins) and clips that Resources cannot find.
	/// </summary>
	private void CheckClip(string tag, string file) {
		if (file == string.Empty) {
			return;
		}
        if (tag == null) return;
		if (clips.ContainsKey (tag)) {
			//プリロード済み
			return;
		}
        var clip = Resources.Load(motherPath + "/sound/" + file) as AudioClip;

        if(clip == null){
            return;
        }
        clips.Add(tag, clip);
	}

	private void LoadClips() {
		//管理クラス
        foreach (RezSE se in data.ses) {
			CheckClip (se.tag,se.file);
		}
        //ロード
        foreach (RezPhase fase in data.phases) {
            CheckClip(fase.firstStr,fase.firstStr);
            CheckClip(fase.secondStr,fase.secondStr);
            CheckClip(fase.changeStr, fase.changeStr);
        }
	}


    void Awake()
    {
        self = this;
        }

    public static void Run()
    {
        // Clock zero lies 2 s ahead, so nowTime stays negative for the first two seconds.
        self.startTime = Time.realtimeSinceStartup+2;
        self.offsetSeq = PartTime;
        self.ready = true;
    }

    private void _SetTask(string key, int seq, int max = 999)
    {
        if (!rezList.ContainsKey(key))
        {
            // A new key starts with count 1 whatever max is; each repeat raises the count by one,
            // capped at max.
            rezList.Add(key, new RezTask(seq, 1));//ignore max 登録時は2以上にはならん。
        }
        else
        {
            rezList[key].seq = seq;
            rezList[key].count = Mathf.Min(rezList[key].count + 1, max);
        }
    }

   

    private int CalcPhase(float seq)
    {
        // Gives the length of one step in seconds: 240 / BPM is one four-beat bar, divided by seq.
        // BPM 120 with seq 4 gives 0.5 s, so at nowTime 3.2 the step index is 6 minus offsetSeq.
        var beat = 240 / ((float)data.BPM) / seq;

        //mergin分ずらす

        return (int)(nowTime / beat) - offsetSeq;
    }

    private int CalcOldPhase(float seq)
    {
        var beat = 240 / ((float)data.BPM) / seq;

        //mergin分ずらす

        return (int)(oldTime / beat) - offsetSeq;
    }

    public static bool GetPulse(float seq)
    {
        return self._GetPulse(seq);
    }

    private bool _GetPulse(float seq)
    {
        int old = CalcOldPhase(seq);
        int now = CalcPhase(seq);
        // True on the frame whose update crossed a step boundary; crossing several boundaries in
        // one frame still gives one pulse.
        return (old != now);
    }
	
	private void BGMTask() {
        if (data == null) return;
        if (!GetPulse(4f)) return;

		//四拍子単位で時間一致を確認する

        int seq = CalcPhase(4f);

        // Beat position within the current phase's firstSeq + secondSeq cycle; for example, 8 + 8
        // plays firstStr at beats 0 and 16 and the second part at 8 and 24.
        int p = seq%(NowPhase.firstSeq+ NowPhase.secondSeq);
        
		if (p == 0) {
			//パートの頭
			if (toNextT) {
				// A change was armed at the previous second part, so this advances the phase,
				// rebases offsetSeq so that this beat counts as 0, and flags PresentNext.
				phase++;
				offsetSeq+=seq;
				toNextP = false;
				toNextT = false;
				preNext = true;

                Sound2.PlaySE(clips[NowPhase.firstStr], false);
			} else {

                Sound2.PlaySE(clips[NowPhase.firstStr], false);

			}
		}

        if(p == NowPhase.firstSeq)
        {
            //サビ付近
            if (toNextP)
            {
                // A requested Next plays the change clip here and arms the switch for the
                // following part head.
                toNextT = true;

                Sound2.PlaySE(clips[NowPhase.changeStr], false);
            }
            else
            {
                Sound2.PlaySE(clips[NowPhase.secondStr], false);
            }
        }
	}


    void Update()
    {
        if (!ready) return;
        oldTime = nowTime;
        nowTime = Time.realtimeSinceStartup - startTime;
        BGMTask();


        foreach (var task in rezList)
        {
            var rt = task.Value;
            if (rt.count <= 0) continue;
            //BGMでもしたようなことをする
            if(GetPulse(rt.seq))
            {
                Sound2.PlaySE(clips[task.Key], true);
                rt.count--;
            }


            }
    }
}
