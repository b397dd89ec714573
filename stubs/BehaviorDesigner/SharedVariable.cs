// Replacement for the Behavior Designer runtime (called members only): the untyped base of shared variables.
namespace BehaviorDesigner.Runtime
{
	/// <summary>
	/// A value that tasks and their Behavior can share. Name is null for a task's own, unshared value.
	/// </summary>
	public abstract class SharedVariable
	{
		public string Name { get; set; }

		public abstract object GetValue();

		public abstract void SetValue(object value);
	}
}
