/*
 * Shows loot in a horizontally scrolling grid, one entry per distinct item with its stack count.
 * UpdateList filters by type and rarity, counts duplicates, sorts with CompareLoot and forces the
 * ScrollRect layout before scaling once. LateUpdate then rescales every entry each frame by its
 * distance from the viewport centre through ScalingInventoryListItem.DoScale.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Specialized;
using System.Collections.Generic;

public class ScalingLootList : ListBase
{
    public     float                                           scaleFactor     = 1.5f;
    public     float                                           falloff = 1.3f;  

        // Loot item by stack count
	private Dictionary<StatItemJaltaria, int> stackedLoot   = new Dictionary<StatItemJaltaria, int>();
	/// <summary>
	/// sortedLoot holds each distinct item once in display order; stackedLoot maps each item to its
	/// count, and the list count comes from sortedLoot.
	/// </summary>
	private List<StatItemJaltaria>            sortedLoot = new List<StatItemJaltaria>();

    public override int ListEntryCount
    {
        get
        {
            return sortedLoot.Count;
        }
    }

    /// <summary>
    /// Orders non-components first, then items that are new with a quantity of at most one, then
    /// higher rarity, then name.
    /// </summary>
    public int CompareLoot( StatItemJaltaria a, StatItemJaltaria b ) {
        int compare = 0;
        
        // Check 0: Placing non-component items above components
		bool isANonBoss      = (a.LootItem.type != LootItem.ItemType.COMPONENT);
		bool isBNonBoss      = (b.LootItem.type != LootItem.ItemType.COMPONENT);
        
		if ( isANonBoss && !isBNonBoss )
        {
            compare = -1;
        }
        else if ( !isANonBoss && isBNonBoss )
        {
            compare = 1;
        }
        else
        {
            // If both are components, or both are not, don't do the 
            // extra sorting step
            compare = 0;
        }

		if ( compare == 0 ) {
			bool AisNew = AccountManager.Instance.ItemIsNew(a.itemId) && AccountManager.Instance.GetInventoryQuantityByItemId(a.itemId) <= 1;
			bool BisNew = AccountManager.Instance.ItemIsNew(b.itemId) && AccountManager.Instance.GetInventoryQuantityByItemId(b.itemId) <= 1;
			if (AisNew && !BisNew) {
				compare = -1;
			}
			else if (!AisNew && BisNew) {
				compare = 1;
			}
			else {
				compare = 0;
			}
		}


        // Check 1: Higher rarity above the lower rarity.
        if ( compare == 0 )
        {
            // CompareTo is negated so higher rarity sorts first: rarities 3 and 1 give a positive
            // CompareTo, turned negative, placing a first.
            compare = a.LootItem.rarity.CompareTo( b.LootItem.rarity ) * -1;
        }
        


        // Last Check (catch all from the previous unchecked cases: Alphabetically order by name.
        if ( compare == 0 )
        {
            compare = a.LootItem.name.CompareTo( b.LootItem.name );
        }

        return compare;
    }

	public void UpdateList( List<StatItemJaltaria> loot, BitVector32 rarityMask ) {
		this.sortedLoot = new List<StatItemJaltaria>();
		this.stackedLoot = new Dictionary<StatItemJaltaria, int>();

		foreach (StatItemJaltaria item in loot) {
			// BitVector32 indexed by an int tests that mask's bits: rarity 2 gives mask 4, true
			// only when bit 2 is set. A repeated item only raises its count.
			if (ShouldDisplayItem(item) && rarityMask[1 << (int)item.LootItem.rarity]) {
				if (!stackedLoot.ContainsKey(item)) {
					stackedLoot.Add(item, 1);
					sortedLoot.Add(item);
				}
				else {
					stackedLoot[item]++;
				}
			}
		}

		sortedLoot.Sort(CompareLoot);

		UpdateList();

        // Layout is recalculated and rebuilt right away so the normalized position read below
        // reflects the new content.
        ScrollRect scrollRect = gameObject.GetComponent<ScrollRect>();
        if (scrollRect != null) {
            scrollRect.CalculateLayoutInputHorizontal();
            scrollRect.CalculateLayoutInputVertical();
            scrollRect.SetLayoutHorizontal();
            scrollRect.SetLayoutVertical();
            scrollRect.LayoutComplete();
            scrollRect.Rebuild(CanvasUpdate.Layout);

            DoScaling( scrollRect.horizontalNormalizedPosition);
        }
	}

	protected override void InitListEntry(ListItemBase listEntry, int index) {
		base.InitListEntry(listEntry, index);
		StatItemJaltaria item = sortedLoot[index];

		ScalingInventoryListItem inventoryLI = (ScalingInventoryListItem)listEntry;
		inventoryLI.Init(item, false, stackedLoot[item]);

		// The item is marked seen right after its entry is initialised.
		AccountManager.Instance.MarkNewItemSeen(item.itemId);
	}

	public static bool ShouldDisplayItem(StatItemJaltaria item) {
		return (item.LootItem.type == LootItem.ItemType.AMMO || 
				item.LootItem.type == LootItem.ItemType.COMPONENT || 
				item.LootItem.type == LootItem.ItemType.CARD || 
				item.LootItem.type == LootItem.ItemType.EQUIPABLE || 
				item.LootItem.type == LootItem.ItemType.BLUEPRINT);
	}


    /// <summary>
    /// Runs after each frame's scrolling so the scale follows the current position.
    /// </summary>
    void LateUpdate() {
        ScrollRect scrollRect = gameObject.GetComponent<ScrollRect>();
        if (scrollRect != null) {
            DoScaling(scrollRect.horizontalNormalizedPosition);
        }
     }



    public void DoScaling( float inVal ) {
        ScrollRect scrollRect = gameObject.GetComponent<ScrollRect>();
        GridLayoutGroup layout = null;
        RectTransform rt = null;
        if (scrollRect && scrollRect.content) {
            layout = scrollRect.content.gameObject.GetComponent<GridLayoutGroup>();
            rt = gameObject.GetComponent<RectTransform>();
        }

        if( layout != null) {
            // Padding centres the first and last cells in the view: width 800 and cell width 200
            // give 300 on each side.
            layout.padding.left = (int) ((rt.rect.width / 2.0f) - (layout.cellSize.x / 2.0f));
            layout.padding.right = layout.padding.left;
        }


		
        if( scrollRect != null) {
            float  position = inVal;
            // The range handed to Map runs from 0.5 to childCount - 0.5, the centres of the first
            // and last cells, since child i's centre is at i + 0.5.
            position = MathUtils.Map(position, 0, 1, 0.5f, layout.transform.childCount - 0.5f);

            for( int i=0; i<layout.transform.childCount; i++) {
                Transform listTransform = layout.transform.GetChild(i);
                if( listTransform != null) {
                    GameObject listGO = listTransform.gameObject;
                    float delta =  Mathf.Abs( position - (i + 0.5f));
                    // Distance is clamped to falloff before being mapped from 0..falloff onto
                    // 0..1; with falloff 1.3, a child 2 cells away is clamped to 1.3, the end of
                    // the range.
                    delta = Mathf.Clamp( delta, 0, falloff);
                    delta = MathUtils.Map( delta, 0, falloff, 0, 1);

                    ScalingInventoryListItem scalingLI = listGO.GetComponent<ScalingInventoryListItem>();

                    if (scalingLI != null) {
                        scalingLI.DoScale(delta);
                    }
                }
            }

        }
    }
}
