/// <summary>
/// The spawn pool a GameObjectFactory takes its objects from. Each group is a PrefabSpawnPool
/// named after the value.
/// </summary>
public enum FactoryPoolGroup
{
	Default,
	Bots
}
