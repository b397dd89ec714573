/*
 * Shows stamina recharge timers: the time to the next whole stamina point, the time until stamina
 * is full, and the recharge interval in minutes. Start puts "--" placeholders in all three texts
 * and hides the panel; Show and Hide toggle its GameObject. Update only writes values once the
 * account state is loaded, so the placeholders remain until then.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class EnergyTimerPanelUI : MonoBehaviour
{
    public Text nextEnergyTimerTxt;
    public Text fullEnergyTimerTxt;
    public Text intervalEnergyTimerTxt;

    void Start()
    {
        nextEnergyTimerTxt.text = "--";
        fullEnergyTimerTxt.text = "--";
        intervalEnergyTimerTxt.text = "--";

        Hide();
    }

    void Update()
    {
        if (AccountManager.Instance.State == AccountManager.AccountManagerState.ACCOUNTMGR_STATE_LOADED)
        {
            float staminaNeeded = AccountManager.Instance.MaxStamina - AccountManager.Instance.Stamina;
            if (staminaNeeded > 0)
            {
                var fullChargeTime = AccountManager.Instance.UTCNowWithOffset();
                // Time to full is missing stamina times the interval; 3.5 missing at a 10-minute
                // interval adds 35 minutes.
                fullChargeTime = fullChargeTime.AddMinutes(staminaNeeded * AccountManager.Instance.StaminaRechargeIntervalMinutes);

                // next energy point increments
                float sta = AccountManager.Instance.Stamina;

                // The fraction left before the next whole point: stamina 4.3 gives ceil 5 and
                // remainder 0.7, and at a 10-minute interval that is 0.7 × 600 = 420 seconds,
                // shown as 7 minutes. Whole stamina gives a remainder of 0, and the int cast drops
                // fractional seconds.
                float floorValue = Mathf.Ceil(sta);
                float remainder = floorValue - sta;
                float nextEnergyPoint = remainder * ( AccountManager.Instance.StaminaRechargeIntervalMinutes * 60);

                nextEnergyTimerTxt.text = StringUtils.ToTimeString(new TimeSpan(0, 0, (int)nextEnergyPoint)) ;

                // Now is subtracted again, so this equals the span added above.
                fullEnergyTimerTxt.text = StringUtils.ToTimeString(fullChargeTime - AccountManager.Instance.UTCNowWithOffset() );
            } 
            else
            {
                nextEnergyTimerTxt.text = "00:00:00"; 
                fullEnergyTimerTxt.text = "00:00:00";
            }
            // The interval line is the minute count, a space, and the localized word for minutes.
            intervalEnergyTimerTxt.text = AccountManager.Instance.StaminaRechargeIntervalMinutes.ToString() + ' ' + LocalizationManager.Instance.GetLocalizedString( "key_minutes", "minutes" );
        }
    }

    public void Show()
    {
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

}
