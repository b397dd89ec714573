using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Xft;

/// <summary>
/// Plays an optional starting, looping and ending fx with matching sound cues in that order, then
/// despawns back to its pool if one is set.
/// </summary>
public class VfxManager : SmartMonoBehaviour
{
	protected bool initialized;
	public Component startingFxPrefab = null;     // particle or xffect
	public bool startFxStopEmit = false;
	public Component loopingFxPrefab = null;      // particle or xffect
	public bool loopingFxStopEmit = false;
	public Component endingFxPrefab = null;       // particle or xffect
	public bool endingFxStopEmit = false;
	public SoundCue startingCue = null;
	public SoundCue loopingCue = null;
	public SoundCue endingCue = null;
	public Socket socket = Socket.None;

	public bool isAttached = true;
	public bool inheritRotation = true; // rotation relative to the parent

	protected Component startingFx = null;
	protected Component loopingFx = null;
	protected Component endingFx = null;

	protected SoundCue startingCueInst = null;
	protected SoundCue loopingCueInst = null;
	protected SoundCue endingCueInst = null;

	public bool autoPlay = false;       // start the fx immediately
	public float duration = 0;			// 0 means looping fx run forever and stop on Kill()
	public float despawnDelay = 0;		// time in seconds after the fx end to despawn (0 to skip)
	public bool forceNoScale = false;   // forces emitter and particle scale to 1 until the fx is destroyed

	protected PrefabSpawnPool returnToPool = null;

	protected bool startCoroutineActive = false;
	protected bool loopCoroutineActive = false;
	protected bool autoPlayTriggered = false;
	protected bool waitingToStart = false;
	protected EntityController attachedToController = null;
	private BufVFX controllingBuf = null;

	private static int defaultLayerId = -1;
	private static int uiLayedId = -1;

	public delegate void OnVfxFinished(VfxManager vfx);
	public event OnVfxFinished OnFinished;

	public BufVFX ControllingBuf
	{
		get { return controllingBuf; }
		set { controllingBuf = value; }
	}

	public void SetSpawnPool(PrefabSpawnPool pool)
	{
		returnToPool = pool;
	}

	#region Init

	public bool IsDurationManageable()
	{
		// True when something loops and no duration is set, so the loop runs until EndFx is
		// called.
		return ((loopingFx != null || loopingCue != null) && duration == 0);
	}

	private void InstantiateFx(Component fxPrefab, ref Component fxInstance, Component[] existingObjs)
	{
		if (fxPrefab == null)
		{
			return;
		}

		// Matching by instance id reuses a child already under this object when the prefab field
		// points at it, so scene-placed fx are not cloned a second time.
		foreach( Component checkObj in existingObjs)
		{
			if( fxPrefab.GetInstanceID() == checkObj.GetInstanceID() ) 
			{
				fxInstance = fxPrefab;
				break;
			}
		}

		if (fxInstance == null)
		{
			// instantiate the prefab, put it under us, and make it invisible until we're ready
			fxInstance = Object.Instantiate(fxPrefab) as Component;
			fxInstance.transform.parent = transform;
			fxInstance.transform.localPosition = Vector3.zero;
			fxInstance.transform.localRotation = Quaternion.identity;
		}

		// Reused and cloned fx both stay hidden until PlayFx activates them.
		fxInstance.gameObject.SetActive(false);
	}

	private void InstantiateSoundCue(SoundCue sfxPrefab, ref SoundCue sfxInstance)
	{
		if (sfxPrefab == null)
		{
			return;
		}

		if (sfxInstance == null)
		{
			// instantiate the prefab, put it under us, and make it invisible until we're ready
			sfxInstance = Object.Instantiate(sfxPrefab, Vector3.zero, Quaternion.identity) as SoundCue;
			sfxInstance.transform.parent = transform;
			sfxInstance.transform.localPosition = Vector3.zero;
			sfxInstance.transform.localRotation = Quaternion.identity;
		}
	}
	#endregion

	#region Start / Stop
	void Awake()
	{
		if( defaultLayerId == -1 )
		{
			defaultLayerId = LayerMask.NameToLayer("Default");	
		}

		if( uiLayedId == -1 )
		{
			uiLayedId = LayerMask.NameToLayer("UI");	
		}

		Init();
	}

	void Start()
	{
		// sometimes vfx managers can run on cut scenes where things won't update until the start script run, so we need to set this off
		if (autoPlay && !autoPlayTriggered)
		{
			autoPlayTriggered = true;
			StartFx (0, transform.parent);
		}
	}

	public void Init()
	{
		if( !initialized )
		{
			initialized = true;
			
			Component[] existingFXObjs = GetComponentsInChildren<ParticleSystem>();
			Component[] xFXObjs = GetComponentsInChildren<XffectComponent>(); 
			
			int existingSize = existingFXObjs.Length;
			
			// Particle systems and xffects are merged into one array so either kind can be
			// matched. Example: 2 particle systems and 3 xffects give 5 entries, with the xffects
			// at indexes 2 to 4.
			System.Array.Resize<Component>(ref existingFXObjs, (existingFXObjs.Length + xFXObjs.Length));
			// With no xffects the array keeps its ParticleSystem[] type, which .NET's Array.Copy
			// refuses even for zero elements.
			if (xFXObjs.Length > 0)
				System.Array.Copy(xFXObjs, 0, existingFXObjs, existingSize, xFXObjs.Length);
			
			InstantiateFx(startingFxPrefab, ref startingFx, existingFXObjs);
			InstantiateFx(loopingFxPrefab, ref loopingFx, existingFXObjs);
			InstantiateFx(endingFxPrefab, ref endingFx, existingFXObjs);
			InstantiateSoundCue(startingCue, ref startingCueInst);
			InstantiateSoundCue(loopingCue, ref loopingCueInst);
			InstantiateSoundCue(endingCue, ref endingCueInst);
		}
	}


	public bool ValidateFx() // returns whether the fx passed validation
	{
		bool passed = true;
		
		if (IsLoopingFx(startingFxPrefab))
		{
			string errorStr = "Encountered looping xffect \"" + startingFxPrefab.name + "\" used in starting field for vfx manager \"" + name + "\"! This may cause this vfx manager to never end!\n\nPlease inform Alex and/or Jordan about this message.";
			Debug.LogError(errorStr, startingFxPrefab.gameObject);
			passed = false;
		}
		
		if (IsLoopingFx(endingFxPrefab))
		{
			string errorStr = "Encountered looping xffect \"" + endingFxPrefab.name + "\" used in ending field for vfx manager \"" + name + "\"! This may cause this vfx manager to never end!\n\nPlease inform Alex and/or Jordan about this message.";
			Debug.LogError(errorStr, endingFxPrefab.gameObject);
			passed = false;
		}
		
		return passed;
	}

	// we're responsible for starting and ending all fx then destroying ourselves
	public virtual void StartFx(float forTime, Transform parent, PrefabSpawnPool pool = null)
	{	
		ValidateFx();

		SceneUtils.ApplyLayer(transform, LayerMask.NameToLayer("Default"));
		SetXffectCamera(transform, Camera.main);

		if (pool != null)
		{
			returnToPool = pool;
		}

		// UI fx keep their local layout via SetParent(parent, false). Others go to the socket,
		// falling back to plain parenting when there is no socket or attaching fails.
		if (isAttached)
		{
			RectTransform myRect = this.gameObject.GetComponent<RectTransform>();
			if (myRect != null)
			{
				myRect.SetParent(parent, false);
			} else if (socket == Socket.None || !SceneUtils.AttachToSocket(parent, socket, transform))
			{
				transform.parent = parent; // attach to the object that spawned us
			}
			
			transform.localPosition = Vector3.zero; // known this makes the fx the same position as the spawning object

			if (inheritRotation)
			{
				transform.localRotation = Quaternion.identity;
			}
			else
			{
				transform.rotation = Quaternion.identity;
			}

			if (parent != null)
			{
				attachedToController = parent.GetComponentInParent<EntityController>();
			}
			else
			{
				attachedToController = null;
			}
		}
		else
		{
			if (socket != Socket.None)
			{
				SceneUtils.PositionAtSocket(parent, socket, transform);
			}
		
			attachedToController = null;
		}


		// only enable the gameobject and fx after we've been told to start
		gameObject.SetActive(true);

		// SetActive(true) leaves the object inactive when a parent is inactive, and a coroutine
		// cannot start on an inactive object, so nothing runs.
		if (!gameObject.activeInHierarchy)
		{
			return;
		}
		
		if (forTime != 0)
		{
			duration = forTime;
		}

		StartCoroutine(RunAllFx());
	}

	protected IEnumerator ForceNoScale()
	{
		while (forceNoScale)
		{
			SceneUtils.ForceGlobalScale(transform, 1.0f);
			
			if (startingFx != null)
			{
				SceneUtils.ForceGlobalScale(startingFx.transform, 1.0f);
			}
			
			if (loopingFx != null)
			{
				SceneUtils.ForceGlobalScale(loopingFx.transform, 1.0f);
			}
			
			if (endingFx != null)
			{
				SceneUtils.ForceGlobalScale(endingFx.transform, 1.0f);
			}
			
			yield return null;
		}
	}

	protected virtual IEnumerator RunAllFx()
	{
		waitingToStart = true;

		// when attached to characters, wait until they're visible or dead
		if (attachedToController != null && attachedToController.CurrentRenderer != null)
		{
			// A character that dies while still invisible also releases the wait, so the fx still
			// plays.
			while (!attachedToController.IsDead && !attachedToController.IsVisible)
			{
				yield return null;
			}
		}

		waitingToStart = false;

		if (forceNoScale) 
		{
			StartCoroutine("ForceNoScale");
		}

		if (startingFx != null || startingCueInst != null)
		{
			startCoroutineActive = true;
			// Started by name so EndFx can stop them with StopCoroutine(string).
			StartCoroutine("RunStartFx");
		}

		if (loopingFx != null || loopingCueInst != null)
		{
			loopCoroutineActive = true;
			StartCoroutine("RunLoopFx");
		}

		// we end when both coroutines are done
		while (startCoroutineActive || loopCoroutineActive)
		{
			yield return null;
		}
		
		// there's no reason to continue if we've been disabled, just get out
		if (gameObject.activeInHierarchy)
		{
			if (endingFx != null || endingCueInst != null)
			{
				yield return StartCoroutine("RunEndFx");
			}
		}
		
		if (despawnDelay > 0)
		{
			yield return new WaitForSeconds(despawnDelay);
		}
		
		bool waitingForFinish = IsAnyFxPlaying() || IsAnyCuePlaying();
		while (waitingForFinish)
		{
			yield return null;
			
			waitingForFinish = IsAnyFxPlaying() || IsAnyCuePlaying();
		}
		
		if (forceNoScale) 
		{
			StopCoroutine("ForceNoScale");
		}
		
		Despawn();
	}
	#endregion

	#region Sounds/FX
	public bool IsPlaying()
	{
		return IsAnyFxPlaying() || IsAnyCuePlaying();
	}

	public bool IsAnyFxPlaying()
	{
		return IsFxPlaying(startingFx) || IsFxPlaying(loopingFx) || IsFxPlaying(endingFx);
	}

	public bool IsAnyCuePlaying()
	{
		return IsCuePlaying(startingCueInst) || IsCuePlaying(loopingCueInst) || IsCuePlaying(endingCueInst);
	}

	protected bool IsFxPlaying(Component fx)
	{
		// Only xffects report playing. A plain ParticleSystem always counts as finished, so
		// nothing waits on it.
		if (fx != null && fx is XffectComponent)
		{
			return (fx.gameObject.activeInHierarchy && (fx as XffectComponent).enabled && (fx as XffectComponent).IsPlaying);
		}
		
		return false;
	}

	protected bool IsLoopingFx(Component fx)
	{
		if (fx != null && fx is XffectComponent)
		{
			XffectComponent xfx = fx as XffectComponent;
			EffectLayer[] effectLayers = xfx.GetComponentsInChildren<EffectLayer>(true);
			for (int i = 0; i < effectLayers.Length; i++)
			{
				if (effectLayers[i] != null && SceneUtils.IsBehaviourActive(effectLayers[i]))
				{
					// A layer counts as looping when it is active, emits with duration -1 and is
					// not a burst.
					if (effectLayers[i].EmitDuration == -1 && !effectLayers[i].IsBurstEmit)
					{
						return true;
					}
				}
			}
		}

		return false;
	}

	protected bool IsCuePlaying(SoundCue cue)
	{
		return (cue != null && cue.IsPlaying);
	}

	protected void KillStartFx()
	{
		if (startingFx != null)
		{
			// StopEmit halts new emission instead of hiding the object. Otherwise the fx vanishes
			// at once.
			if (startFxStopEmit)
			{
				var xffect = startingFx.GetComponent<XffectComponent>();
				if (xffect != null)
				{
					xffect.StopEmit();
				}
			} else
			{
				startingFx.gameObject.SetActive(false);
			}
		}
	}

	protected void KillLoopFx()
	{
		if (loopingCueInst)
		{
			loopingCueInst.Stop();
		}

		if (loopingFx != null)
		{
			if (loopingFxStopEmit)
			{
				var xffect = loopingFx.GetComponent<XffectComponent>();
				if (xffect != null)
				{
					xffect.StopEmit();
				}
			}
			else
			{
				loopingFx.gameObject.SetActive(false);
			}
		}
	}
	
	protected void KillEndFx()
	{
		if (endingFx != null)
		{
			if (endingFxStopEmit)
			{
				var xffect = endingFx.GetComponent<XffectComponent>();
				if (xffect != null)
				{
					xffect.StopEmit();
				}
			}
			else
			{
				endingFx.gameObject.SetActive(false);
			}
		}
	}

	// Forces us to end our looping fx, which triggers the ending fx to play
	public virtual void EndFx(bool detach = false)
	{
		// if not spawned yet, kill immediately here, otherwise continue in the coroutine
		if (waitingToStart)
		{
			StopAllFx();
			return;
		}

		if (startCoroutineActive)
		{
			startCoroutineActive = false;
			StopCoroutine("RunStartFx");
			KillStartFx();
		}

		if (loopCoroutineActive)
		{
			loopCoroutineActive = false;
			StopCoroutine("RunLoopFx");
			KillLoopFx();
		}

		if (detach)
		{
			Detach();
		}
	}

	public virtual void Detach()
	{
		if (returnToPool != null)
		{
			transform.SetParent(returnToPool.transform, true);
		}
	}

	protected virtual IEnumerator RunStartFx()
	{
		// run each for the appropriate time
		PlaySfx(startingCueInst);
		PlayFx(startingFx);
		
		if (startingFx != null)
		{
			while (IsFxPlaying(startingFx))
			{
				yield return null;
			}
		}
		
		if (startingCueInst != null)
		{
			while (IsCuePlaying(startingCueInst))
			{
				yield return null;
			}
		}
		
		startCoroutineActive = false;
	}

	// Returns the duration of the xffect if there is one, otherwise defaulting
	public static float GetFXDuration(Component fx)
	{
		if (fx == null)
		{
			return 0;
		}

		if (fx is ParticleSystem)
		{
			return (fx as ParticleSystem).duration;
		}
		
		XffectComponent xFX = fx.GetComponent<XffectComponent>();
		if (xFX != null)
		{
			// An xffect with no positive LifeTime counts as 1 second, as does a component that is
			// neither kind.
			return xFX.LifeTime > 0 ? xFX.LifeTime : 1.0f;
		}
		
		return 1.0f;
	}

	// gets this vfx's duration if we can
	// always returns 0 if there is a looping fx with undefined duration
	public float GetDuration()
	{
		// An explicit duration wins. A looping fx without one has no defined length, so 0 is
		// returned. Otherwise it is start plus end, e.g. 1.5 + 0.5 = 2 seconds.
		if (duration != 0)
		{
			return duration;
		}

		if (loopingFx != null)
		{
			return 0;
		}
		
		float returnVal = 0;

		if (startingFx != null)
		{
			returnVal += GetFXDuration(startingFx);
		}
		
		if (endingFx != null)
		{
			returnVal += GetFXDuration(endingFx);
		}
		
		return returnVal;
	}

	protected virtual IEnumerator RunLoopFx()
	{
		// run each for the appropriate time
		PlaySfx(loopingCueInst);
		PlayFx(loopingFx);

		if (IsDurationManageable())
		{
			// A looping fx with no duration never ends on its own, so this wait stands in for
			// forever. The coroutine really ends when EndFx or StopAllFx stops it.
			yield return new WaitForSeconds(10000); // HACK - this is a crappy situation, but what else can you do out of FX that were created with N/D and are set to eternally loop?
		}
		else
		{
			// The loop fills whatever is left of duration after the start and end fx. Example:
			// duration 5, start 1.5 and end 1 give a 2.5 second loop. A negative result skips the
			// wait, so the loop is killed at once.
			float loopDuration = duration;
			
			if (startingFx != null)
			{
				loopDuration -= GetFXDuration(startingFx);
			}
			
			if (endingFx != null)
			{
				loopDuration -= GetFXDuration(endingFx);
			}

			if (loopDuration >= 0)
			{
				yield return new WaitForSeconds(loopDuration);
			}
		}

		// if not killed preemtively, do so here
		KillLoopFx ();
		loopCoroutineActive = false;
	}

	protected IEnumerator RunEndFx()
	{
		// run each for the appropriate time
		PlaySfx(endingCueInst);
		PlayFx(endingFx);

		// play particles
		if (endingFx != null)
		{
			while (IsFxPlaying(endingFx))
			{
				yield return null;
			}

			KillEndFx ();
		}

		// play sounds
		if (endingCueInst)
		{
			while (IsCuePlaying(endingCueInst))
			{
				yield return null;
			}

			endingCueInst.Stop();
		}
	}

	public void StopAllFx()
	{
		waitingToStart = false;

		if (startingFx != null)
		{
			startingFx.gameObject.SetActive(false);
		}

		if (loopingFx != null)
		{
			loopingFx.gameObject.SetActive(false);
		}

		if (endingFx != null)
		{
			endingFx.gameObject.SetActive(false);
		}

		// stop all of the FX coroutines and kill ourselves
		StopAllCoroutines();
		Despawn();
	}

	protected void PlayFx(Component fxInstance)
	{
		if( fxInstance == null )
		{
			return;
		}

		// Reparented with worldPositionStays false so the fx sits at this object's origin even if
		// it was moved elsewhere.
		fxInstance.transform.SetParent( transform, false );
		fxInstance.gameObject.SetActive(true);
		
		XffectComponent fxxer = fxInstance.GetComponent<XffectComponent>();
		if (fxxer != null)
		{
			fxxer.Active();
		}
	}

	// Play the sfx not already playing iff it exists
	protected void PlaySfx(SoundCue sfxInstance)
	{
		if (sfxInstance != null && !sfxInstance.IsPlaying)
		{
			sfxInstance.Play();
		}
	}
	#endregion

	#region Cleanup
	protected override void OnDisable()
	{
		base.OnDisable ();
		if (startingCueInst)
		{
			startingCueInst.Stop();
		}
		if (loopingCueInst)
		{
			loopingCueInst.Stop();
		}
		if (endingCueInst)
		{
			endingCueInst.Stop();
		}
	}

	protected virtual void Despawn()
	{
		if (OnFinished != null)
		{
			OnFinished(this);
		}

		// The pool reference is cleared so a later Despawn does not return the object twice.
		// OnFinished fires first, on every call.
		if (returnToPool != null)
		{
			transform.parent = returnToPool.transform;

			returnToPool.Despawn(transform);
			returnToPool = null;
		}

	}
	#endregion

	// sets the xffect camera and all children's xffect cameras to what is specified
	public static void SetXffectCamera(Transform transform, Camera camera)
	{
		XffectComponent xffectComponent = transform.GetComponent<XffectComponent>();
		if (xffectComponent != null)
		{
			xffectComponent.MyCamera = camera;
		}
		
		for (int i = 0; i < transform.childCount; ++i)
		{
			SetXffectCamera(transform.GetChild(i), camera);
		}
	}

	public void MoveToUICamera(bool updatePosition = true, bool updateParent = true)
	{
		SceneUtils.MoveToUICamera(this.transform, updatePosition, updateParent);
		if( UICamera.Instance != null && UICamera.Instance.GetComponent<Camera>() != null)
		{
			SetXffectCamera(this.transform, UICamera.Instance.GetComponent<Camera>());
		}
	}
}
