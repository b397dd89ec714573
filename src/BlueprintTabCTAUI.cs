/*
 * Sets a tab's badges: the new marker follows hasNewItems, and the count badge shows only for a
 * positive count, such as 3 but not 0, although its text is always updated.
 */
using UnityEngine;
using UnityEngine.UI;

public class BlueprintTabCTAUI : MonoBehaviour
{
    public GameObject newCTA;
    public GameObject CTA;
    public Text CTACountText;
    public void SetCTA(bool hasNewItems, int readyToCraftCount)
    {
        this.newCTA.SetActive(hasNewItems);
        this.CTA.SetActive(readyToCraftCount > 0);
        this.CTACountText.text = LocalizationManager.Instance.FormatNumber(readyToCraftCount);
    }
}
