/*
 * HUD element that shows the spawned player's current character as an icon inside
 * characterIconFrame. At Start it registers with GameManager for player spawns. The first spawn
 * instantiates the icon from characterIconPrefab, and later spawns reinitialise that same icon.
 */
using UnityEngine;

[AddComponentMenu("TELNEREN/HUD/Character Icon Enabler")]
public class CharacterIconEnabler : HUDElement
{
    public RectTransform characterIconFrame;
    public GameObject characterIconPrefab;

    protected CharacterIcon characterIcon;

    protected override void Start()
    {
        base.Start();
        GameManager.Instance.AddPlayerSpawnedCallback(OnPlayerSpawned);
    }

    private void OnPlayerSpawned(PlayerController player)
    {
        if (characterIcon != null)
        {
            characterIcon.Init(player.CurrentCharacter, characterIconFrame, false);
        }
        else if (characterIconPrefab != null)
        {
            GameObject newIconGo = Instantiate(characterIconPrefab) as GameObject;
            characterIcon = newIconGo.GetComponent<CharacterIcon>();
            characterIcon.Init(player.CurrentCharacter, characterIconFrame, false);
        }
    }
}
