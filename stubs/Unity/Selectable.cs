// Stand-in for the Unity engine API (UnityEngine.UI.Selectable).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	// No transitions are played: the colors are kept, and pointer events change nothing here.
	public class Selectable : UIBehaviour
	{
		// of the colors only normalColor is read back; it starts white
		ColorBlock m_Colors = new ColorBlock { normalColor = Color.white };
		bool m_Interactable = true;
		Graphic m_TargetGraphic;

		public ColorBlock colors
		{
			get { return m_Colors; }
			set { m_Colors = value; }
		}

		public bool interactable
		{
			get { return m_Interactable; }
			set { m_Interactable = value; }
		}

		// the target graphic when it is an Image
		public Image image
		{
			get { return m_TargetGraphic as Image; }
		}

		protected override void Awake()
		{
			base.Awake();
			if (m_TargetGraphic == null)
				m_TargetGraphic = GetComponent<Graphic>();
		}

		// Interactable unless switched off here or on a CanvasGroup above.
		internal bool IsInteractable()
		{
			if (!m_Interactable)
				return false;
			for (Transform t = transform; t != null; t = t.parent)
			{
				foreach (CanvasGroup group in t.GetComponents<CanvasGroup>())
				{
					if (!group.interactable)
						return false;
				}
			}
			return true;
		}

		public virtual void OnPointerDown(PointerEventData eventData)
		{
		}

		public virtual void OnPointerUp(PointerEventData eventData)
		{
		}

		public virtual void OnPointerEnter(PointerEventData eventData)
		{
		}

		public virtual void OnPointerExit(PointerEventData eventData)
		{
		}
	}
}
