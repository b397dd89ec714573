/*
 * A button that shows the gem sprite for a rarity and raises a static event carrying itself when
 * touched.
 */
using UnityEngine;
using UnityEngine.UI;

public class LootGemButton : ButtonBase
{
	public delegate void LootGemEvent( LootGemButton button );
	public static event LootGemEvent OnLootGemClick;

	public UnityEngine.UI.Image gemButtonImage;
    
	public Sprite[] gemIcons = new Sprite[5];

    protected LootItem.Rarity rarity = LootItem.Rarity.UNKNOWN;

    public LootItem.Rarity Rarity
    {
        get
        {
            return rarity;
        }

        set
        {
            rarity = value;

            // Rarity values above 4 are stored but leave the sprite unchanged, because gemIcons is
            // sized for five entries, indices 0 to 4.
            if (gemButtonImage != null
                && (int)rarity <= 4)
            {
                gemButtonImage.sprite = gemIcons[(int)rarity];
            }
        }
    }

	public override void OnTouch()
	{
	    base.OnTouch();

		// Subscribers receive the button itself, so they can read its Rarity.
		if ( OnLootGemClick != null )
		{
			OnLootGemClick( this );
		}
	}
} //end class
