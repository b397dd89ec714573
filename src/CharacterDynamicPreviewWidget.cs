/*
 * Shows a 3D preview of one character inside a UI window and lets the player spin it with a
 * horizontal swipe. UpdateDisplay rebuilds the character from JSON in the UI state and starts
 * DoMeshUpdates. DoMeshUpdates lets only one load run at a time through currentlyLoadingMeshes and
 * runs UpdateCharacterMesh, which spawns the body under characterMeshLocationMarker and then lets
 * CheckUpdateWeaponMesh attach weapon meshes and possibly swap the animator controller.
 * SwipeManager touch callbacks set spinValue, and Update applies it as yaw each frame while
 * decaying it to zero. Init registers the touch handlers, and OnDestroy removes them along with
 * the spawned objects.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Xml.Serialization;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[System.Serializable]
public class CharacterDynamicPreviewWidget : BaseWidget
{
    public RectTransform swipeRect;
    /// <summary>
    /// Set only when the latest finger-0 touch began inside swipeRect; move events are ignored
    /// while it is false.
    /// </summary>
    protected bool enableSwipe = false;
    public Transform characterMeshLocationMarker;
    protected Animator characterMesh;
    protected Renderer weaponMesh;
    protected Renderer weaponOffHandMesh;
    /// <summary>
    /// True while DoMeshUpdates is running UpdateCharacterMesh, so a later UpdateDisplay waits
    /// instead of spawning meshes at the same time.
    /// </summary>
    protected bool currentlyLoadingMeshes = false;

    protected Vector3 lastTouchPos = Vector3.zero;
    /// <summary>
    /// Degrees of yaw added to the character on every frame; set by swipes and pulled back to zero
    /// in Update.
    /// </summary>
    protected float spinValue = 0f;
    protected Vector3 initialAnchorPos;

    protected int displayedTier = -1;
    /// <summary>
    /// Weapon item id whose meshes are currently attached, or -1 when none, so
    /// CheckUpdateWeaponMesh can skip reloading the same weapon.
    /// </summary>
    protected int displayedWeaponId = -1;

    protected CharacterJaltaria charToShow;
    /// <summary>
    /// Holder object passed to CharacterJaltaria.FromJSON; replaced on each UpdateDisplay that
    /// carries character data.
    /// </summary>
    protected GameObject chrGO;
    protected Quaternion defaultCharacterRot = Quaternion.identity;
    public GameObject camParent;
    /// <summary>
    /// Caps the horizontal finger movement counted per move event; spinSpeed then scales the capped
    /// value into degrees per frame.
    /// </summary>
    public float maxSpinSwipeFactor = 40;
    public float spinSpeed = 0.2f;

    #region Init/Destroy
    public void OnDestroy()
    {
        spinValue = 0;
        // The handlers are removed here so the SwipeManager instance no longer calls into this
        // widget once it is gone.
        SwipeManager.Instance.OnTouch -= HandleTouch;
        SwipeManager.Instance.OnTouchMove -= HandleTouchMove;

        if (characterMesh != null)
        {
            GameObject.Destroy(characterMesh.gameObject);
            characterMesh = null;
        }

        foreach (Transform child in characterMeshLocationMarker)
            GameObject.Destroy(child.gameObject);

        displayedWeaponId = -1;
        displayedTier = -1;

        if (chrGO != null)
            GameObject.Destroy(chrGO);
    }

	// Use this for initialization
    public override void Init(BaseWindow win, string sKey)
    {
        // Removing before adding keeps repeated Init calls from registering the handlers twice;
        // removing a handler that is not subscribed does nothing.
        SwipeManager.Instance.OnTouch -= HandleTouch;
        SwipeManager.Instance.OnTouch += HandleTouch;
        SwipeManager.Instance.OnTouchMove -= HandleTouchMove;
        SwipeManager.Instance.OnTouchMove += HandleTouchMove;

        if (characterMeshLocationMarker != null)
        {
            initialAnchorPos = characterMeshLocationMarker.localPosition;
        }

        base.Init(win, sKey);
    }

    #endregion

    public override void UpdateDisplay(Dictionary<string, string> uiState)
    {
        if (chrGO != null)
            GameObject.Destroy(chrGO);

        // Without a DynamicPreviewChar entry, charToShow is left as it was and the mesh update
        // below still uses it.
        if(uiState != null && uiState.ContainsKey("DynamicPreviewChar"))
        {
            chrGO = new GameObject();
            charToShow = CharacterJaltaria.FromJSON(chrGO, new JSONObject(uiState["DynamicPreviewChar"]));
        }
        // The mesh work runs as a coroutine, so base.UpdateDisplay runs before the new meshes
        // exist.
        StartCoroutine(DoMeshUpdates());
        base.UpdateDisplay(uiState);
    }

    IEnumerator DoMeshUpdates()
    {
        // Polls at the end of each frame until an earlier load clears the flag.
        while (currentlyLoadingMeshes)
        {
            // Wait for other updates to finish before trying
            yield return new WaitForEndOfFrame();
        }

        if (characterMeshLocationMarker != null && charToShow != null)
        {
            currentlyLoadingMeshes = true;
            // The routine is stepped by hand because C# forbids yield return inside a try block
            // that has a catch; each step is fetched inside the try and yielded outside it. An
            // exception is logged and ends the loop, so currentlyLoadingMeshes is still reset
            // below instead of blocking every later update.
            IEnumerator routine = UpdateCharacterMesh();
            while (true)
            {
                object step;
                try
                {
                    if (!routine.MoveNext())
                        break;
                    step = routine.Current;
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    break;
                }
                // Yielding the step passes along waits such as the Coroutine objects from
                // StartCoroutine, so this coroutine waits for them too.
                yield return step;
            }
        }
        currentlyLoadingMeshes = false;

    }

    void HandleTouch(Vector2 touchPos, int fingerId)
    {
        // Only the first finger counts, and only while the owning window is on top and a character
        // is loaded.
        if (charToShow != null && parentWin.IsTopWindow() && fingerId == 0)
        {
            // Any new touch stops a spin that is still decaying.
            spinValue = 0;
            // The swipe is armed only if the touch starts inside swipeRect, tested with the Camera
            // component on the current EventSystem object.
            if (RectTransformUtility.RectangleContainsScreenPoint(swipeRect, touchPos, EventSystem.current.GetComponent<Camera>()))
            {
                enableSwipe = true;
                lastTouchPos = touchPos;
            }
            else
            {
                enableSwipe = false;
            }
        }
    }

    void HandleTouchMove(Vector2 touchPos, int fingerId)
    {
        if (charToShow != null && parentWin.IsTopWindow() && fingerId == 0 && enableSwipe && RectTransformUtility.RectangleContainsScreenPoint(swipeRect, touchPos, EventSystem.current.GetComponent<Camera>()))
        {
            // Example: the finger moves 100 pixels right, the negated delta -100 clamps to -40,
            // and with spinSpeed 0.2 spinValue becomes -8 degrees per frame; dragging left turns
            // the other way.
            spinValue = Mathf.Clamp((touchPos.x - lastTouchPos.x) * -1.0f, -1.0f * maxSpinSwipeFactor, maxSpinSwipeFactor) * spinSpeed;
            // Storing the position makes the next event measure only the movement since this one.
            lastTouchPos = touchPos;
        }
    }

    #region Button Actions

    public void OnAnimButtonClick()
    {
        if (characterMesh != null)
        {
            characterMesh.Play("Store Idle");
        }
    }

    #endregion

    #region Internal

    IEnumerator UpdateCharacterMesh()
    {
        if (characterMeshLocationMarker == null)
        {
            Debug.LogError("characterMeshLocationMarker is null!");
            yield return null;
        }

        // The old body mesh and all marker children are removed before the new one is spawned, so
        // one preview character sits under the marker.
        if (characterMesh != null)
        {
            GameObject.Destroy(characterMesh.gameObject);
            characterMesh = null;
        }

        foreach (Transform child in characterMeshLocationMarker)
            GameObject.Destroy(child.gameObject);

        // Reset so CheckUpdateWeaponMesh attaches a weapon to the new body even when the equipped
        // id has not changed.
        displayedWeaponId = -1;

        // The spawn coroutine hands its result back through this object, since a coroutine cannot
        // return a value.
        CoroutineOutParam<Animator> meshInstanceOutParam 
            = new CoroutineOutParam<Animator>();
        // The mesh is spawned far off at 10000 on each axis and only then parented and placed
        // under the marker.
        yield return StartCoroutine(
            charToShow.Meta.SpawnMeshAsync(
                charToShow.SelectedTier,
                true,
                new Vector3(10000f,10000f,10000f),
                Quaternion.identity,
                meshInstanceOutParam));
        characterMesh = meshInstanceOutParam.value;

        if(characterMesh == null)
        {
            Debug.LogError(string.Format("MenuCharacterBase.UpdateCharacterMesh() failed to load the mesh prefab: '{0}'.", charToShow.Meta.GetMeshPath(charToShow.SelectedTier, true)));
            yield break;
        }

        // Position, rotation and scale come from the character's menu settings, relative to the
        // marker.
        characterMesh.transform.parent = characterMeshLocationMarker;
        characterMesh.transform.localPosition = charToShow.Meta.meshMenuOffset;
        characterMesh.transform.localRotation = Quaternion.Euler(charToShow.Meta.meshMenuRotation);
        characterMesh.transform.localScale = charToShow.Meta.meshMenuScale;
        characterMesh.Play("Store Idle");

        // Records the menu rotation that spinning starts from.
        defaultCharacterRot = characterMesh.transform.localRotation;

        // Weapons are attached only after the body exists, since they go onto its hand sockets.
        yield return StartCoroutine(CheckUpdateWeaponMesh());

    }

    protected IEnumerator CheckUpdateWeaponMesh()
    {
        if (characterMeshLocationMarker == null)
            yield return null;

        int newWeaponId = charToShow.EquippedIds[ConsumableSlotter.ITEM_SLOTS.WEAPON];

        // Nothing changes without a body mesh or when that weapon is already displayed.
        if (characterMesh == null || displayedWeaponId == newWeaponId)
            yield break;

        // Old main-hand and off-hand meshes are destroyed before new ones are made.
        if (weaponMesh != null)
        {
            GameObject.Destroy(weaponMesh.gameObject);
            displayedWeaponId = -1;
        }

        if (weaponOffHandMesh != null)
            GameObject.Destroy(weaponOffHandMesh.gameObject);

        LootItem item = LootItem.GetItemById(newWeaponId);
        Vector3 wepScale = Vector3.one;
        Vector3 offScale = Vector3.one;
        if (item != null)
        {
            // Loading is asynchronous; the coroutine waits for the item's prefab before reading
            // it.
            item.LoadResource();
            yield return StartCoroutine(item.WaitForResource());

            if (item.prefabObj != null)
            {
                EquipableJaltaria equipable = item.prefabObj.GetComponent<EquipableJaltaria>();
                if (equipable != null)
                {
                    if (equipable.meshPrefab != null)
                    {
                        weaponMesh = Instantiate(equipable.meshPrefab, new Vector3(10000f,10000f,10000f), Quaternion.identity) as Renderer;
                        Vector3 scale = weaponMesh.transform.localScale;
                        // Each mirror flag flips the sign of that axis, e.g. an instance scale of
                        // (1, 2, 1) with only the X flag set becomes (-1, 2, 1).
                        scale.x = scale.x * (equipable.mirrorMeshXScale ? -1f : 1);
                        scale.y = scale.y * (equipable.mirrorMeshYScale ? -1f : 1);
                        scale.z = scale.z * (equipable.mirrorMeshZScale ? -1f : 1);
                        wepScale = scale;

                        // An off-hand mesh is only considered when a main-hand mesh prefab exists.
                        if (equipable.offhandMeshPrefab != null)
                        {
                            weaponOffHandMesh = Instantiate(equipable.offhandMeshPrefab, new Vector3(10000f,10000f,10000f), Quaternion.identity) as Renderer;
                            scale = weaponOffHandMesh.transform.localScale;
                            scale.x = scale.x * (equipable.mirrorOffHandMeshXScale ? -1f : 1);
                            scale.y = scale.y * (equipable.mirrorOffHandMeshYScale ? -1f : 1);
                            scale.z = scale.z * (equipable.mirrorOffHandMeshZScale ? -1f : 1);
                            offScale = scale;
                        }
                    }

                    StatWeaponJaltaria stats = equipable.GetComponent<StatWeaponJaltaria>();
                    if (stats != null && stats.animControllerName != null)
                    {
                        // The controller's bundle name combines the character's tier-1 mesh name
                        // with the weapon's controller name.
                        string filename = CharacterJaltaria.BuildAnimControllerName(charToShow.Meta.tier1MeshName, stats.animControllerName);
                        if (filename != null)
                        {
                            RuntimeAnimatorController rac = null;
                            BundleLoader bundleLoader = new BundleLoader();
                            // Loads the controller from asset bundles and waits for it; a null or
                            // non-controller asset leaves the animator unchanged.
                            yield return StartCoroutine(bundleLoader.LoadAssetFromBundles(filename, 0.1f));
                            rac = bundleLoader.asset as RuntimeAnimatorController;

                            if (rac != null)
                            {
                                characterMesh.runtimeAnimatorController = rac;
                                // Restarts the idle state under the new controller.
                                characterMesh.Play("Store Idle");
                            }
                        }
                    }

                    if (equipable.meshPrefab != null && weaponMesh != null)
                    {
                        // The main mesh goes to the right-hand socket and the off-hand mesh to the
                        // left; the scale captured from each instance, mirroring included, is then
                        // written as its local scale under the socket.
                        SceneUtils.AttachToSocket(characterMesh.transform, Socket.HAND_R, weaponMesh.transform);
                        weaponMesh.transform.localScale = wepScale;

                        if (weaponOffHandMesh != null)
                        {
                            SceneUtils.AttachToSocket(characterMesh.transform, Socket.HAND_L, weaponOffHandMesh.transform);
                            weaponOffHandMesh.transform.localScale = offScale;
                        }
                    }
                    // Set whenever the item has an EquipableJaltaria, even if no mesh was spawned, so
                    // the same id is skipped on the next check.
                    displayedWeaponId = newWeaponId;
                }
            }
        }
    }

    #endregion

    void Update()
    {
        // Scales camParent by the inverse of the widget's world X scale on both X and Y, e.g. a
        // lossy X scale of 0.5 gives camParent (2, 2, 1).
        if (camParent != null)
        {
            Vector3 scale = transform.lossyScale;
            camParent.transform.localScale = new Vector3(1f/ scale.x, 1f/ scale.x, 1);
        }

        if (characterMesh != null)
        {
            // spinValue is applied as extra yaw on top of the current rotation every frame, so the
            // character keeps turning while it is non-zero.
            Quaternion rot = Quaternion.Euler(0, spinValue, 0);

            characterMesh.gameObject.transform.localRotation = characterMesh.gameObject.transform.localRotation * rot;
        }

        // Decays toward zero by 3 degrees per second of frame time without crossing it; e.g. -8
        // reaches 0 after about 2.7 seconds.
        if (spinValue > 0f)
        {
            spinValue -= Time.deltaTime * 3f;
            if (spinValue < 0f) spinValue = 0f;
        }
        else if (spinValue < 0f)
        {
            spinValue += Time.deltaTime * 3f;
            if (spinValue > 0f) spinValue = 0f;
        }
    }
}
