using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Image whose drawn rect comes from the overridable GetAdjustedRect, so subclasses (QuadSprite)
/// can resize what is drawn without touching the RectTransform.
/// </summary>
public class ImageJaltaria : Image
{
	/// <summary>
	/// The rect the sprite is drawn into, in local space: the pixel-adjusted rect by default.
	/// </summary>
	public virtual Rect GetAdjustedRect()
	{
		return GetPixelAdjustedRect();
	}

	/// <summary>
	/// The drawn quad as (xMin, yMin, xMax, yMax) in local space. With shouldPreserveAspect the
	/// quad is shrunk along one axis to the sprite's aspect ratio and stays centred, e.g. a 100x50
	/// sprite in a 100x100 rect gives a 100x50 quad in the middle.
	/// </summary>
	protected Vector4 GetDrawingDimensions(bool shouldPreserveAspect)
	{
		Rect r = GetAdjustedRect();
		float x = r.xMin;
		float y = r.yMin;
		float width = r.width;
		float height = r.height;

		Sprite activeSprite = overrideSprite;
		if (shouldPreserveAspect && activeSprite != null && activeSprite.rect.width > 0f && activeSprite.rect.height > 0f && width > 0f && height > 0f)
		{
			float spriteRatio = activeSprite.rect.width / activeSprite.rect.height;
			float rectRatio = width / height;
			if (spriteRatio > rectRatio)
			{
				float oldHeight = height;
				height = width / spriteRatio;
				y += (oldHeight - height) * 0.5f;
			}
			else
			{
				float oldWidth = width;
				width = height * spriteRatio;
				x += (oldWidth - width) * 0.5f;
			}
		}

		Vector4 dimensions = Vector4.zero;
		dimensions.x = x;
		dimensions.y = y;
		dimensions.z = x + width;
		dimensions.w = y + height;
		return dimensions;
	}
}
