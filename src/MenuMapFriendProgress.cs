/*
 * Holds one friend's identity and three current mission slots.
 */
using UnityEngine;

public class MenuMapFriendProgress
{
	public string 			name;
	public long 			userAccountId = -1;
	public string 			facebookId = string.Empty;
	public LevelDetails[]	currentMissions = new LevelDetails[3];
}
