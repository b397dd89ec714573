using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// One leaderboard row parsed from the server's user JSON. The raw JSON is kept in userJson for
/// fields not copied out.
/// </summary>
public class LeaderboardUserMeta
{
    // these are here to aid creation, and possibly to aid the CharacterList class????
    public long userAccountID;
    public int rank;
    public string userName;
    public int score;
    public int difficulty;
    public string levelKey;
    public int selectedCharID;
    public LeaderboardManager.LeaderboardType type;
    public JSONObject userJson;

    public LeaderboardUserMeta(long _userAccountID, JSONObject userInfo, LeaderboardManager.LeaderboardType _type, string _levelKey)
    {
        // simplest possible deconstruction and store of our meta. (we don't store the levelscores object so no code should look for it, in this object).
        userAccountID = _userAccountID;
        type = _type;
        levelKey = _levelKey;

        // if userInfo changes (i.e. friends are added/removed, we need to know about it).
        userJson = userInfo;

        // deconstruct userInfo (we could think about a better way, but no time right now)
        rank = JsonUtils.GetFieldIntFromJSON(userInfo, "rank", 0);
        userName = JsonUtils.GetFieldEncodedStringFromJSON(userInfo, "accountName", null);
        // levelScore is preferred. A missing or negative value falls back to rankingScore, and if
        // both are missing the score is -1.
        score = JsonUtils.GetFieldIntFromJSON(userInfo, "levelScore", -1);
        if (score < 0)
        {
            // do it the other way around.
            score = JsonUtils.GetFieldIntFromJSON(userInfo, "rankingScore", -1);
        }

        // Relay boards replace either score with the sum of the player's level scores.
        if(type == LeaderboardManager.LeaderboardType.RELAY)
        {
            score = GetRelayScoreFromJSON(userInfo);
        }

        // get the user selected character, from which we can reconstitute a JALTARIA for the character.
        selectedCharID = JsonUtils.GetFieldIntFromJSON(userInfo, "selectedChar", 0);
        // Never read from the JSON. It always starts at -1.
        difficulty = -1;
    }

    /// <summary>
    /// Sums the score of every unpacked level status. For example, levels scoring 120 and 80 give
    /// 200. Returns -1 when there is no "levels" field.
    /// </summary>
    private int GetRelayScoreFromJSON(JSONObject json)
    {
        JSONObject jsonLevels = json.GetField("levels");
        if (jsonLevels != null)
        {
            Dictionary<string, Level.LevelStatus> levelStatuses = new Dictionary<string, Level.LevelStatus>();
            AccountManager.UnpackLevelScores(jsonLevels, levelStatuses, false);

            int totalScore = 0;
            foreach (Level.LevelStatus status in levelStatuses.Values)
            {
                totalScore += status.score;
            }
            return totalScore;
        }
        return -1;
    }

    public CharacterJaltaria GetCharacter(GameObject chrGO)
    {
        JSONObject characterInfo = new JSONObject();
        characterInfo.AddField("xp", JsonUtils.GetFieldIntFromJSON(userJson, "selectedCharXP", 0));
        characterInfo.AddField("selectedtier", JsonUtils.GetFieldIntFromJSON(userJson, "selectedCharTier", 0));
        // Only one tier value is present in the JSON, so it fills both selected and unlocked tier.
        // Missing fields default to 0.
        characterInfo.AddField("unlockedtier", JsonUtils.GetFieldIntFromJSON(userJson, "selectedCharTier", 0));
        characterInfo.AddField("characterid", JsonUtils.GetFieldIntFromJSON(userJson, "selectedChar", 0));
        return CharacterJaltaria.FromJSON(chrGO, characterInfo);
    }
}
