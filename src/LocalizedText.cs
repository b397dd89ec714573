/*
 * Replaces the text of a Text or TextMeshProUGUI component on the same object with the localized
 * string for stringKey, using the component's current text as the fallback. It sets the text on
 * Start and again on each culture change raised while the object is enabled.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Runs in the editor too, where a missing LocalizationManager leaves the authored text untouched.
/// </summary>
[ExecuteInEditMode]
public class LocalizedText : MonoBehaviour 
{
    [SerializeField]
    public string stringKey;

    // Use this for initialization
    void Start()
    {
        SetText();
    }

    /// <summary>
    /// The handler is attached only while enabled; OnDisable removes it, so disabled objects are
    /// not called.
    /// </summary>
    void OnEnable()
    {
        LocalizationManager.OnCurrentCultureChanged += HandleOnCurrentCultureChanged;

    }

    void OnDisable()
    {
        LocalizationManager.OnCurrentCultureChanged -= HandleOnCurrentCultureChanged;
    }

    void HandleOnCurrentCultureChanged()
    {
        SetText();
    }

    private void SetText()
    {
        Text localizedText = gameObject.GetComponent<Text>();
        TMPro.TextMeshProUGUI localizedTextPro = gameObject.GetComponent<TMPro.TextMeshProUGUI>();


        if (localizedText != null || localizedTextPro != null)
        {
            string defaultString = string.Empty;

            // When both components exist, Text is used and the TextMeshProUGUI is left alone.
            if (localizedText != null)
            {
                defaultString = localizedText.text;
            }
            else if (localizedTextPro != null)
            {
                defaultString = localizedTextPro.text;
            }


            if (stringKey != null && stringKey.Length > 0)
            {
                // A null result from a missing manager leaves the text as it is. Once text has
                // been replaced, a later culture change falls back to the previous language's
                // string, not the authored one.
                string str = LocalizationManager.Instance != null ? LocalizationManager.Instance.GetLocalizedString(stringKey, defaultString)
                    : null;

                if (str != null)
                {
                    if (localizedText != null)
                    {
                        localizedText.text = str;
                    }
                    else if (localizedTextPro != null)
                    {
                        localizedTextPro.text = str;
                    }
                }

            }
            else
            {
                Debug.LogError("LocalizedText::SetText: no string key");
            }
        }
        else
        {
            Debug.LogError("LocalizedText::SetText: no text component found");
        }
    }
}
