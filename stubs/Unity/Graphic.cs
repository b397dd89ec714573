// Stand-in for the Unity engine API (UnityEngine.UI.Graphic).
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	// Nothing is drawn: the graphic keeps what is set on it, and dirtying it rebuilds nothing.
	public abstract class Graphic : UIBehaviour
	{
		Color m_Color = Color.white;
		Material m_Material;

		public virtual Color color
		{
			get { return m_Color; }
			set { m_Color = value; }
		}

		public virtual Material material
		{
			get { return m_Material; }
			set { m_Material = value; }
		}

		public RectTransform rectTransform
		{
			get { return transform as RectTransform; }
		}

		// the nearest canvas at or above this object
		public Canvas canvas
		{
			get { return GetComponentInParent<Canvas>(); }
		}

		// Nothing is drawn, so there is nothing to fade.
		public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
		{
		}

		public virtual void SetAllDirty()
		{
		}

		public Rect GetPixelAdjustedRect()
		{
			Canvas c = canvas;
			if (!c || !c.pixelPerfect)
				return rectTransform.rect;
			return RectTransformUtility.PixelAdjustRect(rectTransform, c);
		}

		// Pre-5.2 mesh hook: subclasses add their quads' vertices to vbo.
		[Obsolete("Use OnPopulateMesh instead.")]
		protected virtual void OnFillVBO(List<UIVertex> vbo)
		{
		}
	}
}
