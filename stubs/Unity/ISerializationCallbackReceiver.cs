// Stand-in for the Unity engine API (UnityEngine.ISerializationCallbackReceiver).
namespace UnityEngine
{
	public interface ISerializationCallbackReceiver
	{
		void OnBeforeSerialize();

		void OnAfterDeserialize();
	}
}
