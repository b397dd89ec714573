/*
 * Sets the title, value and description texts of one info row and decides which of them stay
 * visible.
 */
using UnityEngine;
using UnityEngine.UI;

public class EquipListEntryInfoGroup : MonoBehaviour
{
    public bool showValue = true;
    public Text title;
    public Text value;
    public Text typeOrDescription;

    public void Init(string inTitle, string inValue, string inTypeOrDesc)
    {
        bool hasType = !string.IsNullOrEmpty(inTypeOrDesc);
        // The title stays active only if it already was and the description is non-empty, so this
        // method never reactivates a hidden title. The description follows the same rule, and the
        // value also needs showValue.
        title.gameObject.SetActive (title.gameObject.activeSelf ? hasType :false);
        value.gameObject.SetActive (title.gameObject.activeSelf && hasType && showValue);
        typeOrDescription.gameObject.SetActive (title.gameObject.activeSelf ? hasType :false);

        title.text = inTitle;
        value.text = inValue;
        typeOrDescription.text = inTypeOrDesc;
    }
}
