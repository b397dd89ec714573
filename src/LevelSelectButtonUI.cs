/*
 * Level-select button that shows a level's display name. On click it stores the level key as the
 * account's challenge level and broadcasts the level's prefab name through a static event. Every
 * enabled button listens and shows its selected image only when the name matches its own level, so
 * choosing one button clears the others. Init must run before a click or a broadcast reaches the
 * button.
 */
using UnityEngine;
using UnityEngine.UI;

public class LevelSelectButtonUI : MonoBehaviour
{
    // static completion notification
    public delegate void LevelSelectButtonEvent(string lvlName);
    private static event LevelSelectButtonEvent onLevelSelectButtonClicked = null;
    public static event LevelSelectButtonEvent OnLevelSelectButtonClicked
    {
        add => onLevelSelectButtonClicked = (LevelSelectButtonEvent)System.Delegate.Combine(onLevelSelectButtonClicked, value);
        remove => onLevelSelectButtonClicked = (LevelSelectButtonEvent)System.Delegate.Remove(onLevelSelectButtonClicked, value);
    }

    public Text levelNameText;
    public Image selectedImage;
    protected LevelDetails levelDetails;
    
    public void Init(LevelDetails lvlD)
    {
        if (selectedImage != null)
        {
            selectedImage.gameObject.SetActive(false);
        }
        levelDetails = lvlD;
        levelNameText.text = lvlD.displayName;
    }
    
    private void OnEnable()
    {
        // Only enabled buttons are subscribed, so a button that is disabled during a click keeps
        // its old highlight.
        LevelSelectButtonUI.OnLevelSelectButtonClicked += HandleOnLevelSelectButtonClicked;
    }

    private void OnDisable()
    {
        LevelSelectButtonUI.OnLevelSelectButtonClicked -= HandleOnLevelSelectButtonClicked;
    }
    
    public void HandleOnLevelSelectButtonClicked(string lvlName)
    {
        if (selectedImage != null)
        {
            if (lvlName != levelDetails.prefabName)
            {
                selectedImage.gameObject.SetActive(false);
            }
            else
            {
                selectedImage.gameObject.SetActive(true);
            }
        }
    }

    public void HandleClick()
    {
        Debug.Log("VS Zone Selected:" + levelDetails.prefabName);

        AccountManager.Instance.ChallengeLevelKey = levelDetails.key;

        if (onLevelSelectButtonClicked != null)
        {
            onLevelSelectButtonClicked(levelDetails.prefabName);
        }
    }
}
