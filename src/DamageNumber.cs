/*
 * Animates a pooled world-space number that pops in, floats up and fades, then returns itself to
 * the effects pool. Init picks a colour from the state, sets the text and resets the timing.
 * Update then turns the number toward the main camera and scales it through a burst that grows to
 * burstScale times the original size and shrinks back within burstTime. After that it rises by
 * floatDistance while enlarging over displayTime, and it fades alpha from startFadeTime to the end
 * of its lifetime. The immune text follows culture changes while the object is enabled.
 */
using UnityEngine;

public class DamageNumber : MonoBehaviour
{
    public enum ColorStates
    {        
        PLAYER_DAMAGED,
        NPC_DAMAGED,
        PLAYER_SHIELDS,
        NPC_SHIELDS,
        PLAYER_HEALED,
        NPC_HEALED,
        PLAYER_IMMUNE,
        NPC_IMMUNE,
    }
        
    protected bool initialized = false;

    public TMPro.TextMeshPro textMesh;
    public Color playerDamageColor = Color.red;
    public Color npcDamageColor = Color.green;
    public Color playerShieldColor = Color.blue;
    public Color npcShieldColor = Color.gray;
    public Color playerHealedColor = Color.green;
    public Color npcHealedColor = Color.cyan;
    public Color playerImmuneColor = Color.red;
    public Color npcImmuneColor = Color.green;

    public string immuneTextLocalizationKey = "damage_popup_immune";
    public string immumeText = "IMMUNE";

    public float burstTime = 0.5f;
    public float displayTime = 1.0f;
    public float startFadeTime = 0.5f;
    public float floatDistance = 0.8f;
    public float burstScale = 3.0f;

    protected Vector3 originalScale = new Vector3(1f, 1f, 1f);
    protected Vector3 startPosition = new Vector3();
    protected Color displayColor = Color.white;

    protected float elapsedTime = 0;
    protected float lifeTime = 0;
    protected float halfBurstTime = 0f;

    private void OnEnable()
    {
        // Removing the handler before adding it keeps a single subscription when the object is
        // enabled again.
        LocalizationManager.OnCurrentCultureChanged -= UpdateImmuneText;
        LocalizationManager.OnCurrentCultureChanged += UpdateImmuneText;
    }

    private void OnDisable()
    {
        LocalizationManager.OnCurrentCultureChanged -= UpdateImmuneText;
    }

    private void UpdateImmuneText()
    {
        if(LocalizationManager.Instance != null)
        {
            string localizedImmuneText = LocalizationManager.Instance.GetLocalizedString(immuneTextLocalizationKey, string.Empty);
            // A null or empty lookup keeps the current immune text, so the inspector value stays
            // as the fallback.
            if(localizedImmuneText != null && localizedImmuneText.Length > 0)
            {
                immumeText = localizedImmuneText;
            }            
        }            
    }

    public void Init(int displayValue, ColorStates colorState)
    {
        if (!initialized)
        {
            initialized = true;
            // The scale is captured only on the first Init, so a pooled instance that is reused
            // after animating still returns to its authored size.
            originalScale = transform.localScale;

            UpdateImmuneText();
        }

        ResetRuntime();

        startPosition = transform.position;

        switch (colorState)
        {            
            case ColorStates.PLAYER_DAMAGED:
                displayColor = playerDamageColor;
                break;
            case ColorStates.NPC_DAMAGED:
                displayColor = npcDamageColor;
                break;
            case ColorStates.PLAYER_SHIELDS:
                displayColor = playerShieldColor;
                break;
            case ColorStates.NPC_SHIELDS:
            // The default label shares the NPC_SHIELDS case, so any undeclared enum value is drawn
            // in npcShieldColor.
            default:
                displayColor = npcShieldColor;
                break;
            case ColorStates.PLAYER_HEALED:
                displayColor = playerHealedColor;
                break;
            case ColorStates.NPC_HEALED:
                displayColor = npcHealedColor;
                break;
            case ColorStates.PLAYER_IMMUNE:
                displayColor = playerImmuneColor;
                break;
            case ColorStates.NPC_IMMUNE:
                displayColor = npcImmuneColor;
                break;
        }

        textMesh.color = displayColor;        
        // A zero value shows the immune text instead of a number, whatever colour state was
        // passed.
        textMesh.text = (displayValue != 0) ? displayValue.ToString() : immumeText;
    }

    protected void ResetRuntime()
    {
        // With the defaults, lifeTime is 0.5 + 1.0 = 1.5 seconds and the burst peaks at
        // halfBurstTime = 0.25.
        lifeTime = burstTime + displayTime;
        halfBurstTime = burstTime / 2f;
        elapsedTime = 0f;
        transform.localScale = originalScale;
    }

    void Update()
    {
        var camera = Camera.main;
        if(camera != null)
        {
            // http://answers.unity3d.com/answers/631176/view.html

            // Calculate rotation from camera.transform.rotation
            var rot = camera.transform.rotation;

            // Calculate point resulted from rotating world-oriented (0,0,1) vector by 'rot' quaternion                      
            transform.LookAt(transform.position - rot * Vector3.back, rot * Vector3.up);                                    
        }

        // Real time is scaled by the game's time scale but never runs below half speed. At
        // timeScale 0, a 1.5-second number still finishes after 3 real seconds.
        elapsedTime += Time.unscaledDeltaTime * Mathf.Max(Time.timeScale, 0.5f);

        if (elapsedTime > lifeTime)
        {
            Despawn();
        }
        else
        {
            if (elapsedTime < halfBurstTime)
            {
                // Only the x of the original scale is used, so the burst makes the number uniform
                // even if the authored scale was not.
                var size = originalScale.x * burstScale;
                var s = MathUtils.Map(elapsedTime, 0, halfBurstTime, originalScale.x, size); 
                transform.localScale = new Vector3(s, s, s);                
            }
            else if(elapsedTime > halfBurstTime && elapsedTime < burstTime)
            {
                var size = originalScale.x * burstScale;
                var s = MathUtils.Map(elapsedTime, halfBurstTime, burstTime, size, originalScale.x);
                transform.localScale = new Vector3(s, s, s);
            }
            else
            {
                // With the defaults at elapsed 1.0, ratio is 0.5, so the number has risen 0.4
                // units and is drawn at 1.5 times its original scale.
                float ratio = (elapsedTime - burstTime) / displayTime;
                transform.position = startPosition + new Vector3(0, ratio * floatDistance, 0);
                transform.localScale = originalScale * (1f + (elapsedTime - burstTime) / displayTime);
            }

            if (elapsedTime > startFadeTime)
            {
                Color c = displayColor;
                // With the defaults at elapsed 1.0, alpha is 1 - 0.5 / 1.0 = 0.5, and it reaches 0
                // at the 1.5-second lifetime.
                c.a = Mathf.Clamp01(1.0f - (elapsedTime - startFadeTime) / (lifeTime - startFadeTime));
                textMesh.color = c;
            }            
        }
    }

    public void Despawn()
    {        
        PrefabSpawnPool.DespawnFromPool(WeaponBase.FxPoolName, transform);
    }
}
