/*
 * Shows a bot's portrait in a UI icon, tinting the frame by threat level and toggling boss, deadly
 * and count badges from a BotToolTipData. ApplySource forwards tooltip data to ApplyBotData along
 * with the level stored by InitCustom, and DisplayToolTip opens the shared tooltip for the same
 * data. Three coroutines pulse the background between two colors for weak, strong and immune
 * states, and ApplyBotData stops them by name before rebinding.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class BotIcon : IconBase
{
    public Image deadlyImage;
    public Image bossImage;
    public Material deadlyMaterial;
    public Text botCountText;

    protected BotToolTipData botData;
    protected LevelDetails level;

    /// <summary>
    /// Thresholds compare against numAttacksToKill with &lt;=, checked in the order easy, medium,
    /// hard; anything above hardHitsThreshold gets veryHardColor.
    /// </summary>
    public int easyHitsThreshold = 1;
    public int mediumHitsThreshold = 2;
    public int hardHitsThreshold = 8;

    public Color easyColor = new Color(0.05f, 1f, 0.05f);
    public Color mediumColor = new Color(1f, 1f, 0.05f);
    public Color hardColor = new Color(1f, 0.575f, 0.05f);
    public Color veryHardColor = new Color(1f, 0.05f, 0.05f);
    public Color deadlyColor = new Color(0.517f, 0f, 0.533f);

    public Color normalColor = Color.gray;

    public Color weakColor1 = Color.gray;
    public Color weakColor2 = Color.green;

    public Color strongColor1 = Color.gray;
    public Color strongColor2 = Color.yellow;
    public Color immuneColor1 = Color.gray;
    public Color immuneColor2 = Color.red;
    public float animColorLerpTime = 0.5f;

    public void InitCustom(BotToolTipData _botData, RectTransform parent, LevelDetails _level = null)
    {
        // Stored before Init so the level is already in place if ApplySource passes it on to
        // ApplyBotData.
        level = _level;
        Init(_botData, parent, false);
    }

    protected override void ApplySource(object _source)
    {
        if (_source is BotToolTipData)
        {
            ApplyBotData(_source as BotToolTipData, level);
        }
    }

    public void ApplyBotData(BotToolTipData _botData, LevelDetails _level = null)
    {
        // The string overload of StopCoroutine only stops coroutines that were started with the
        // matching method-name string.
        StopCoroutine("DoWeakAnimation");
        StopCoroutine("DoStrongAnimation");
        StopCoroutine("DoImmuneAnimation");

        botData = _botData;

        // Null data hides the icon parts; the badges and count are turned off in every case and
        // turned back on below only when the data calls for them.
        bool iconActive = botData != null;

        backgroundImage.gameObject.SetActive(iconActive);
        iconImage.gameObject.SetActive(iconActive);
        frameImage.gameObject.SetActive(iconActive);
        deadlyImage.gameObject.SetActive(false);
        botCountText.gameObject.SetActive(false);
        bossImage.gameObject.SetActive(false);

        if (iconActive)
        {
            backgroundImage.gameObject.SetActive(true);
            iconImage.gameObject.SetActive(true);
            frameImage.gameObject.SetActive(true);

            if (botData.icon != null)
            {
                iconImage.sprite = botData.icon;
            }

            // For now, we only update the frame color based on num attacks to kill.
            if (botData.isBoss)
            {
                // Boss takes precedence over deadly, and both take precedence over the hit-count
                // thresholds.
                frameImage.color = veryHardColor;
            }
            else if (botData.isDeadly)
            {
                frameImage.color = deadlyColor;
            }
            else if (botData.numAttacksToKill <= easyHitsThreshold)
            {
                // With the default thresholds, 1 hit gives easy, 2 medium, 3 to 8 hard and 9 or
                // more very hard.
                frameImage.color = easyColor;
            }
            else if (botData.numAttacksToKill <= mediumHitsThreshold)
            {
                frameImage.color = mediumColor;
            }
            else if (botData.numAttacksToKill <= hardHitsThreshold)
            {
                frameImage.color = hardColor;
            }
            else
            {
                frameImage.color = veryHardColor;
            }

            // Give the deadly glow if it's deadly.
            if (deadlyMaterial != null)
            {
                // Bosses get the glow material too; with no deadlyMaterial assigned the frame's
                // material is left as it was.
                frameImage.material = (botData.isDeadly ||
                                        botData.isBoss) ? deadlyMaterial : null;
            }

            if (bossImage != null)
            {
                bossImage.gameObject.SetActive(botData.isBoss);
            }

            if (deadlyImage != null)
            {
                deadlyImage.gameObject.SetActive(botData.isDeadly);
            }

            // Endless levels blank the count, which stays hidden after the reset above; other
            // levels show, for example, "x3" for a quantity of 3 and nothing for zero.
            if (_level != null && _level.isEndless)
            {
                botCountText.text = "";
            }
            else
            {
                if (botData.quantity > 0)
                {
                    botCountText.gameObject.SetActive(true);
                    botCountText.text = "x" + botData.quantity;
                }
            }
        }
    }

    /// <summary>
    /// Ping-pongs the background between weakColor1 and weakColor2 until stopped; each frame moves
    /// the blend by deltaTime divided by animColorLerpTime, floored at 0.01 to avoid dividing by
    /// zero, so the default 0.5 takes half a second each way.
    /// </summary>
    protected IEnumerator DoWeakAnimation()
    {
        backgroundImage.color = weakColor1;
        float perc = 0f;
        while(true)
        {
            while (perc < 1f)
            {
                perc += Time.deltaTime*(1f/Mathf.Max(animColorLerpTime, 0.01f));
                if (perc > 1f)
                {
                    perc = 1f;
                }
                backgroundImage.color = Color.Lerp(weakColor1, weakColor2, perc);
                yield return null;
            }
            while (perc > 0f)
            {
                perc -= Time.deltaTime*(1f/Mathf.Max(animColorLerpTime, 0.01f));
                if (perc < 0f)
                {
                    perc = 0f;
                }
                backgroundImage.color = Color.Lerp(weakColor1, weakColor2, perc);
                yield return null;
            }
        }
    }
    /// <summary>
    /// Same ping-pong as DoWeakAnimation, using the strong colors.
    /// </summary>
    protected IEnumerator DoStrongAnimation()
    {
        backgroundImage.color = strongColor1;
        float perc = 0f;
        while(true)
        {
            while (perc < 1f)
            {
                perc += Time.deltaTime*(1f/Mathf.Max(animColorLerpTime, 0.01f));
                if (perc > 1f)
                {
                    perc = 1f;
                }
                backgroundImage.color = Color.Lerp(strongColor1, strongColor2, perc);
                yield return null;
            }
            while (perc > 0f)
            {
                perc -= Time.deltaTime*(1f/Mathf.Max(animColorLerpTime, 0.01f));
                if (perc < 0f)
                {
                    perc = 0f;
                }
                backgroundImage.color = Color.Lerp(strongColor1, strongColor2, perc);
                yield return null;
            }
        }
    }
    /// <summary>
    /// Same ping-pong as DoWeakAnimation, using the immune colors.
    /// </summary>
    protected IEnumerator DoImmuneAnimation()
    {
        backgroundImage.color = immuneColor1;
        float perc = 0f;
        while (true)
        {
            while (perc < 1f)
            {
                perc += Time.deltaTime * (1f / Mathf.Max(animColorLerpTime, 0.01f));
                if (perc > 1f)
                {
                    perc = 1f;
                }
                backgroundImage.color = Color.Lerp(immuneColor1, immuneColor2, perc);
                yield return null;
            }
            while (perc > 0f)
            {
                perc -= Time.deltaTime * (1f / Mathf.Max(animColorLerpTime, 0.01f));
                if (perc < 0f)
                {
                    perc = 0f;
                }
                backgroundImage.color = Color.Lerp(immuneColor1, immuneColor2, perc);
                yield return null;
            }
        }
    }

    /// <summary>
    /// Anchors the tooltip to rectOverride when one is given, otherwise to this icon; nothing
    /// happens without a tooltip manager or bound data.
    /// </summary>
    public override void DisplayToolTip(RectTransform rectOverride = null)
    {
        if (ToolTipManager.Instance != null && botData != null)
        {
            isTooltipDisplaying = true;

            ToolTipManager.Instance.ShowToolTip(botData, (rectOverride != null) ? rectOverride : this.GetComponent<RectTransform>());
        }
    }

    /// <summary>
    /// False when no data is bound.
    /// </summary>
    public bool IsDeadly()
    {
        return botData != null ? botData.isDeadly : false;
    }
}
