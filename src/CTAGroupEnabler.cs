/*
 * Shows CTAImage while any image in CTAImageGroup has its GameObject active, and hides it
 * otherwise. It polls on a coroutine that starts on enable and stops on disable.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class CTAGroupEnabler : MonoBehaviour
{
    public Image CTAImage;
    public Image[] CTAImageGroup;

    //****************************************************************
    private void OnEnable()
    {
        StartCoroutine(CheckGroupCTAs());
    }

    //****************************************************************
    private void OnDisable()
    {
        StopAllCoroutines();
    }

    //****************************************************************
    private IEnumerator CheckGroupCTAs()
    {
        // If either reference is missing, the coroutine ends at once and CTAImage is left as it
        // is.
        if (CTAImage != null && CTAImageGroup != null)
        {
            //Perform the check around 10 times a second, performance.
            while (true)
            {
                bool enable = false;
                // For example, a group of three with only the second image active stops at that
                // image and shows CTAImage. An empty group keeps it hidden.
                foreach (Image i in CTAImageGroup)
                {
                    if (i.gameObject.activeSelf)
                    {
                        enable = true;
                        break;
                    }
                }
                CTAImage.gameObject.SetActive(enable);
                yield return StartCoroutine(TimeScaleManager.WaitForRealSeconds(0.1f));
            }
        }
    }
}
