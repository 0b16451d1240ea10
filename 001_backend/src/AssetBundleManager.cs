/*
 * Downloads asset bundles through Unity's cache, keeps each loaded bundle by BundleId, and loads
 * assets from those bundles or from Resources with reference counting. Callers queue ids with
 * AddBundleToDownloadQueue and then run DownloadBundlesInQueue, which downloads them one after
 * another through DownloadBundle into assetBundlesLookup. LoadAssetFromBundle and LoadAssetByName
 * hand out objects, reusing an object already handed out under the same asset name; UnloadAsset
 * lowers its count, and the next fresh load unloads objects whose count has reached zero. The
 * IsDownloadingBundle and IsLoadingAsset flags keep it to one download and one asset load at a
 * time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class AssetBundleManager : MonoBehaviour
{
	/// <summary>
	/// Set in Awake and cleared in OnDestroy, so it is null before the component wakes and after it
	/// is destroyed.
	/// </summary>
	public static AssetBundleManager Instance;
    /// <summary>
    /// Identifies a bundle by URL and version; two ids are equal only when both match, and that
    /// same pair is what IsBundleCached and DownloadBundle pass to Unity's cache.
    /// </summary>
    public struct BundleId
    {
        public readonly string url;
        public readonly int version;

        public BundleId( string _url, int _version)
        {
            url = _url;
            version = _version;
        }

        /// <summary>
        /// Stands for assets taken from Resources instead of a downloaded bundle;
        /// GetBundleIdFromAssetName returns it when no loaded bundle has the asset.
        /// </summary>
        public static readonly BundleId LOCAL_BUNDLE_ID = new BundleId("local", 0);

        public override string ToString() {
            // Plain concatenation: url "local" and version 0 give "local0".
            return url + version;
        }

        public override bool Equals(object obj) {
            return obj is BundleId && this == (BundleId) obj;
        }

        public override int GetHashCode() {
            return url.GetHashCode() ^ version.GetHashCode();
        }

        public static bool operator ==(BundleId x, BundleId y) {
            return x.url == y.url && x.version == y.version;
        }

        public static bool operator !=(BundleId x, BundleId y) {
            return !(x == y);
        }
    }

    /// <summary>
    /// The download in progress; DownloadBundle sets and clears it, and UpdateProgressRoutine reads
    /// it each frame and stops once it is null.
    /// </summary>
    private WWW www;
    private readonly Dictionary<BundleId, AssetBundle> assetBundlesLookup = new Dictionary<BundleId, AssetBundle>();
    /// <summary>
    /// Counts, per asset name, how often LoadAssetFromBundle handed an object out without
    /// UnloadAsset giving it back.
    /// </summary>
    private readonly ReferenceCounter referenceCounter = new ReferenceCounter();

    public bool FinishedDownloadingAllBundles {
        // IsDownloadingBundle is checked too, because a bundle stays in the queue until its
        // download has finished.
        get { return !IsDownloadingBundle && BundlesInDownloadQueue == 0; }
    }

    public bool IsDownloadingBundle { get; private set; }
    private readonly List<BundleId> downloadQueue = new List<BundleId>();
    public bool IsLoadingAsset { get; private set; }

	public int BundlesInDownloadQueue {
        get { return downloadQueue.Count; }
    }
	

    private void Awake()
    {
		Instance = this;
    }
	
    /// <summary>
    /// Unload(false) frees each bundle's own data but leaves objects already loaded from it; the
    /// lookups are then emptied so nothing refers to the released bundles.
    /// </summary>
    private void OnDestroy() {
        foreach(var asset in assetBundlesLookup) {
            asset.Value.Unload(false);
        }
        assetBundlesLookup.Clear();
        downloadQueue.Clear();
        referenceCounter.Clear();

        Instance = null;
    }

    public bool HasAssetBundle(BundleId bundleId) {
        return assetBundlesLookup.ContainsKey(bundleId);
    }

    public AssetBundle GetAssetBundle(BundleId bundleId) {
        // The dictionary indexer throws KeyNotFoundException for an id never downloaded or already
        // unloaded, so check HasAssetBundle first.
        var assetBundle = assetBundlesLookup[bundleId];
        return assetBundle;
    }

    public bool IsBundleCached(BundleId bundleId) {
        return Caching.IsVersionCached(bundleId.url, bundleId.version);
    }

    public void AddBundleToDownloadQueue(BundleId bundleId) {
        downloadQueue.Add(bundleId);
    }

    public int CountUncachedBundlesInDownloadQueue() {
        var uncachedBundlesCount = 0;

        foreach (var bundleId in downloadQueue) {
            if (!IsBundleCached(bundleId)) {
                uncachedBundlesCount++;
            }
        }

        return uncachedBundlesCount;
    }

    public void DownloadBundlesInQueue(UnityAction<float> currentDownloadProgress, UnityAction<BundleId> onStartBundleDownload, UnityAction<BundleId> onBundleDownloaded) {
        StartCoroutine(DownloadBundlesInQueueRoutine(currentDownloadProgress, onStartBundleDownload, onBundleDownloaded));
    }

    /// <summary>
    /// Takes the head of the queue each time round and starts its download. DownloadBundle sets
    /// IsDownloadingBundle before its first yield, so the inner loop then waits in one-second steps
    /// until that download ends. The head is removed by the completion callback or, on an error, by
    /// DownloadBundle itself, which moves the loop on.
    /// </summary>
    IEnumerator DownloadBundlesInQueueRoutine(UnityAction<float> currentDownloadProgress, UnityAction<BundleId> onStartBundleDownload, UnityAction<BundleId> onBundleDownloaded) {
        while (downloadQueue.Count > 0) {
            while (IsDownloadingBundle) {
                yield return new WaitForSeconds(1);
            }

            // Checked again after waiting, since the queue may have emptied meanwhile.
            if (downloadQueue.Count < 1) {
                break;
            }

			var bundle = downloadQueue[0];

            onStartBundleDownload(bundle);
            StartCoroutine(DownloadBundle(bundle, currentDownloadProgress, bundleId => {
               onBundleDownloaded(bundleId);
               downloadQueue.Remove(bundleId);
            }));
        }
    }

    /// <summary>
    /// Holds IsDownloadingBundle for its whole run, waits until Unity's cache is ready, then loads
    /// from the cache or downloads for this URL and version while UpdateProgressRoutine reports
    /// progress.
    /// </summary>
    public IEnumerator DownloadBundle(BundleId bundleId, UnityAction<float> downloadProgress, UnityAction<BundleId> onBundleDownloaded) {
        IsDownloadingBundle = true;

        while (!Caching.ready) {
            yield return null;
        }

        www = WWW.LoadFromCacheOrDownload(bundleId.url, bundleId.version);

        StartCoroutine(UpdateProgressRoutine(downloadProgress));

        yield return www;

        // The progress coroutine stops once www is set back to null below, which can come before
        // it sees the end, so the end is reported here.
        downloadProgress(www.progress);

        // The id leaves the queue and the flag is cleared before the exception, so the queue
        // routine does not wait on this bundle forever.
        if (www.error != null) {
            var error = www.error;
            www.Dispose();
            www = null;
            downloadQueue.Remove(bundleId);
            IsDownloadingBundle = false;
			throw new Exception("WWW download:" + error);
        }

        // Add throws if this id is already stored, so a bundle must be unloaded before it is
        // downloaded again.
        assetBundlesLookup.Add(bundleId, www.assetBundle);

        // Runs while IsDownloadingBundle is still set, so the queue routine's callback removes the
        // id before the next download can start.
        onBundleDownloaded(bundleId);

        www.Dispose();
        www = null;

        IsDownloadingBundle = false;
    }

    /// <summary>
    /// Reports progress once per frame until it reaches 1, then once more; it ends early once www
    /// is cleared, and at once if started with no download.
    /// </summary>
    IEnumerator UpdateProgressRoutine(UnityAction<float> updateProgress) {
        if (www == null) yield break;

        while (www.progress < 1) {
            updateProgress(www.progress);
            yield return null;
            if (www == null) yield break;
        }

        updateProgress(www.progress);
    }

    /// <summary>
    /// With allObjects true Unity also destroys objects loaded from the bundle; with false they
    /// stay. Throws if the id is not loaded.
    /// </summary>
    public void Unload(BundleId bundleId, bool allObjects) {
        var bundle = assetBundlesLookup[bundleId];
        bundle.Unload(allObjects);
        assetBundlesLookup.Remove(bundleId);
    }

    /// <summary>
    /// Returns the first loaded bundle, in dictionary order, that contains the name.
    /// </summary>
    public BundleId GetBundleIdFromAssetName(string assetName) {
        foreach (var assetBundle in assetBundlesLookup) {
            if (assetBundle.Value.Contains(assetName)) {
                return assetBundle.Key;
            }
        }

        return BundleId.LOCAL_BUNDLE_ID;
    }

    /// <summary>
    /// Waits until no other load runs. A name whose count is above zero gets the object already
    /// held, with no loading. Otherwise the asset comes from Resources for the local id or
    /// asynchronously from the bundle, is counted once and passed to the callback, and then objects
    /// whose count has fallen to zero are released.
    /// </summary>
    public IEnumerator LoadAssetFromBundle<T>(BundleId bundleId, string assetName, UnityAction<T> onObjectLoaded) where T : UnityEngine.Object {
        while (IsLoadingAsset) {
            yield return null;
        }

        IsLoadingAsset = true;

        // if already referenced object, then return it and do not reload
        if (referenceCounter.HasReference(assetName)) {
            var assetObject = referenceCounter.GetObjectAndIncreaseReference(assetName);

            onObjectLoaded((T) assetObject);

            IsLoadingAsset = false;

            yield break;
        }

        T obj;

        if (bundleId == BundleId.LOCAL_BUNDLE_ID) {
            obj = Resources.Load<T>(assetName);
        } else {
            var bundle = GetAssetBundle(bundleId);
            var request = bundle.LoadAssetAsync(assetName, typeof(T));

            yield return request;

            // The as cast turns an asset of another type into null, which the next check reports
            // as not found.
            obj = request.asset as T;
        }

        if (obj == null) {
            IsLoadingAsset = false;
            throw new Exception("Asset not found: " + assetName);
        }

        referenceCounter.AddNewReference(assetName, obj);

        onObjectLoaded(obj);

        // unload unreferenced assets on every load
        foreach (var asset in referenceCounter.UnreferemcedAssets()) {
            Resources.UnloadAsset(asset);
        }
        // Runs only after the loop has read UnreferemcedAssets to the end, since it writes to the
        // map that loop reads lazily; an asset just loaded here has count 1 and is not released.
        referenceCounter.ClearUnreferencedAssets();

        IsLoadingAsset = false;
    }

    /// <summary>
    /// Finds the bundle among those loaded, falling back to Resources, then runs
    /// LoadAssetFromBundle as a nested coroutine.
    /// </summary>
    public IEnumerator LoadAssetByName<T>(string assetName, UnityAction<T> onObjectLoaded) where T : UnityEngine.Object {
        var bundleId = GetBundleIdFromAssetName(assetName);

        yield return LoadAssetFromBundle<T>(bundleId, assetName, onObjectLoaded);
    }

    /// <summary>
    /// Only decrements the count. The object is found by its instance id, so it must have been handed out
    /// by this manager.
    /// </summary>
    public void UnloadAsset(UnityEngine.Object obj) {
        referenceCounter.RemoveReference(obj);
    }

    /// <summary>
    /// Keeps three maps: count per asset name, loaded object's instance id to asset name, and asset name
    /// to object. The second map lets RemoveReference work from the object alone.
    /// </summary>
    private class ReferenceCounter
    {
        private readonly Dictionary<string, int> referenceCount = new Dictionary<string, int>();
        private readonly Dictionary<int, string> assetNameLookup = new Dictionary<int, string>();
        private readonly Dictionary<string, UnityEngine.Object> assetObjectLookup = new Dictionary<string, UnityEngine.Object>();

        public void Clear() {
            referenceCount.Clear();
            assetNameLookup.Clear();
            assetObjectLookup.Clear();
        }

        public bool HasReference(string assetName) {
            // A name whose count has dropped to zero counts as absent, so the next load fetches
            // the asset again.
            return referenceCount.ContainsKey(assetName) && referenceCount[assetName] > 0;
        }

        public bool HasReference(UnityEngine.Object assetObject) {
            return assetNameLookup.ContainsKey(assetObject.GetInstanceID());
        }

        public UnityEngine.Object GetObjectAndIncreaseReference(string assetName) {
            var assetObject = assetObjectLookup[assetName];
            // Throws if the name was never added; the only caller checks HasReference first.
            referenceCount[assetName] += 1;

            return assetObject;
        }

        public void AddNewReference(string assetName, UnityEngine.Object assetObject) {
            // Starts at 1 and overwrites any older entry for this name, including one left at
            // zero.
            referenceCount[assetName] = 1;
            // Keyed by the loaded object's instance id, so loaded objects that share a name stay
            // apart.
            assetNameLookup[assetObject.GetInstanceID()] = assetName;
            assetObjectLookup[assetName] = assetObject;
        }

        public int RemoveReference(UnityEngine.Object assetObject) {
            // Throws KeyNotFoundException for an object this counter never recorded.
            var assetName = assetNameLookup[assetObject.GetInstanceID()];
            referenceCount[assetName] -= 1;

            return referenceCount[assetName];
        }

        /// <summary>
        /// Yields the objects whose count is zero or less.
        /// </summary>
        public IEnumerable<UnityEngine.Object> UnreferemcedAssets() {
			foreach(var asset in assetObjectLookup) {
				if (referenceCount[asset.Key] <= 0) {
                    yield return asset.Value;
                }
			}
        }

        /// <summary>
        /// Sets the object to null for counts of exactly zero but keeps the name's key.
        /// </summary>
        public void ClearUnreferencedAssets() {
            foreach (var asset in referenceCount) {
                if (asset.Value == 0) {
                    assetObjectLookup[asset.Key] = null;
                }
            }
        }
    }
}
