/*
 * Shows a list of recipes and gives each entry its RecipeRecord by index; UpdateList keeps a
 * reference to the list it is given.
 */
using System.Collections.Generic;
using UnityEngine;

public class RecipeList : ListBase
{
	private List<RecipeRecord> recipes = new List<RecipeRecord>();
	
	public override int ListEntryCount
	{
		get
		{
			return recipes.Count;
		}
	}
	
	public void UpdateList (List<RecipeRecord> recipes)
	{
		this.recipes = recipes;
		UpdateList();
	}
	
	protected override void InitListEntry (ListItemBase listEntry, int index)
	{
		base.InitListEntry(listEntry, index);
		
		((RecipeListItem)listEntry).Item = recipes[index];
	}
}
