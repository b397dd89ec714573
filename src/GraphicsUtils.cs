/*
 * UI and color helpers: swapping an Image's sprite while keeping its on-screen scale relative to
 * the sprite's pixel size, and parsing hex color strings.
 */
using UnityEngine;

public static class GraphicsUtils
{
    public static void SetSpriteWithRelativeSize(UnityEngine.UI.Image image, Sprite sprite)
    {
        float scaleWidth;
        float scaleHeight;

        if (image.sprite != null)
        {
            // Scale is current display size divided by current sprite pixels; an Image 200 wide
            // showing a 100-pixel sprite gives 2, so a new 64-pixel sprite becomes 128 wide. With
            // no previous sprite the scale is 1, which means native size.
            scaleWidth = image.rectTransform.sizeDelta.x / image.sprite.rect.width;
        }
        else
        {
            scaleWidth = 1f;
        }

        if (image.sprite != null)
        {
            scaleHeight = image.rectTransform.sizeDelta.y / image.sprite.rect.height;
        }
        else
        {
            scaleHeight = 1f;
        }

        image.sprite = sprite;

        image.rectTransform.sizeDelta = new Vector2(scaleWidth*sprite.rect.width, scaleHeight*sprite.rect.height);
    }

    public static Color HexToColor(string hex)
    {
        // After the prefixes are stripped, at least six hex digits are needed; alpha is read only
        // when exactly eight remain and is 255 otherwise. Example: "#FF8000" gives
        // (255,128,0,255).
        hex = hex.Replace("0x", string.Empty);
        hex = hex.Replace("#", string.Empty);
        byte a = 255;
        byte r = byte.Parse(hex.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
        byte g = byte.Parse(hex.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
        byte b = byte.Parse(hex.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);
        if (hex.Length == 8)
        {
            a = byte.Parse(hex.Substring(6, 2), System.Globalization.NumberStyles.HexNumber);
        }
        return new Color32(r, g, b, a);
    }
}
