/*
 * Each frame, shows the call-to-action image and its optional glow when the lock indicator is
 * missing or inactive and the account either has no timestamp stored under the cookie name or
 * AccountManager.TimeStampIsInNewInterval accepts that timestamp against now with an 86400-second
 * interval. In every other case it hides both.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

/// <summary>
/// Daily visit cookie CTA enabler.
/// </summary>
public class DailyVisitCookieCTAEnabler : MonoBehaviour 
{
	public Image    CTAImage;
    public GameObject CTAGlow;
	public string	cookie;
	public GameObject lockIndicator;

	void Update()
	{
		// If the account manager is not loaded, the image is missing or the cookie name is empty,
		// nothing is touched, so the objects keep whatever state they had last.
		if( (CTAImage != null) && (cookie != null) && (cookie != string.Empty)
			&& (AccountManager.Instance != null) 
			&& (AccountManager.Instance.State == AccountManager.AccountManagerState.ACCOUNTMGR_STATE_LOADED) )
		{
			DateTime curTimeStamp;
			if (AccountManager.Instance.DailyVisitTimeCookies.TryGetValue(cookie, out curTimeStamp))
			{
				if( ((lockIndicator == null) || (!lockIndicator.activeSelf))
					&&(AccountManager.TimeStampIsInNewInterval(DateTime.Now, curTimeStamp, 86400f)) )
				{
                    if (CTAGlow != null) { CTAGlow.SetActive(true); }
					CTAImage.gameObject.SetActive(true);
				}
				else
				{
                    if (CTAGlow != null) { CTAGlow.SetActive(false); }
                    CTAImage.gameObject.SetActive(false);
				}
			}
			else if( (lockIndicator == null) || (!lockIndicator.activeSelf) )
			{
                if (CTAGlow != null) { CTAGlow.SetActive(true); }
                CTAImage.gameObject.SetActive(true);
			}
			else
			{
                if (CTAGlow != null) { CTAGlow.SetActive(false); }
                CTAImage.gameObject.SetActive(false);
			}
		}
	}
}
