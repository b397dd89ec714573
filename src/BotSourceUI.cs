/*
 * Forwards bot counts to a BotPreviewList at bot level 1, with no mission level.
 */
using System.Collections.Generic;
using UnityEngine;

public class BotSourceUI : MonoBehaviour
{
    public BotPreviewList botScroll;

    private void Start()
    {
        botScroll.Init();
    }

    public void Init(Dictionary<string, int> botStats)
    {
        botScroll.UpdateList(botStats, 1);
    }
}
