using UnityEngine;

/// <summary>
/// Helpers for buf groups read from data files.
/// </summary>
public static class BufGroupUtils
{
	/// <summary>
	/// Adds every group of the JSON array under target, with a BufManager on target to instance
	/// them. With skipExisting, a group whose "name" is already a child group of target is left
	/// out, so applying the same array again adds nothing.
	/// </summary>
	public static void ApplyBufGroupsJSONArray(JSONObject bufGroupsJson, Component target, bool skipExisting = false, bool fetchingStats = false)
	{
		GameObject targetObject = target.gameObject;
		if (targetObject.GetComponent<BufManager>() == null)
		{
			targetObject.AddComponent<BufManager>();
		}

		BufGroup[] existing = targetObject.GetComponentsInChildren<BufGroup>(true);
		foreach (JSONObject groupJson in bufGroupsJson.list)
		{
			if (skipExisting)
			{
				JSONObject nameField = JsonUtils.FindKeyInJSON(groupJson, "name", JSONObject.Type.STRING);
				if (nameField && System.Array.Exists(existing, group => group.name == nameField.str))
				{
					continue;
				}
			}
			BufGroup.FromJSON(groupJson, targetObject, fetchingStats);
		}
	}
}
