/*
 * List row for one bot type that passes its tooltip data and level on to a BotIcon, which it
 * creates from a prefab on first use and reuses afterwards.
 */
using UnityEngine;
using UnityEngine.UI;

public class BotListItem : ListItemBase
{
    public RectTransform botIconFrame;
    public GameObject botIconPrefab;

    protected BotIcon botIcon;
    protected string botName;
    protected int botLevel;
    protected int quantity;
    protected BotToolTipData botData;
    protected LevelDetails level;

    public override bool CanShowToolTip { get { return true; } }
    public string BotName
    {
        get { return botName; }
        set { botName = value; }
    }

    /// <summary>
    /// botData must not be null, since its quantity is read right away.
    /// </summary>
    public void UpdateBotInfo(string _botName, int _botLevel, BotToolTipData _botData, LevelDetails _level = null)
    {
        BotName = _botName;
        botLevel = _botLevel;
        level = _level;
        botData = _botData;
        quantity = botData.quantity;

        if (botIcon != null)
        {
            botIcon.InitCustom(botData, botIconFrame, level);
        }
        else
        {
            if (botIconPrefab != null)
            {
                GameObject iconObj = GameObject.Instantiate(botIconPrefab) as GameObject;
                botIcon = iconObj.GetComponent<BotIcon>();
                botIcon.InitCustom(botData, botIconFrame, level);
            }
        }
    }

    public override void DisplayToolTip()
    {
        if(botIcon != null)
        {
            botIcon.DisplayToolTip(this.GetComponent<RectTransform>());
        }
    }

    /// <summary>
    /// Needs botIcon, which exists only after UpdateBotInfo has run with a prefab assigned.
    /// </summary>
    public bool IsDeadly()
    {
        return botIcon.IsDeadly();
    }
}
