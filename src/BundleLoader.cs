using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// Static cache of loaded bundles, keyed by type and by path hash code. Per-path request counts let
/// a bundle shared by several loads unload only when the last one releases it. The instance fields
/// hold the result of one async asset load.
/// </summary>
public class BundleLoader
{
	public static OnBundleLoadEvent OnBundleLoadingStarted;
	public static OnBundleLoadUpdate OnBundleLoadProgressUpdated;
	public static OnBundleLoadEvent OnBundleLoadingCompleted;

	public static Dictionary<BundleType, Dictionary<int, AssetBundle>> assetBundles = new Dictionary<BundleType, Dictionary<int, AssetBundle>>();
	public static Dictionary<int, int> assetBundleLoadRequests = new Dictionary<int, int>();
	/// <summary>
	/// Number of LoadAssetBundles runs in progress. LoadAssetFromBundles keeps waiting while this
	/// is above zero.
	/// </summary>
	private static int loadingCount = 0;

	private const string streamingAssets = "StreamingAssets";
	private const string assetFolder = "Android";
	public const string masterBundleFileName = "Master.unity3d";

	public UnityEngine.Object asset;
	public Transform assetTransform;
	public static IEnumerator LoadAssetBundles(string folder,  List<string> listOfAssetBundles, BundleType bundleType)
	{
		return LoadAssetBundles(folder, listOfAssetBundles, bundleType, OnBundleLoadingStarted,  OnBundleLoadProgressUpdated,  OnBundleLoadingCompleted);
	}

	public static IEnumerator LoadAssetBundles(string folder,  List<string> listOfAssetBundles, BundleType bundleType, Delegate loadingStartedDelegate, Delegate loadingProgressDelegate, Delegate loadingCompleteDelegate)
	{
		if(listOfAssetBundles != null)
		{
			loadingCount++;		//if we're loading anything, we're loading something.

			//clear the cache if there's a new version.
			if(StaticDataManager.clientAppVersion.versionCode != AccountManager.Instance.AssetBundleVersion)
			{
				// This runs before any download, so bundles cached under the previous version code
				// are cleared before new ones are fetched.
				AccountManager.Instance.OnNewVersionFirstRun(AccountManager.Instance.AssetBundleVersion, StaticDataManager.clientAppVersion.versionCode);
				Debug.Log(string.Format("Clearing the asset bundle cache, because binary version is {0} and last cache version is {1}", StaticDataManager.clientAppVersion.versionCode, AccountManager.Instance.AssetBundleVersion));
				Caching.CleanCache();
			}

			if (assetBundles == null)
				assetBundles = new Dictionary<BundleType, Dictionary<int, AssetBundle>>();

			//trigger the determinate bundle loader.
			if (loadingStartedDelegate != null)
				loadingStartedDelegate.DynamicInvoke(listOfAssetBundles, bundleType);

			// These are floats so the progress ratio is not integer division. While the second of
			// 4 bundles is half done, (1 + 0.5) / 4 = 0.375.
			float bundlesLoaded = 0;
			float bundleCount = listOfAssetBundles.Count;
			foreach (string path in listOfAssetBundles) 
			{
				BundleType thisType = bundleType;
				string filename = Path.GetFileName(path); //converts folder/file.unity3d to just file.unity3d
				//Master gets special treatment because it's on the root level.
				if(filename != Path.GetFileName(masterBundleFileName))
				{
					//add folder for the rest of the files.
					filename = folder + "/" + filename;
				}
				else
				{
					// The master bundle is always filed under BundleType.Master, whatever type was
					// requested.
					thisType = BundleType.Master;
				}

				//add .unity3d if it's not there - for the equipment folders.
				if(! filename.EndsWith(".unity3d", StringComparison.InvariantCultureIgnoreCase))
				{
					filename += ".unity3d";
				}

				if (!assetBundles.ContainsKey(thisType))
					assetBundles[thisType] = new Dictionary<int, AssetBundle>();
				
				string filePath = Application.streamingAssetsPath + "/" +assetFolder + "/" + filename;
				Debug.Log("Attempting to load: " + filePath);

				// Keyed by the hash of the path as passed in, not the resolved file path.
				// IsAssetBundleLoaded and DumpAssetBundle must be given the same string. Paths
				// with equal hash codes share one entry.
				int pathHashCode = path.GetHashCode();
				// A request is counted even when the bundle is already cached.
				if(assetBundleLoadRequests.ContainsKey(pathHashCode))
					assetBundleLoadRequests[pathHashCode]++;
				else
					assetBundleLoadRequests[pathHashCode] = 1;

				if(!assetBundles[thisType].ContainsKey(pathHashCode))
				{
					WWW www = null;

					//extremely rare occurrence - but we need to handle IO errors.
					try
					{
						// The app version code is the cache version, so a new build downloads
						// fresh copies.
						www = WWW.LoadFromCacheOrDownload(filePath, StaticDataManager.clientAppVersion.versionCode);
					}
					catch (Exception)	{ }

					while(www != null && ! www.isDone)
					{
						if (loadingProgressDelegate != null)
							loadingProgressDelegate.DynamicInvoke(((bundlesLoaded + www.progress)/bundleCount));

						yield return null;
					}

					//extremely rare occurrence ... but it happens.  server down, etc.  need to handle exceptions.
					try
					{
						// If the request failed, nothing is stored, yet the bundle is still
						// counted below as loaded.
						AssetBundle assetBundle = www.assetBundle;
						if(assetBundle != null)
						{
							// Keeps the bundle alive across scene loads until it is dumped.
							GameObject.DontDestroyOnLoad(assetBundle);
							assetBundles[thisType][pathHashCode] = assetBundle;
						}
					}
					catch (Exception) {	}

					if (www != null)
						www.Dispose();

				}

				// Counted for cached and failed bundles too, so progress always ends at 1.
				bundlesLoaded++;

				//trigger the determinate bundle loader.
				if (loadingProgressDelegate != null)
					loadingProgressDelegate.DynamicInvoke(((bundlesLoaded)/bundleCount));
			}
			
			loadingCount--;
		}

		// This and the completion delegate run even for a null list, which is passed through as
		// null.
		AccountManager.Instance.UpdateAssetBundleVersion();
		
		//trigger the determinate bundle loader.
		if (loadingCompleteDelegate != null)
			loadingCompleteDelegate.DynamicInvoke(listOfAssetBundles, bundleType);
		
		yield break;
	}

	// The loads run as coroutines on objects a relaunch destroys: one cut off there would leave the
	// count up, and every later LoadAssetFromBundles would wait on it for ever.
	public static void OnRelaunch()
	{
		loadingCount = 0;
	}

	//need to dump *all* bundles for a level when exiting the game.
	public static void DumpAssetBundles(params BundleType [] bundleTypes)
	{
		foreach(BundleType bundleType in bundleTypes)
		if(assetBundles != null && assetBundles.ContainsKey(bundleType))
		{
			foreach( KeyValuePair<int, AssetBundle> bundlePair in assetBundles[bundleType])
			{
				// Unload(true) also destroys objects already loaded from the bundle. Request
				// counts for these paths are dropped however many remain.
				bundlePair.Value.Unload(true);

				//remove bundle requests for items in this list.
				if(assetBundleLoadRequests.ContainsKey(bundlePair.Key))
					assetBundleLoadRequests.Remove(bundlePair.Key);
			}

			assetBundles[bundleType].Clear();
		}
	}
	
	public static bool IsAssetBundleLoaded(string path)
	{
		return IsAssetBundleLoaded(path.GetHashCode());
	}
	public static bool IsAssetBundleLoaded(int pathHashCode)
	{
		// Types 0 to 3 only, so a bundle stored under Master is never matched.
		for(int i=0; i < 4 /*4 is equal to BundleType.Master*/; i++)
		{
			BundleType bundleType = (BundleType)i;
			if(assetBundles != null && assetBundles.ContainsKey(bundleType) && assetBundles[bundleType].ContainsKey(pathHashCode))
				return true;
		}

		return false;
	}

	public static void DumpAssetBundle(string path)
	{
		DumpAssetBundle(path.GetHashCode());
	}

	public static void DumpAssetBundle(int pathHashCode)
	{
		for(int i=0; i < 4 /*4 is equal to BundleType.Master*/; i++)
		{
			BundleType bundleType = (BundleType)i;
			if(assetBundles != null && assetBundles.ContainsKey(bundleType) && assetBundles[bundleType].ContainsKey(pathHashCode))
			{
				//only unload once the last request for the bundle is released.
				if(!assetBundleLoadRequests.ContainsKey(pathHashCode) || assetBundleLoadRequests[pathHashCode] <= 1) 
				{
				assetBundles[bundleType][pathHashCode].Unload(true);
				assetBundles[bundleType].Remove(pathHashCode);
					assetBundleLoadRequests.Remove(pathHashCode);
				}
				else
				{
					//just decrement the load requests.
					assetBundleLoadRequests[pathHashCode]--;
				}
			}
		}
	}

	protected static AssetBundle FindBundleForAsset(string objName)
	{
		// The first bundle containing the name wins, in dictionary order. Null entries are logged
		// and skipped.
		foreach(Dictionary<int, AssetBundle> bundleDictionary in assetBundles.Values)
		{
			foreach(AssetBundle bundle in bundleDictionary.Values)
			{
				if(bundle == null)
				{
					Debug.LogError("Found null value in list of loaded bundles...");
				}
				else if(bundle.Contains(objName))
				{
					return bundle;
				}
			}
		}
		return null;
	}
	public static T LoadAssetFromBundlesSync<T>(string objName) where T : UnityEngine.Object
	{
		AssetBundle bundle = FindBundleForAsset(objName);
		
		if(bundle != null)
		{
				UnityEngine.Object [] assets = bundle.LoadAssetWithSubAssets(objName);
				for(int i=0;i<assets.Length;i++)
				{
					// Returns the first sub-asset of type T, or null if there is none or no bundle
					// has the name.
					if(assets[i] != null && assets[i] is T)
					{
						return assets[i] as T;
					}
				}
		}
		return null;
	}


	public IEnumerator LoadAssetFromBundles(string objName, float waitForBundleTimeOut = 0.1f)
	{
		// Only the transform is cleared. If nothing is found, asset keeps its previous value.
		assetTransform = null;

	    AssetBundleRequest asr = null;
		AssetBundle bundle = FindBundleForAsset (objName);
		
		if ( bundle == null)
		{
			bool bundleWasLoading = false;
			// With the default 0.1, the wait gives up after about 0.1 s without loading. Any frame
			// with a load in progress resets the timer. The search is retried only after a load
			// seen during the wait has finished.
			float timer = waitForBundleTimeOut;
			while(timer > 0)
			{
				//its possible the bundle will load after we go to set the weapon so we wait a bit
				yield return null;
				timer -= Time.deltaTime;
				
				//if something is actively loading, reset the timer
				if( loadingCount > 0 )
				{
                    bundleWasLoading = true;
					timer = waitForBundleTimeOut;
				}
				//once loading has finished, look for the bundle again
				else if(bundleWasLoading)
				{
					bundleWasLoading = false;
					bundle = FindBundleForAsset(objName);
					if(bundle != null)
					{
						break;
					}
				}
			}
		}
		
		if(bundle != null)
		{
			
            asr = bundle.LoadAssetWithSubAssetsAsync(objName);
		}


		if(asr != null)
		{
			yield return asr;

			// Only a GameObject result yields a transform.
			asset = asr.asset;

			if(asset is GameObject)
			{
				assetTransform = (asset as GameObject).GetComponent<Transform>();
			}
			else
			{
				assetTransform = null;
			}
		}
		else
		{
			Debug.LogError(string.Format("LoadAssetFromBundles {0} not found in a bundle or bundle returned null.",objName));
		}
	}


}
