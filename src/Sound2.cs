/*
 * Provides game-wide sound through one lazily created "Sound" object that survives scene loads.
 * The first static call builds it with a looping BGM AudioSource and a hidden template object
 * carrying an AudioSource and OneShotSrc2. Each effect clones that template, and the clone plays
 * its clip and destroys itself. Named effects are loaded from Resources/Sounds and cached, and BGM
 * comes from Resources/Sounds/BGM with an optional fade-in. FadeOutBGM is a coroutine that the
 * caller has to start.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
//サウンド再生

/// <summary>
/// //効果音のプリロードが前提?
/// ・一度再生したものは本当に再生される<br>
/// ・再生されない場合はプリロードされていない<br>
/// </summary>
/// <example>
/// 使用例
/// <code>
/// void Start(){
///   //プリロード
///   Sound2.PreLoad("select");
/// }
///
/// void OnEvent(){
///   //再生
///   Sound2.PlaySE("select");
/// }
/// </code>
/// </example>

public class Sound2 : MonoBehaviour
{

   
    public Sound2() { }

    /// <summary>
    /// Name of the BGM last requested; _PlayBGM ignores a request for the same name, and FadeOutBGM
    /// clears it so that the name can be played again.
    /// </summary>
    private string nowBGM = null;
    private static Sound2 self;
    private GameObject audioObj;

    private AudioSource bgmSource;
    private AudioClip bgmClip;

    /// <summary>
    /// Caches loaded effect clips by name; a name that fails to load is never stored, so every
    /// later request tries the load again.
    /// </summary>
    private Dictionary<string, AudioClip> seList = new Dictionary<string, AudioClip>();

    /// <summary>
    /// 効果音のプリロードです.
    /// </summary>
    /// <param name="seName"></param>
    public static void PreLoad(string seName)
    {
        if (self == null)
        {
            MakeMe();
        }
        self.LoadSE(seName);
    }

    public static void PlaySE(AudioClip clip,bool beyond=true){
        if (self == null)
        {
            MakeMe();
        }

        // Plays 2D; the second argument only chooses whether the sound outlives a scene load.
        self._PlaySE(clip,false, Vector3.zero,beyond);
    }

    /// <summary>
    /// 恒常系効果音(GameMaster/Soundオブジェクト固定で再生)．
    /// </summary>
    /// <param name="seName">再生したいサウンド名.</param>
    /// <param name="beyond">シーン遷移を超えて再生するかどうかのフラグ</param>
    public static void PlaySE(string seName,bool beyond=true)
    {
        if (self == null)
        {
            MakeMe();
        }

        self._PlaySE(seName, false, Vector3.zero,beyond);
    }

    /// <summary>
    /// 流動系効果音(使用源指定)．
    /// </summary>
    /// <param name="seName">再生したいサウンド名.</param>
    /// <param name="pos">人りっこ指定.</param>
    public static void PlaySE3D(string seName, Vector3 pos)
    {
        if (self == null)
        {
            MakeMe();
        }

        // 3D effects sit at pos with full spatial blend and end together with the scene that plays
        // them.
        self._PlaySE(seName, true, pos,false);
    }

    /// <summary>
    /// 恒常系のBGM再生機能
    /// </summary>
    /// <param name="bgmName">サウンド名.</param>
    /// <param name="fadein">フェードイン.</param>
    public static void PlayBGM(string bgmName, float fadein = 0)
    {
        if (self == null)
        {
            MakeMe();
        }

        self._PlayBGM(bgmName, fadein);
    }

    /// <summary>
    /// BGMの再生停止コルーチンです．
    /// </summary>
    /// <returns>The BGM.</returns>
    /// <param name="fadeout">フェードアウトの強さ.</param>
    public static IEnumerator FadeOutBGM(float fadeout=1)
    {
        if(self == null){
            Debug.Log("BGM isnt playing now.");
            yield break;
        }
        if (self.bgmClip == null)
        {
            Debug.Log("BGM isnt playing now.");
            yield break;
        }
        float delta = 0f;
        while (delta < fadeout)
        {
            // Volume falls linearly from 1 to 0 over fadeout seconds of scaled time, and a fadeout
            // of 0 or less stops the BGM at once.
            self.bgmSource.volume = 1f - (delta / fadeout);
            yield return null;
            delta += Time.deltaTime;
        }
        self.bgmSource.Stop();
        self.nowBGM = string.Empty;
    }

    private static void MakeMe()
    {
        GameObject go = new GameObject();
        go.name = "Sound";
        go.AddComponent<Sound2>();

        self=go.GetComponent<Sound2>();
        // Keeps the object, its BGM source and its child template across scene loads.
        DontDestroyOnLoad(go);
        self.bgmSource = go.AddComponent<AudioSource>();
        if (self.audioObj == null)
        {
            self.LoadPrefab();
        }
    }

    private void LoadPrefab()
    {
        //EditorピックアップはResouces/Soundにある音源のみです。
        audioObj = new GameObject();
        // The template is a live hidden object, not an asset; it never plays anything itself and
        // only serves as the source for Instantiate.
        audioObj.hideFlags = HideFlags.HideInHierarchy;
        audioObj.AddComponent<AudioSource>();
        audioObj.AddComponent<OneShotSrc2>();
        DontDestroyOnLoad(audioObj);
        audioObj.transform.SetParent(transform);

     }

    private void LoadSE(string seName)
    {
        if (!seList.ContainsKey(seName))
        {
            var clip = Resources.Load("Sounds/"+seName) as AudioClip;

            if (clip == null)
            {
                Debug.Log("cannot find se:" + seName);
                return;
            }
            seList.Add(seName, clip);
        }
    }

    private void _PlaySE(string seName, bool is3d, Vector3 pos,bool beyond)
    {

        LoadSE(seName);
        if (!seList.ContainsKey(seName)) { return; }
        //音源ゲームオブジェクト生成

        //3Dサウンドかどうかは引数ではいただけない事象
        GameObject obj = Instantiate(audioObj, pos, Quaternion.identity) as GameObject;
        // Clones are created without a parent, which lets DontDestroyOnLoad apply to them.
        obj.hideFlags = HideFlags.HideInHierarchy;
        if (beyond)
        {
            DontDestroyOnLoad(obj);
        }
        obj.GetComponent<OneShotSrc2>().PlaySE(seList[seName], is3d);
        
    }

    private void _PlaySE(AudioClip clip, bool is3d, Vector3 pos,bool beyond)
    {

        var obj = Instantiate(audioObj, pos, Quaternion.identity) as GameObject;
        if (beyond)
        {
            DontDestroyOnLoad(obj);
        }
        obj.hideFlags = HideFlags.HideInHierarchy;
        obj.GetComponent<OneShotSrc2>().PlaySE(clip, is3d);

    }

    private void _PlayBGM(string bgmName, float fadein)
    {
        if(nowBGM == bgmName){
            //同名は適用しない
            return;
        }

        // Set before the load, so a name that failed to load is still skipped when requested
        // again.
        nowBGM = bgmName;
        if(bgmClip!=null){
            bgmSource.Stop();
        }
        bgmClip = Resources.Load("Sounds/BGM/" + bgmName) as AudioClip;
        if (bgmClip == null)
        {
            Debug.Log("cannot find BGM:" + bgmName);
            return;
        }

        bgmSource.loop = true;
        bgmSource.clip = bgmClip;
        // Only an exact 0 plays at full volume straight away; any other value goes through
        // FadeInBGM.
        if (fadein == 0)
        {
            bgmSource.volume = 1f;
            bgmSource.Play();
            
        }
        else
        {
            StartCoroutine(FadeInBGM(fadein));
        }
    }

    private IEnumerator FadeInBGM(float fadein)
    {

        bgmSource.volume = 0f;
        bgmSource.Play();
        float delta = 0f;
        while (delta < fadein)
        {
            // Ramps linearly over fadein seconds of scaled time, so fadein 2 gives half volume
            // after 1 s, and the final line snaps the volume to 1.
            bgmSource.volume = delta / fadein;
            yield return null;
            delta += Time.deltaTime;
        }
        bgmSource.volume = 1f;
    }
}
