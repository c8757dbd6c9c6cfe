/*
 * Fetches an asset bundle by file name from a fixed base address through Unity's cache, as version
 * 1, and keeps it until AssetEnd. Wait for the coroutine to finish before reading
 * AssetBundleCache. Unload(false) releases the bundle but keeps assets already loaded from it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AssetBundleManager : MonoBehaviour
{
    private AssetBundle assetBundleCache;

	public AssetBundle AssetBundleCache
	{
		get
		{
			return this.assetBundleCache;
		}
	}

	public void AssetEnd()
	{
		assetBundleCache.Unload(false);
	}

 


    public IEnumerator LoadAssetBundleCoroutine(string fileName)
    {

        string url = string.Empty;
        url = "http://assets.example/beyond/res/" + fileName;
		
		WWW www = WWW.LoadFromCacheOrDownload(url, 1);	

        // Polls once per frame until the download has finished.
        while (!www.isDone)
        {
            yield return null;
        }

		assetBundleCache = www.assetBundle;

        www.Dispose();



	
	}

}
