/*
 * UI image that draws its sprite as one full quad and lets its tint and size be edited through
 * serialized fields. Awake seeds those fields from the current color and rect size. Update pushes
 * them back to the graphic and marks it dirty only when a watched value differs from the copy
 * taken on the previous apply. GetAdjustedRect scales the rect by the two scalar fields.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Sprites;
using UnityEngine.UI;

public class QuadSprite : ImageJaltaria
{
	[SerializeField]
	protected Color tint;

	[SerializeField]
	protected float width;

	[SerializeField]
	protected float height;

	[SerializeField]
	protected float widthScalar = 1f;

	[SerializeField]
	protected float heightScalar = 1f;

	protected float oldAlpha;

	protected float oldWidth;

	protected float oldWidthScalar;

	protected float oldHeight;

	protected float oldHeightScalar;

	protected override void Awake()
	{
		base.Awake();
		// Seeding from the current state means the first Update change check compares against
		// zeros and applies these values at once, leaving the graphic as it was.
		tint = color;
		width = base.rectTransform.sizeDelta.x;
		height = base.rectTransform.sizeDelta.y;
	}

	private void Update()
	{
		// Only the tint's alpha is watched, so a change to red, green or blue alone is not applied
		// until some watched value also changes.
		if (tint.a != oldAlpha || width != oldWidth || widthScalar != oldWidthScalar || height != oldHeight || heightScalar != oldHeightScalar)
		{
			color = tint;
			// The scalars are not part of sizeDelta. Changing them only marks the graphic dirty,
			// and they take effect through GetAdjustedRect.
			base.rectTransform.sizeDelta = new Vector2(width, height);
			oldAlpha = tint.a;
			oldWidth = width;
			oldWidthScalar = widthScalar;
			oldHeight = height;
			oldHeightScalar = heightScalar;
			SetAllDirty();
		}
	}

	[Obsolete("This is an obsolete method")]
	protected override void OnFillVBO(List<UIVertex> vbo)
	{
		UIVertex simpleVert = UIVertex.simpleVert;
		simpleVert.color = color;
		Vector4 drawingDimensions = GetDrawingDimensions(preserveAspect);
		// With no sprite, every vertex gets UV (0, 0).
		Vector4 outerUV = (!(overrideSprite != null)) ? Vector4.zero : DataUtility.GetOuterUV(overrideSprite);
		simpleVert.position = new Vector3(drawingDimensions.x, drawingDimensions.y);
		simpleVert.uv0 = new Vector2(outerUV.x, outerUV.y);
		vbo.Add(simpleVert);
		simpleVert.position = new Vector3(drawingDimensions.x, drawingDimensions.w);
		simpleVert.uv0 = new Vector2(outerUV.x, outerUV.w);
		vbo.Add(simpleVert);
		simpleVert.position = new Vector3(drawingDimensions.z, drawingDimensions.w);
		simpleVert.uv0 = new Vector2(outerUV.z, outerUV.w);
		vbo.Add(simpleVert);
		simpleVert.position = new Vector3(drawingDimensions.z, drawingDimensions.y);
		simpleVert.uv0 = new Vector2(outerUV.z, outerUV.y);
		vbo.Add(simpleVert);
	}

	public override Rect GetAdjustedRect()
	{
		Rect result;
		// The pixel-snapped rect is used only on a pixel-perfect canvas.
		if (!base.canvas || !base.canvas.pixelPerfect)
		{
			result = base.rectTransform.rect;
		}
		else
		{
			result = RectTransformUtility.PixelAdjustRect(base.rectTransform, base.canvas);
		}
		// For example, a 200 by 100 rect with widthScalar 0.5 and heightScalar 1 yields 100 by
		// 100.
		result.width *= widthScalar;
		result.height *= heightScalar;
		return result;
	}
}
