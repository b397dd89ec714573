using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Sprites;
using UnityEngine.UI;

/// <summary>
/// Image drawing only the left or right half of its sprite, stretched over its rect: the combo
/// counter breaks a digit into two such halves.
/// </summary>
public class ImageSplit : ImageJaltaria
{
	public bool rightHalf;

	[Obsolete("This is an obsolete method")]
	protected override void OnFillVBO(List<UIVertex> vbo)
	{
		UIVertex vert = UIVertex.simpleVert;
		vert.color = color;
		Vector4 dims = GetDrawingDimensions(preserveAspect);
		// Without a sprite, every UV is zero.
		Vector4 uv = (overrideSprite == null) ? Vector4.zero : DataUtility.GetOuterUV(overrideSprite);
		float uvMid = (uv.x + uv.z) * 0.5f;
		float uMin = rightHalf ? uvMid : uv.x;
		float uMax = rightHalf ? uv.z : uvMid;
		// Bottom-left, top-left, top-right, bottom-right, as QuadSprite adds them.
		vert.position = new Vector3(dims.x, dims.y);
		vert.uv0 = new Vector2(uMin, uv.y);
		vbo.Add(vert);
		vert.position = new Vector3(dims.x, dims.w);
		vert.uv0 = new Vector2(uMin, uv.w);
		vbo.Add(vert);
		vert.position = new Vector3(dims.z, dims.w);
		vert.uv0 = new Vector2(uMax, uv.w);
		vbo.Add(vert);
		vert.position = new Vector3(dims.z, dims.y);
		vert.uv0 = new Vector2(uMax, uv.y);
		vbo.Add(vert);
	}
}
