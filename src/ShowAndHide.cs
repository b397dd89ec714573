/*
 * Shows and hides groups of GameObjects: Activate applies the enter lists and Deactivate applies
 * the exit lists. With useFades set, every renderer under those objects switches to a shared copy
 * of the fade material. A coroutine then ramps that material's alpha over fadeTime, restores the
 * original materials and deactivates the roots being hidden. Start records each listed object's
 * initial active state. ResetRuntime and OnDisable put those states back once the component has
 * started.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ShowAndHide : Activatable
{
    public GameObject[] OnEnterShow;
    public GameObject[] OnEnterHide;
    public GameObject[] OnExitShow;
    public GameObject[] OnExitHide;
    public bool useFades = false;
    public Material material;
    public float fadeTime = 0.5f;
    /// <summary>
    /// Keyed by object, so an object listed in several arrays keeps one entry holding the
    /// activeSelf value seen at Start.
    /// </summary>
    protected Dictionary<GameObject, bool> initialActiveStateDict = new Dictionary<GameObject, bool>();

    protected override void Start()
    {
        base.Start();

        foreach (GameObject gameObj in OnEnterShow)
        {
            if (gameObj != null)
            {
                initialActiveStateDict[gameObj] = gameObj.activeSelf;
            }
        }

        foreach (GameObject gameObj in OnEnterHide)
        {
            if (gameObj != null)
            {
                initialActiveStateDict[gameObj] = gameObj.activeSelf;
            }
        }

        foreach (GameObject gameObj in OnExitShow)
        {
            if (gameObj != null)
            {
                initialActiveStateDict[gameObj] = gameObj.activeSelf;
            }
        }

        foreach (GameObject gameObj in OnExitHide)
        {
            if (gameObj != null)
            {
                initialActiveStateDict[gameObj] = gameObj.activeSelf;
            }
        }
    }

    public override void ResetRuntime()
    {
        // Restoring only after Start has run ensures the dictionary holds the recorded states
        // before they are applied.
        if (hasStarted == true)
        {
            foreach (KeyValuePair<GameObject, bool> kvp in initialActiveStateDict)
            {
                if (kvp.Key != null)
                {
                    kvp.Key.SetActive(kvp.Value);
                }
            }
        }

        base.ResetRuntime();
    }

    /// <summary>
    /// Collects the renderers faded by one Activate or Deactivate call. All fade-in renderers share
    /// one material instance and all fade-out renderers share another, so DoFade needs only one
    /// SetColor per direction each frame.
    /// </summary>
    class FadeSet
    {
        public float timer = 0;
        public Material alphaMaterial;
        public Material fadeInMaterial;
        public Material fadeOutMaterial;
        public List<Fader> fadingObjects = new List<Fader>();
        public List<GameObject> hideRoots = new List<GameObject>();


        public FadeSet(Material alphaMat = null)
        {
            alphaMaterial = alphaMat;
        }

        /// <summary>
        /// The first renderer in each direction gets alphaMaterial, then reads .material, which
        /// gives it its own instance set to opaque white. That instance is cached, and later
        /// renderers in the same direction reuse it through sharedMaterial.
        /// </summary>
        public void InitMaterial(GameObject go, bool fadeIn)
        {
            if (fadeIn == true && fadeInMaterial != null)
            {
                go.GetComponent<Renderer>().sharedMaterial = fadeInMaterial;
            }
            else if (fadeIn == false && fadeOutMaterial != null)
            {
                go.GetComponent<Renderer>().sharedMaterial = fadeOutMaterial;
            }
            else
            {
                go.GetComponent<Renderer>().sharedMaterial = alphaMaterial;
                Color c = Color.white;
                c.a = 1.0f;
                go.GetComponent<Renderer>().material.color = c;
                if (fadeIn == true)
                {
                    fadeInMaterial = go.GetComponent<Renderer>().material;
                }
                else
                {
                    fadeOutMaterial = go.GetComponent<Renderer>().material;
                }
            }
        }

        /// <summary>
        /// Recurses into every child transform, so renderers anywhere in the hierarchy fade too.
        /// Objects without a Renderer are skipped, but their children are still visited.
        /// </summary>
        public void AddToFadeSet(GameObject go, bool fadeIn)
        {
            if (go.transform.GetComponent<Renderer>() != null)
            {
                Fader f = new Fader();
                f.fadeIn = fadeIn;
                f.fadeObject = go;
                // The shared material is saved before InitMaterial replaces it, so DoFade can
                // restore it afterwards.
                f.originalMat = go.GetComponent<Renderer>().sharedMaterial;
                InitMaterial(go, fadeIn);
                fadingObjects.Add(f);
            }
            foreach (Transform transform in go.transform)
            {
                AddToFadeSet(transform.gameObject, fadeIn);
            }
        }
    }

    /// <summary>
    /// Alpha rises linearly from 0 to 1 for fade-ins and falls from 1 to 0 for fade-outs. For
    /// example, with fadeTime 0.5 and timer 0.2, progress is 0.4, so fade-in alpha is 0.4 and
    /// fade-out alpha is 0.6.
    /// </summary>
    private IEnumerator DoFade(FadeSet fadeSet)
    {
        while(fadeSet.timer < fadeTime)
        {
            float normalizedProgress = fadeSet.timer / fadeTime;
            Color fadeInColor = Color.white;
            Color fadeOutColor = Color.white;

            fadeInColor.a = normalizedProgress;
            fadeOutColor.a = 1 - normalizedProgress;

            if (fadeSet.fadeInMaterial != null)
            {
                fadeSet.fadeInMaterial.SetColor("_Color", fadeInColor);
            }
            if (fadeSet.fadeOutMaterial != null)
            {
                fadeSet.fadeOutMaterial.SetColor("_Color", fadeOutColor);
            }

            yield return null;
            // The timer only advances after the yield, so the first frame is drawn at progress 0.
            fadeSet.timer += Time.deltaTime;
        }

        foreach (Fader fader in fadeSet.fadingObjects)
        {
            // Each faded renderer gets its saved material back once the loop ends.
            fader.fadeObject.GetComponent<Renderer>().material = fader.originalMat;
        }
        // Hide roots are deactivated only after the fade, since deactivating them earlier would
        // make them vanish at once.
        foreach (GameObject hideRoot in fadeSet.hideRoots)
        {
            hideRoot.SetActive(false);
        }
    }

    public override void Activate()
    {
        base.Activate();

        FadeSet fadeSet = null;
        if (useFades == true)
        {
            fadeSet = new FadeSet(material);
        }

        if (OnEnterShow != null)
        {
            foreach (GameObject gameObj in OnEnterShow)        
            {
                // Each object is activated before being added to the fade so that it is visible
                // while its alpha rises.
                gameObj.SetActive(true);

                if (useFades == true)
                {
                    fadeSet.AddToFadeSet(gameObj, true);
                }
            }
        }
        if (OnEnterHide != null)
        {
            foreach (GameObject gameObj in OnEnterHide)
            {
                // Without fades an object hides at once. With fades it stays active until DoFade
                // finishes, then its root is deactivated.
                if (useFades == false)
                {
                    gameObj.SetActive(false);
                }
                else
                {
                    fadeSet.AddToFadeSet(gameObj, false);
                    fadeSet.hideRoots.Add(gameObj);
                }
            }
        }

        if (useFades == true)
        {
            StartCoroutine(DoFade(fadeSet));
        }

    }

    public override void Deactivate()
    {
        base.Deactivate();
        FadeSet fadeSet = null;
        if (useFades == true)
        {
            fadeSet = new FadeSet(material);
        }

        if (OnExitShow != null)
        {
            foreach (GameObject gameObj in OnExitShow)
            {
                gameObj.SetActive(true);

                if (useFades == true)
                {
                    fadeSet.AddToFadeSet(gameObj, true);
                }
            }
        }
        if (OnExitHide != null)
        {
            foreach (GameObject gameObj in OnExitHide)
            {
                if (useFades == false)
                {
                    gameObj.SetActive(false);
                }
                else
                {
                    fadeSet.AddToFadeSet(gameObj, false);
                    fadeSet.hideRoots.Add(gameObj);
                }
            }
        }

        if (useFades == true)
        {
            StartCoroutine(DoFade(fadeSet));
        }
    }

    /// <summary>
    /// Disabling the component also puts back the recorded active states, the same way ResetRuntime
    /// does.
    /// </summary>
    private void OnDisable()
    {
        if (hasStarted == true)
        {
            foreach (KeyValuePair<GameObject, bool> kvp in initialActiveStateDict)
            {
                    if (kvp.Key != null)
                {
                    kvp.Key.SetActive(kvp.Value);
                }
            }
        }
    }

    private class Fader
    {
        public bool fadeIn;
        public GameObject fadeObject;
        public Material originalMat;
    }
}
