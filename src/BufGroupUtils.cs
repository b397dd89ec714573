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
		if (bufGroupsJson == null || target == null || bufGroupsJson.type != JSONObject.Type.ARRAY)
		{
			return;
		}

		GameObject targetObject = target.gameObject;
		if (targetObject.GetComponent<BufManager>() == null)
		{
			targetObject.AddComponent<BufManager>();
		}

		BufGroup[] existing = targetObject.GetComponentsInChildren<BufGroup>(true);
		foreach (JSONObject groupJson in bufGroupsJson.list)
		{
			if (groupJson.type != JSONObject.Type.OBJECT)
			{
				continue;
			}
			if (skipExisting)
			{
				JSONObject nameField = JsonUtils.FindKeyInJSON(groupJson, "name", JSONObject.Type.STRING);
				bool found = false;
				if (nameField)
				{
					foreach (BufGroup group in existing)
					{
						if (group.name == nameField.str)
						{
							found = true;
							break;
						}
					}
				}
				if (found)
				{
					continue;
				}
			}
			BufGroup.FromJSON(groupJson, targetObject, fetchingStats);
		}
	}
}
