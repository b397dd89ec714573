using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Loading overlay for the game; Awake publishes it as Instance. It shows bundle and level
/// progress, rotating tips and an optional intro animatic, and offers the ready button once loading
/// has finished and the level is initialized.
/// </summary>
public class LoadingScreenGame : MonoBehaviour
{
    public static LoadingScreenGame Instance { get; protected set; }

    [SerializeField]
    public Text loadingText;

    [SerializeField]
    public Slider loadingProgressBar;

    [SerializeField]
    public Text loadingTipText;

    [SerializeField]
    public Button readyButton;
	
	[SerializeField]
	public RectTransform waitingDots;

    public Image animaticBackground;
    public RectTransform animaticParent;

	
	[SerializeField]
	public Image logoImage;
    public static bool ShowLogo = false;

    public float fadeTime = 0.2f;

    public float lettersPerSecondTipTime = 50.0f;

    [SerializeField]
    public GameObject loadingPanelPrefab;
    protected GameObject loadingPanelInstance;

    public string[] loadingTipKeys;

    protected bool tipsActive = false;

    protected int tipIdx = 0;

    [System.NonSerialized]
    public bool playerReady = false;

    // don't let the player press start if the intro animatic is playing
    protected bool isLoading = false;
    protected bool isLevelInitialized = false;
    protected bool introAnimaticPlaying = false;
    protected bool canSkipIntroAnimatic = true;

    protected float bundleLoadProgress = 0.0f;
    protected float levelPreloadProgress = 0.0f;

    void Awake()
    {
        LoadingScreenGame.Instance = this;

        // The panel is created only once. SetAsFirstSibling puts it first among this screen's
        // children, so it draws behind them.
        if (loadingPanelPrefab != null && loadingPanelInstance == null)
        {
            loadingPanelInstance = (GameObject)Object.Instantiate(loadingPanelPrefab, Vector3.zero, Quaternion.identity);
            loadingPanelInstance.transform.SetParent(transform, false);
            loadingPanelInstance.transform.localScale = Vector3.one;
            loadingPanelInstance.transform.SetAsFirstSibling();
        }

        // These are subscribed in Awake rather than OnEnable, so the screen still hears loading
        // events while Start has it inactive. OnDestroy removes them again.
        BundleLoader.OnBundleLoadingStarted += BundleLoadingStarted;
        BundleLoader.OnBundleLoadProgressUpdated += UpdateBundleLoadProgress;
        BundleLoader.OnBundleLoadingCompleted += BundleLoadingComplete;
    }

	// Use this for initialization
	void Start()
    {
        // The screen is hidden if the game is already running. OnGameStateChanged turns it back on
        // when the state becomes LOADING.
        this.gameObject.SetActive(GameManager.Instance.CurrentGameState != GameManager.GameState.RUNNING);

        if(ShowLogo)
        {
            // ShowLogo is static and cleared here, so one request shows the logo for a single
            // Start.
            ShowLogo = false;

            if(logoImage != null)
            {
                logoImage.gameObject.SetActive(true);
            }
        }

        bundleLoadProgress = levelPreloadProgress = 0.0f;

        GameManager.Instance.OnGameStateChanged += this.OnGameStateChanged;

        loadingText.text = LocalizationManager.Instance.GetLocalizedString("loading", "Loading");
        loadingProgressBar.gameObject.SetActive(false);

        loadingTipText.gameObject.SetActive(true);

        tipsActive = true;
        tipIdx = 0;
        StartCoroutine(AnimateTips());

        // The ready button needs both flags. The same test is run again when the animatic ends.
        readyButton.gameObject.SetActive(!isLoading && isLevelInitialized);
    }

    void OnDestroy()
    {
        BundleLoader.OnBundleLoadingStarted -= BundleLoadingStarted;
        BundleLoader.OnBundleLoadProgressUpdated -= UpdateBundleLoadProgress;
        BundleLoader.OnBundleLoadingCompleted -= BundleLoadingComplete;

        if (GameManager.Instance != null)
        {
            GameManager.Instance.OnGameStateChanged -= this.OnGameStateChanged;
        }

        // Ensure we clean up the global ref when we're destroyed.
        if(LoadingScreenGame.Instance == this)
        {
            LoadingScreenGame.Instance = null;
        }
    }

    void BundleLoadingStarted(List<string> listOfAssetBundles, BundleType bundleType)
    {
        // A new load resets readiness. The ready button appears again only after both loading
        // completion and level initialization.
        isLoading = true;
        isLevelInitialized = false;

        loadingText.text = LocalizationManager.Instance.GetLocalizedString("bundle_loading", "Caching");
        loadingProgressBar.gameObject.SetActive(true);
        loadingProgressBar.value = 0.0f;

        // With no Level, initialization counts as done, so bundle completion alone can reveal the
        // ready button.
        if(Level.Instance != null)
        {
            Level.Instance.AddLevelInitializedCallback(OnLevelInitialized);
        }
        else
        {
            // we're missing our parking level, so just enable the ready button
            isLevelInitialized = true;
        }
    }

    /// <summary>
    /// The bar shows the sum of both progress values, e.g. bundle 0.6 + preload 0.3 = 0.9. The
    /// Slider clamps the sum to its own range.
    /// </summary>
    void UpdateBundleLoadProgress(float progress)
    {
        this.bundleLoadProgress = progress;

        // don't update the progress bar if we're playing the intro animatic because this will conflict with other processes
        if (!introAnimaticPlaying)
        {
            // this change so that the loading bar is more controlled by asset loading and not playing a character animation
            loadingProgressBar.value = bundleLoadProgress + levelPreloadProgress;
        }
    }

    public void UpdateLevelPreloadProgress(float progress)
    {
        this.levelPreloadProgress = progress;

        // don't update the progress bar if we're playing the intro animatic because this will conflict with other processes
        if (!introAnimaticPlaying)
        {
            // this change so that the loading bar is more controlled by asset loading and not playing a character animation
            loadingProgressBar.value = bundleLoadProgress + levelPreloadProgress;
        }
    }

    void BundleLoadingComplete(List<string> listOfAssetBundles, BundleType bundleType)
    {
        // Clearing tipsActive ends AnimateTips only when its loop next checks the flag, after the
        // current fade cycle.
        tipsActive = false;
        isLoading = false;

        loadingText.text = LocalizationManager.Instance.GetLocalizedString("ready", "Ready");
        loadingTipText.gameObject.SetActive(false);
		
		// hide this element now that we are ready
		waitingDots.gameObject.SetActive(false);

        // Either this handler or OnLevelInitialized can reveal the button. Each one checks the
        // other's flag, so whichever finishes last shows it.
        if (isLevelInitialized)
        {
            // only turn on the ready button if we are not playing the initial animatic or if we are completely done with bundle loading/there was no animatic playing to begin with
            if (!introAnimaticPlaying || this.canSkipIntroAnimatic)
            {
                loadingProgressBar.gameObject.SetActive(false);
                readyButton.gameObject.SetActive(true);
            }
        }
    }

    public void OnLevelInitialized(Level level)
    {
        isLevelInitialized = true;

        if (!isLoading)
        {
            // only turn on the ready button if we are not playing the initial animatic or if we should be able to prematurely skip the animatic
            if (!introAnimaticPlaying || this.canSkipIntroAnimatic)
            {
                loadingProgressBar.gameObject.SetActive(false);
                readyButton.gameObject.SetActive(true);
            }
        }
    }

    void OnGameStateChanged(GameManager.GameState oldState, GameManager.GameState newState)
    {
        if(newState == GameManager.GameState.LOADING)
        {
            this.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Hides the whole screen. Music fades to primary over 0.5 s, but only if it isn't already
    /// playing.
    /// </summary>
    public void OnReadyButtonTouched()
    {
        this.gameObject.SetActive(false);
        playerReady = true;

        if (MusicManager.Instance != null && !MusicManager.Instance.IsPrimaryAudioPlaying)
        {
            MusicManager.Instance.FadeToPrimaryAudio(.5f);
        }
    }

    private void UpdateTip()
    {
        // A null or empty key array leaves the tip text unchanged. The index wraps to 0 after the
        // last key.
        if (loadingTipKeys != null && loadingTipKeys.Length > 0)
        {
            // Get new tip
            loadingTipText.text = LocalizationManager.Instance.GetLocalizedString(loadingTipKeys[tipIdx]);

            // Setup for next tip
            tipIdx++;
            if (tipIdx >= loadingTipKeys.Length)
            {
                tipIdx = 0;
            }
        }
    }

    /// <summary>
    /// Each cycle holds the tip for text length / lettersPerSecondTipTime seconds, fades it out,
    /// swaps it and fades it back in. Example: a 100-character tip at 50 letters/s holds for 2 s,
    /// then fades for 0.2 s each way.
    /// </summary>
    private IEnumerator AnimateTips()
    {
        // Start by replacing the tip, before that first wait
        UpdateTip();

        while (tipsActive)
        {
            // Wait till the tip is completely readable before switching
            float timeTillNextTip = loadingTipText.text.Length / lettersPerSecondTipTime;
            yield return new WaitForSeconds(timeTillNextTip);
            
            // Fade out the tip
            loadingTipText.CrossFadeAlpha(0, fadeTime, true);
            yield return new WaitForSeconds(fadeTime);

            // Retrieve and insert the next tip, then fade it back in
            UpdateTip();
            loadingTipText.CrossFadeAlpha(1, fadeTime, true);

            yield return new WaitForSeconds(fadeTime);
        }

        yield return null;
    }

    public void NotifyNotPlayingIntroAnimatic()
    {
    }

    /// <summary>
    /// Loads "&lt;name&gt;.unity3d" from "Animatics", then the prefab from it. Level.Instance must
    /// exist because it runs the asset load. canSkip decides whether the ready button may appear
    /// while the clip plays.
    /// </summary>
    public IEnumerator PlayIntroAnimatic(string introAnimaticPrefabName, bool canSkip)
    {
        introAnimaticPlaying = true;
        canSkipIntroAnimatic = canSkip;

        GameObject introAnimaticPrefab = null;

        loadingProgressBar.gameObject.SetActive(true);

        // load the bundle
        List<string> bundles = new List<string>();
        bundles.Add(introAnimaticPrefabName + ".unity3d");
        yield return StartCoroutine(BundleLoader.LoadAssetBundles("Animatics", bundles, BundleType.Level, null, null, null));

        // now load the actual intro animatic object
        BundleLoader bl = new BundleLoader();
        yield return Level.Instance.StartCoroutine(bl.LoadAssetFromBundles(introAnimaticPrefabName, 0.1f));
        introAnimaticPrefab = bl.assetTransform.gameObject;


		
		animaticBackground.gameObject.SetActive(true);
		
		// this change so that the loading bar is more controlled by asset loading and not playing a character animation
		loadingProgressBar.gameObject.SetActive(false);

        if (introAnimaticPrefab != null)
        {
            GameObject introAnimaticInst = Instantiate(introAnimaticPrefab) as GameObject;
            Animator introAnimatic = introAnimaticInst.GetComponent<Animator>();
            if (introAnimatic != null)
            {
                // worldPositionStays false keeps the prefab's local layout under the animatic
                // parent.
                introAnimatic.transform.SetParent(animaticParent.transform, false);

                StartCoroutine(ProcessIntroAnimatic(introAnimatic));
            }
            else
            {
                // Without an Animator there is nothing to time, so the instance is dropped and the
                // playing flag cleared.
                Destroy(introAnimaticInst);
                introAnimaticPlaying = false;

                readyButton.gameObject.SetActive(!isLoading && isLevelInitialized);
                waitingDots.gameObject.SetActive(!readyButton.gameObject.activeSelf);
            }
        }
    }

    /// <summary>
    /// Waits one frame end so the Animator has entered its first state. It then waits that state's
    /// length on layer 0, minus one unscaled frame and 0.05 s. Example: a 12 s clip at 60 fps waits
    /// about 11.93 s.
    /// </summary>
    protected IEnumerator ProcessIntroAnimatic(Animator introAnimatic)
    {
        introAnimatic.gameObject.SetActive(true);
        introAnimaticPlaying = true;

        // Wait for the animation StateMachines to actually kick in
        yield return new WaitForEndOfFrame();

        float duration = introAnimatic.GetCurrentAnimatorStateInfo(0).length - Time.unscaledDeltaTime - 0.05f;
        yield return new WaitForSeconds(duration);
        introAnimaticPlaying = false;

        readyButton.gameObject.SetActive(!isLoading && isLevelInitialized);
		
		// The waiting dots are shown exactly when the ready button is hidden.
		waitingDots.gameObject.SetActive(!readyButton.gameObject.activeSelf);
    }
}
