/*
 * Shows a loading screen that can include a tip panel loaded from an asset bundle, which fades in
 * while shrinking to normal size. The static IsLoading flag stays true from Awake until the
 * coroutine started in Start finishes. The static CurrentTipIndex outlives scene loads, so
 * restarting a level reuses the same tip.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LaunchLoadingPanel : MonoBehaviour
{
	public static bool IsLoading;

	/// <summary>
	/// -1 means no tip.
	/// </summary>
	public static int CurrentTipIndex = -1;
	public string[] loadingTipAssets;
	public RectTransform loadingTipParent;
	public Text loadingText;
	public float loadingTipFadeTime = 0.25f;
	public float loadingTipFadeStartScale = 1.1f;

	private void Awake()
	{
		IsLoading = true;
	}

	private void Start()
	{
		StartCoroutine(InstantiateLoadingScreen());
	}

	IEnumerator InstantiateLoadingScreen() 
	{
		IsLoading = true;

		if (loadingText!=null) {
			// The loading text shows only when neither LevelLoader.Level nor Level.Instance is
			// set.
			loadingText.gameObject.SetActive(LevelLoader.Level == null && Level.Instance==null);
		}

		// How the tip is chosen: with no level set (game launch) the index is reset to -1. An
		// index outside -1 to Length-1 is replaced by a random one. An index inside that range,
		// including -1, is kept.
		if (LevelLoader.Level == null) {
			// No level, we're launching the game
			CurrentTipIndex = -1;
		}
		else if (CurrentTipIndex < -1 || CurrentTipIndex >= loadingTipAssets.Length) {
			// We're loading the current level, select one at random
			CurrentTipIndex = UnityEngine.Random.Range(0, loadingTipAssets.Length);
		}
		else {
			// We're restarting a level, so use the one already selected
		}

		RectTransform loadTipPrefab = null;
		// For a valid index, a bundle named after the tip asset plus ".unity3d" is loaded first,
		// then the asset of the same name is taken from it.
		if (CurrentTipIndex < 0 || CurrentTipIndex >= loadingTipAssets.Length) {
			// Do nothing
		}
		else {
			List<string> bundles = new List<string>();
			bundles.Add(loadingTipAssets[CurrentTipIndex]+".unity3d");
			yield return StartCoroutine(BundleLoader.LoadAssetBundles("UI", bundles, BundleType.Level));

			BundleLoader bl = new BundleLoader();
			yield return StartCoroutine(bl.LoadAssetFromBundles(loadingTipAssets[CurrentTipIndex], 0.1f));
			loadTipPrefab = bl.assetTransform==null?null:bl.assetTransform.gameObject.GetComponent<RectTransform>();
		}

		if (loadTipPrefab != null) {
			RectTransform loadTip = (RectTransform)Instantiate(loadTipPrefab);
			loadTip.SetParent(loadingTipParent, false);
			loadTip.SetAsLastSibling();
			
			CanvasGroup group = loadTip.GetComponent<CanvasGroup>();
			if (loadingTipFadeTime > 0f && group != null) {
				group.alpha = 0f;
				float timer = 0f;
				// The loop waits one frame before each step, so the final step reaches perc 1
				// (alpha 1, scale 1). For example, with a fade time of 0.25 and a start scale of
				// 1.1, a timer of 0.125 gives perc 0.5, alpha 0.5 and scale 1.05.
				while(timer < loadingTipFadeTime)
				{
					yield return null;
					timer += Time.deltaTime;

					float perc = Mathf.Clamp01(timer/loadingTipFadeTime);
					group.alpha = Mathf.Lerp(0f, 1f, perc);

					loadTip.transform.localScale = Mathf.Lerp(loadingTipFadeStartScale, 1f, perc) * Vector3.one;
				}
			}
		}

		// One more frame passes before IsLoading is cleared.
		yield return null;

		IsLoading = false;
	}
}
