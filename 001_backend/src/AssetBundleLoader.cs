/*
 * Downloads the asset bundles listed in the global data and reports progress.
 * WaitForCacheAndStartDownload polls once per frame until Unity's cache is ready, then
 * StartAssetBundleDownload queues one bundle per entry with its Android master URL and master
 * version and starts AssetBundleManager's download of the queue. Progress drives the loading bar.
 * ShowLoadingDialog records how many queued bundles are still uncached, and each finished bundle
 * updates the count text against that total.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class AssetBundleLoader : MonoBehaviour
{
    public static AssetBundleLoader Instance = null;

    public SimpleLoadingBar LoadingBar;
    public Text LoaingText;
    public RectTransform LoadingDialog;

	/// <summary>
	/// When set, every cached bundle is deleted before queuing, so all of them count as uncached
	/// and download again.
	/// </summary>
	public bool cleanCache = false;

    /// <summary>
    /// Snapshot set by ShowLoadingDialog, and UpdateLoaderText counts progress against it.
    /// </summary>
    int totalBundlesToDownload = 0;


    void Awake()
    {
        Instance = this;
    }

    void OnDestroy()
    {
        Instance = null;
    }

    public void WaitForCacheAndStartDownload()
    {
        StartCoroutine(WaitForCacheAndStartAssetBundleDownloadRoutine());
    }

    IEnumerator WaitForCacheAndStartAssetBundleDownloadRoutine()
    {
        while( !Caching.ready )
        {
            yield return null;
        }

        StartAssetBundleDownload();
    }

    public void StartAssetBundleDownload()
    {
        Debug.Log("AssetBundle: start downloading asset bundles...");

		if( cleanCache )
		{
			Caching.CleanCache();
		}

        // With no bundle list nothing is queued or downloaded, and the loading bar is left as it
        // is.
        if (backend.GlobalDataManager.Data.AssetBundles == null)
            return;
        
        foreach (var data in backend.GlobalDataManager.Data.AssetBundles)
        {
            string url = data.url_master_android;
            int version = data.version_master;
            AssetBundleManager.BundleId bundle = new AssetBundleManager.BundleId(url, version);

            AssetBundleManager.Instance.AddBundleToDownloadQueue(bundle);
        }

        Debug.Log("AssetBundle: total number of bundles: " + AssetBundleManager.Instance.BundlesInDownloadQueue);
        Debug.Log("AssetBundle: number of uncached bundles: " + AssetBundleManager.Instance.CountUncachedBundlesInDownloadQueue());

        AssetBundleManager.Instance.DownloadBundlesInQueue((progress) => 
        {
            LoadingBar.progress = progress;
        },
        (bundle) =>
        {
            Debug.Log("AssetBundle: start download bundle: " + bundle);
        },
        (bundle) =>
        {
            Debug.Log("AssetBundle: finished download bundle: " + bundle);
            // The text is refreshed only while the dialog is showing, and the dialog closes once
            // no queued bundle remains uncached.
            if (LoadingDialog.gameObject.activeInHierarchy)
            {
                UpdateLoaderText();
                LoadingDialog.gameObject.SetActive(AssetBundleManager.Instance.CountUncachedBundlesInDownloadQueue() > 0);
            }
        });
        
    }

    public void ShowLoadingDialog()
    {
        totalBundlesToDownload = AssetBundleManager.Instance.CountUncachedBundlesInDownloadQueue();
        LoadingDialog.gameObject.SetActive(totalBundlesToDownload > 0);
        UpdateLoaderText();
    }

    private void UpdateLoaderText()
    {
        // Example: a total of 5 with 2 still uncached gives the text 3/5.
        int numberOfBundlesDownloaded = totalBundlesToDownload - AssetBundleManager.Instance.CountUncachedBundlesInDownloadQueue();
        LoaingText.text = string.Format("{0}/{1}", numberOfBundlesDownloaded, totalBundlesToDownload);
    }
}
