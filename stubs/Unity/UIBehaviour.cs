// Stand-in for the Unity engine API (UnityEngine.EventSystems.UIBehaviour).
namespace UnityEngine.EventSystems
{
	// The engine sends these lifecycle messages by reflection to the most-derived declaration, so
	// a subclass's override runs and reaches these through base calls.
	public abstract class UIBehaviour : MonoBehaviour
	{
		protected virtual void Awake()
		{
		}

		protected virtual void OnEnable()
		{
		}

		protected virtual void Start()
		{
		}

		protected virtual void OnDisable()
		{
		}

		protected virtual void OnDestroy()
		{
		}

		public virtual bool IsActive()
		{
			return isActiveAndEnabled;
		}
	}
}
