/*
 * Fills a compact level badge from a scored status: three stars tinted full or empty, a no-damage
 * icon and a check mark, with endless levels judged by different rules.
 */
using UnityEngine;
using UnityEngine.UI;

public class CompactLevelStatusIndicator : MonoBehaviour
{
	public void Init(LevelDetails level, Level.ScoredLevelStatus status)
	{
		// Everything is reset first, so a null status leaves an empty badge.
		this.star1.color = this.emptyStarColor;
		this.star2.color = this.emptyStarColor;
		this.star3.color = this.emptyStarColor;
		this.noDamage.gameObject.SetActive(false);
		this.checkImg.gameObject.SetActive(false);
		if (status != null)
		{
			this.noDamage.gameObject.SetActive(status.noDamageBonus);
			if (level.isEndless)
			{
				if (status.checkpointCount < 1)
				{
					this.star1.color = this.emptyStarColor;
				}
				else
				{
					this.star1.color = this.fullStarColor;
				}
			}
			else
			{
				if (status.score < 0)
				{
					this.star1.color = this.emptyStarColor;
				}
				else
				{
					this.star1.color = this.fullStarColor;
				}
			}
			this.checkImg.gameObject.SetActive(status.score >= 0);
			bool killStarEarned;
			// Endless levels compare the raw kill count with starBotKillPercent. Other levels use
			// the kill percentage rounded up: 7 of 9 gives 77.8, which rounds to 78. Max(...,1)
			// stops a zero spawn count from dividing by zero.
			if (level.isEndless)
			{
				killStarEarned = (status.botSpawnCount >= 0 && status.botsKilled >= level.starBotKillPercent);
			}
			else
			{
				killStarEarned = (status.botSpawnCount >= 0 && Mathf.Ceil((float)status.botsKilled / (float)Mathf.Max(status.botSpawnCount, 1) * 100f) >= level.starBotKillPercent);
			}
			if (killStarEarned)
			{
				this.star2.color = this.fullStarColor;
			}
			else
			{
				this.star2.color = this.emptyStarColor;
			}
			// The time star needs a positive time no greater than the requirement on normal
			// levels, and at least the requirement on endless ones.
			if ((!level.isEndless && status.timeRemainingOrElapsed > 0f && status.timeRemainingOrElapsed <= level.starTimeRequirement) || (level.isEndless && status.timeRemainingOrElapsed >= level.starTimeRequirement))
			{
				this.star3.color = this.fullStarColor;
			}
			else
			{
				this.star3.color = this.emptyStarColor;
			}
		}
	}

	public Image star1;

	public Image star2;

	public Image star3;

	public Image noDamage;

	public Image checkImg;

	public Color fullStarColor;

	public Color emptyStarColor;
}
