/*
 * Queues asset bundle load and unload requests by asset type and works through each queue in
 * order, on a coroutine hosted by AccountManager. LoadAsset and UnloadAsset build a request,
 * append it to the static queue for its type, and start ProcessAsyncAssetRequests only when that
 * queue was empty. The processor keeps each request at the head of the queue while it works on it,
 * so a non-empty queue means a coroutine is already draining it. A load fetches the bundle and
 * then pulls the named asset out of it. An unload dumps the bundle and clears the asset on the
 * matching load request.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AsyncAssetRequest
{
	protected enum AssetRequestType
	{
		Load,
		Unload,
	};
	/// <summary>
	/// Set only by LoadAsset or UnloadAsset, and it picks which branch the processor takes.
	/// </summary>
	AssetRequestType requestType;
	protected AssetRequestType RequestType
	{
		get { return requestType; }
	}

	protected string assetBundleFolder;
	protected string assetBundle;
	protected BundleType bundleType;
	protected string assetPath;
	protected string assetPathExtension;
	protected MonoBehaviour callbackBehaviour;
	protected AsyncAssetRequestCompleted completedCallback;
	/// <summary>
	/// For an unload, this is the load request whose bundle and asset it releases; it stays null
	/// for loads.
	/// </summary>
	protected AsyncAssetRequest loadingRequest;

	/// <summary>
	/// Set by the processor before the callback runs, so callers can poll it or read it inside the
	/// callback.
	/// </summary>
	protected bool isFinished = false;
	public bool IsFinished
	{
		get { return isFinished; }
	}

	public System.Type assetType;
	public UnityEngine.Object asset;

	/// <summary>
	/// One FIFO queue per requested asset type. Requests of different types run on separate
	/// coroutines and can interleave, but within one type they finish in enqueue order.
	/// </summary>
	static protected Dictionary<System.Type, Queue<AsyncAssetRequest>> activeRequests = new Dictionary<Type, Queue<AsyncAssetRequest>>();

	// The queues are drained on AccountManager, which a relaunch destroys: a request it left at a
	// head would hold up every later one of its type.
	public static void OnRelaunch()
	{
		activeRequests.Clear();
	}

	/// <summary>
	/// Outside subclasses, requests come only from LoadAsset and UnloadAsset.
	/// </summary>
	protected AsyncAssetRequest()
	{

	}

	/// <summary>
	/// Returns null without queueing when AccountManager has no instance, because that object hosts
	/// the coroutine. T only sets assetType, which picks the queue; the asset is later found by the
	/// file-name part of _assetPath plus _assetPathExtension.
	/// </summary>
	public static AsyncAssetRequest LoadAsset<T>(string _assetBundle,
												 string _assetBundleFolder,
												 BundleType _bundleType,
												 string _assetPath,
												 string _assetPathExtension,
												 MonoBehaviour _callbackBehaviour = null,
												 AsyncAssetRequestCompleted _completedCallback = null)
	{
		// don't queue in requests if the account manager isn't valid
		if( AccountManager.Instance == null )
		{
			return null;
		}

		AsyncAssetRequest request = new AsyncAssetRequest();

		request.requestType = AssetRequestType.Load;
		request.assetBundle = _assetBundle;
		request.assetBundleFolder = _assetBundleFolder;
		request.bundleType = _bundleType;
		request.assetPath = _assetPath;
		request.assetPathExtension = _assetPathExtension;
		request.assetType = typeof(T);
		request.callbackBehaviour = _callbackBehaviour;
		request.completedCallback = _completedCallback;

		if (activeRequests == null)
		{
			activeRequests = new Dictionary<Type, Queue<AsyncAssetRequest>>();
		}
		if (!activeRequests.ContainsKey(request.assetType) || activeRequests[request.assetType] == null)
		{
			activeRequests[request.assetType] = new Queue<AsyncAssetRequest>();
		}
		activeRequests[request.assetType].Enqueue(request);
		// A count of 1 means the queue was empty, so no coroutine is draining this type; otherwise
		// the running one will reach this request.
		if (activeRequests[request.assetType].Count == 1)
		{
			AccountManager.Instance.StartCoroutine(AsyncAssetRequest.ProcessAsyncAssetRequests(request.assetType));
		}

		return request;
	}

	/// <summary>
	/// Copies bundle and path data from the load request and takes its assetType. The unload
	/// therefore joins the same queue and runs only after every earlier request of that type,
	/// including the load itself if it is still pending.
	/// </summary>
	public static AsyncAssetRequest UnloadAsset(AsyncAssetRequest _loadingRequest,
												MonoBehaviour _callbackBehaviour = null,
												AsyncAssetRequestCompleted _completedCallback = null)
	{
		// don't queue in requests if the account manager isn't valid
		if (AccountManager.Instance == null)
		{
			return null;
		}

		AsyncAssetRequest request = new AsyncAssetRequest();

		request.requestType = AssetRequestType.Unload;
		request.loadingRequest = _loadingRequest;
		request.assetBundle = request.loadingRequest.assetBundle;
		request.assetBundleFolder = request.loadingRequest.assetBundleFolder;
		request.bundleType = request.loadingRequest.bundleType;
		request.assetPath = request.loadingRequest.assetPath;
		request.assetPathExtension = request.loadingRequest.assetPathExtension;
		request.assetType = request.loadingRequest.assetType;
		request.callbackBehaviour = _callbackBehaviour;
		request.completedCallback = _completedCallback;

		if (activeRequests == null)
		{
			activeRequests = new Dictionary<Type, Queue<AsyncAssetRequest>>();
		}
		if (!activeRequests.ContainsKey(request.assetType) || activeRequests[request.assetType] == null)
		{
			activeRequests[request.assetType] = new Queue<AsyncAssetRequest>();
		}
		activeRequests[request.assetType].Enqueue(request);
		if (activeRequests[request.assetType].Count == 1)
		{
			AccountManager.Instance.StartCoroutine(AsyncAssetRequest.ProcessAsyncAssetRequests(request.assetType));
		}

		return request;
	}

	/// <summary>
	/// The head request is removed only after it is handled, which keeps the Count == 1 check in
	/// the enqueue methods valid while work is in flight.
	/// </summary>
	public static IEnumerator ProcessAsyncAssetRequests(System.Type assetType)
	{
		while (activeRequests[assetType].Count > 0)
		{
			AsyncAssetRequest currentRequest = activeRequests[assetType].Peek();

			if (currentRequest.requestType == AssetRequestType.Load)
			{
				List<string> bundles = new List<string>();
				bundles.Add(currentRequest.assetBundle);

				// regular assets are loaded from the resources/assets subfolder, but levels/stats are loaded from their own location
				yield return AccountManager.Instance.StartCoroutine(BundleLoader.LoadAssetBundles(currentRequest.assetBundleFolder,
																								   bundles,
																								   currentRequest.bundleType));

				// Finds the last '/' or '\\' to strip folder names: assetPath
				// "Items/Weapons/Sword" with extension ".prefab" gives "Sword.prefab", and a path
				// with no separator is used whole.
				int charIndex = -1;
				for (int i = (currentRequest.assetPath.Length - 1); i >= 0; i--)
				{
					if (currentRequest.assetPath[i] == '/' || currentRequest.assetPath[i] == '\\')
					{
						charIndex = i;
						break;
					}
				}

				string assetFileName = currentRequest.assetPath;
				if (charIndex >= 0)
				{
					assetFileName = assetFileName.Substring(charIndex + 1);
				}
				assetFileName += currentRequest.assetPathExtension;

                BundleLoader request = new BundleLoader();

                // The lookup runs on InventoryManager's coroutine host. If it fails, the request
                // still completes with asset left null and a warning logged.
                yield return InventoryManager.Instance.StartCoroutine(request.LoadAssetFromBundles(assetFileName));

                if (request != null && request.asset != null)
				{
					currentRequest.asset = request.asset;
				}
				else
				{
					Debug.LogWarning("Lost async asset request while loading resource " + currentRequest.assetPath);
				}
            }
			else if (currentRequest.requestType == AssetRequestType.Unload)
			{
				currentRequest.asset = currentRequest.loadingRequest.asset;

				// The bundle is dumped only if it is still loaded; either way the asset reference
				// is then cleared on both this request and the load request.
				if (BundleLoader.IsAssetBundleLoaded(currentRequest.assetBundle))
				{
					BundleLoader.DumpAssetBundle(currentRequest.assetBundle);
				}

				currentRequest.asset = null;
				currentRequest.loadingRequest.asset = null;
			}

			// Marked finished before the callback runs; the callback fires only when both a
			// behaviour and a delegate were supplied.
			currentRequest.isFinished = true;
			if (currentRequest.callbackBehaviour != null && currentRequest.completedCallback != null)
			{
				currentRequest.completedCallback(currentRequest);
			}

			// Removes the head that was peeked above; an exception here is logged and the loop
			// goes on.
			try
			{
				activeRequests[assetType].Dequeue();
			}
			catch (Exception e)
			{
				Debug.LogError("Exception: " + e.ToString());
			}

			// Waits one frame between requests; when the queue is empty the loop ends without
			// yielding.
			if (activeRequests[assetType].Count > 0)
			{
				yield return null;
			}
		}
	}
}
