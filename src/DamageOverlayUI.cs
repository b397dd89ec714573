/*
 * Flashes an image whenever the spawned player's health drops, then fades it out. It waits for the
 * first player spawn and then detaches that callback. Once the player reports initialization, it
 * hooks the transient health stat's change event, and each negative change restarts the fade.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class DamageOverlayUI : MonoBehaviour
{
    public float secondsToShowHealthOverlayAfterDamage = 2.0f;

    protected float timeSinceLastDamage;
    protected PlayerController myPlayer;
    protected Image myImage;
    protected float imageAlpha;

    void Start()
    {
        GameManager.Instance.AddPlayerSpawnedCallback(OnPlayerSpawned);
    }

    private void OnPlayerSpawned(PlayerController player)
    {
        GameManager.Instance.RemovePlayerSpawnedCallback(OnPlayerSpawned);   //remove ourselves after our initial spawn code is called. (this will be called everytime the player respawns)

        myPlayer = player;

        if (myPlayer != null)
        {
            myPlayer.OnPlayerInitialized += OnPlayerInitialized;
        }            

        myImage = GetComponent<Image>();
        if (myImage != null)
        {
            // Starting clear keeps the overlay invisible until the first damage.
            myImage.color = Color.clear;
        }
    }

    void OnDestroy()
    {
        if (GameManager.Instance != null)
        {
            GameManager.Instance.RemovePlayerSpawnedCallback(OnPlayerSpawned);
        }
        
        if(myPlayer != null)
        {
            myPlayer.OnPlayerInitialized -= OnPlayerInitialized;
        }
    }

    void OnPlayerInitialized(PlayerController player)
    {
        StatBase.StatIntValueTransient healthStat = player.Stats.GetIntStatValue(StatCharacter.healthLabel) as StatBase.StatIntValueTransient;
        // The stat is fetched with an as-cast, so it must be a StatIntValueTransient for the
        // subscription to succeed.
        healthStat.OnStatChanged += OnHealthChanged;
    }

    protected void OnHealthChanged(int delta, int newValue, int maxValue)
    {
        if (delta < 0)
        {
            timeSinceLastDamage = 0f;
            // Stopping running coroutines first means a repeated hit restarts the fade from full
            // instead of running alongside an older fade.
            StopAllCoroutines();

            if (myImage != null)
            {
                myImage.color = Color.white;
                StartCoroutine(DamageFade());
            }
        }
    }

    IEnumerator DamageFade()
    {
        if (myImage != null)
        {
            // Fades in over 0.2 seconds, then out over secondsToShowHealthOverlayAfterDamage, both
            // ignoring the time scale.
            myImage.CrossFadeAlpha(1f, 0.2f, true);

            yield return new WaitForSeconds(.2f);

            myImage.CrossFadeAlpha(0f, secondsToShowHealthOverlayAfterDamage, true);

            yield return new WaitForSeconds(secondsToShowHealthOverlayAfterDamage);
        }
    }
}
