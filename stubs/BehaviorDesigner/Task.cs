// Replacement for the Behavior Designer runtime (called members only): the base of every task.
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks
{
	/// <summary>
	/// A node run by a Behavior: OnAwake once when the tree is first enabled, OnStart each time the
	/// task becomes active, OnUpdate every tick until it returns Success or Failure, then OnEnd.
	/// OnPause and OnReset are only there for the tasks that override them: the tree is never
	/// paused or reset.
	/// </summary>
	public abstract class Task
	{
		protected GameObject gameObject;
		protected Transform transform;

		public Behavior Owner { get; private set; }

		internal bool awoken;

		internal void SetOwner(Behavior owner)
		{
			Owner = owner;
			gameObject = owner.gameObject;
			transform = owner.transform;
		}

		public virtual void OnAwake()
		{
		}

		public virtual void OnStart()
		{
		}

		public virtual TaskStatus OnUpdate()
		{
			return TaskStatus.Success;
		}

		public virtual void OnEnd()
		{
		}

		public virtual void OnPause(bool paused)
		{
		}

		public virtual void OnReset()
		{
		}
	}
}
