/// <summary>
/// A quest's Go button was pressed (DailyQuests.OnQuestGoButtonPressed).
/// </summary>
public delegate void OnQuestGoButton(DailyQuests.BaseQuest quest);
