using UnityEngine;

/// <summary>
/// What a mission preview shows about a kind of bot at a level: its icon, whether it is a boss or
/// deadly, how many attacks it takes to kill, and how many there are.
/// </summary>
public class BotToolTipData
{
	public Sprite icon;
	public bool isBoss;
	public bool isDeadly;
	public int numAttacksToKill;
	public int quantity;

	public BotToolTipData(string botName, int level, int quantity)
	{
		this.quantity = quantity;

		if (BotDatabase.botMetaData != null)
		{
			icon = BotDatabase.botMetaData.GetSprite(botName);
			isBoss = BotDatabase.botMetaData.IsBoss(botName);
		}

		isDeadly = NPCController.IsBotDeadly(botName);
		numAttacksToKill = CountAttacksToKill(botName, level);
	}

	/// <summary>
	/// The bot's max health at the level (from the bot database) over the damage of the player's
	/// dash, or of 1 when no player is in play. Rounded up, and at least 1.
	/// </summary>
	protected static int CountAttacksToKill(string botName, int level)
	{
		GameObject statHolder = new GameObject("BotToolTipStats");
		StatCharacterJaltaria botStats = statHolder.AddComponent<StatCharacterJaltaria>();

		int maxHealth = 1;
		if (BotDatabase.PopulateBotStatCharacter(botName, botStats, level, true) && botStats.maxHealth != null)
		{
			maxHealth = botStats.maxHealth.IntValue;
		}

		Object.Destroy(statHolder);

		int attackDamage = 1;
		PlayerController player = GameManager.Instance != null ? GameManager.Instance.Player : null;
		if (player != null && player.JetPackBasic != null && player.JetPackBasic.damage != null && player.JetPackBasic.damage.IntValue > 0)
		{
			attackDamage = player.JetPackBasic.damage.IntValue;
		}

		return Mathf.Max(1, Mathf.CeilToInt((float)maxHealth / attackDamage));
	}
}
