/*
 * Loading screen that picks its visible elements in Awake. In Start it either hands control
 * straight to LevelLoader when a level is queued, or first loads the Master.unity3d bundle.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LoadingScreen : MonoBehaviour
{
	public static bool ShowLogo = false;

	public Image logoImage;
	public RectTransform animatedBackground;
	public Text loadingText;

	void Awake()
	{
		if (ShowLogo && logoImage != null)
		{
			// The flag is reset so the logo appears only on the first loading screen after it is
			// set.
			ShowLogo = false;
			logoImage.gameObject.SetActive(true);
		}

		if (animatedBackground != null)
		{
			animatedBackground.gameObject.SetActive(LevelLoader.Level == null);
		}

		if (loadingText != null)
		{
			// The text shows only when neither a queued level nor a Level instance exists.
			loadingText.gameObject.SetActive(LevelLoader.Level == null && Level.Instance == null);
		}
	}

	void Start()
	{
		// if a level is already queued, hand straight over to the level loader
		if (LevelLoader.Level != null)
		{
			LevelLoader.OnLoadingSceneLoaded();
		}
		else // otherwise load the master bundle first
		{
			StartCoroutine(LoadMasterBundle());
		}
	}

	private IEnumerator LoadMasterBundle()
	{
		List<string> bundles = new List<string>();
		bundles.Add("Master.unity3d");

		// Waits for the bundle coroutine to finish before telling LevelLoader the scene is ready.
		yield return StartCoroutine(BundleLoader.LoadAssetBundles(string.Empty, bundles, BundleType.Level));

		LevelLoader.OnLoadingSceneLoaded();
	}
}
