/*
 * Loot list entry that ScalingLootList scales, fades and moves apart according to its distance
 * from the list's centre, and that also shows the item's type string and primary stats.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScalingInventoryListItem : InventoryListItem
{
    public PrimaryItemStatDisplay statDisplay;
    public  Text                  itemTypeText;
    public RectTransform         scaledElement;
    public CanvasGroup  fadeGroup;
    //shift elements farther out
    public RectTransform shiftUpParent;
    public RectTransform shiftDownParent;
    protected Vector3 upOrigPos;
    protected Vector3 downOrigPos;
    
    public   float                scaleFactor = 1.5f;
    public   float                shiftDistance = 40.0f;

    /// <summary>
    /// Last factor handed to DoScale; -9999 until the first call.
    /// </summary>
    protected float               lastVal = -9999.0f;

    void Start() {
        // Shifts are applied from a zero anchored position, not from wherever the parents were
        // laid out.
        if (shiftUpParent != null) { upOrigPos = Vector2.zero; }
        if (shiftDownParent != null) { downOrigPos = Vector2.zero; }
    }

    /// <summary>
    /// Factor 0 means the entry is centred: scaled to scaleFactor, fully opaque and unshifted; as
    /// factor nears 1, scale returns toward 1, alpha falls toward 0 and the shift grows, e.g.
    /// factor 0.5 with shiftDistance 40 moves the up parent 20 up and the down parent 20 down.
    /// </summary>
    public void DoScale( float factor ) {
        lastVal = factor;
        float scale;
        if(scaledElement != null) {
            scale = MathUtils.Map( factor, 0, 1, scaleFactor, 1);
            scaledElement.transform.localScale = new Vector3( scale, scale, scale);
        }
   
        if(fadeGroup != null) {
            fadeGroup.alpha = Mathf.Clamp( MathUtils.Map( factor, 0,1, 1, 0) , 0, 1);
        }

        //shift the elements outwards
        float shift = factor * shiftDistance;
        if (shiftUpParent != null) {
            shiftUpParent.anchoredPosition = new Vector3(upOrigPos.x, upOrigPos.y + shift, upOrigPos.z);
        }
        if (shiftDownParent != null) {
            shiftDownParent.anchoredPosition = new Vector3(downOrigPos.x, downOrigPos.y - shift, downOrigPos.z);
        }
    }

    protected override void OnStatItemChanged() {
        base.OnStatItemChanged();

        if(statDisplay != null) {
            statDisplay.Init(item);
        }

        itemTypeText.text = item.LootItem.GetItemTypeString();
    }

    /// <summary>
    /// The call-to-action is shown while the account still marks the item as new.
    /// </summary>
    public override bool ShouldShowCTA() {
        return AccountManager.Instance.ItemIsNew(Item.itemId);
    }
}
