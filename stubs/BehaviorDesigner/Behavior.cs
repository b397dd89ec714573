// Replacement for the Behavior Designer runtime (called members only): the component that runs a tree of tasks.
using System;
using System.Collections.Generic;
using System.Reflection;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace BehaviorDesigner.Runtime
{
	/// <summary>
	/// Runs its tasks as a sequence, one tick per Update while enabled: the active task gets OnUpdate
	/// until it returns Success (the next task starts in the same tick) or Failure (the tree stops).
	/// The tree stops after its last task; EnableBehavior starts it again from the first task, and
	/// with RestartWhenComplete a stopped tree starts again by itself on the next tick. A Behavior
	/// given an ExternalBehavior makes its own tasks from it when it wakes.
	/// Variables are shared by name: a task field of a shared type whose Name (or, when unnamed,
	/// whose field name) matches a variable of this Behavior holds that very variable, so
	/// SetVariableValue reaches every task that uses it.
	/// </summary>
	public class Behavior : MonoBehaviour
	{
		private readonly List<Task> tasks = new List<Task>();
		private readonly Dictionary<string, SharedVariable> variables = new Dictionary<string, SharedVariable>();
		private int activeIndex = -1;
		private bool restartPending;
		[SerializeField]
		private ExternalBehavior externalBehavior;
		[SerializeField]
		private bool restartWhenComplete;
		// Counts starts and stops, so Update sees when a task stopped or restarted the tree itself.
		private int run;

		public ExternalBehavior ExternalBehavior
		{
			get { return externalBehavior; }
			set { externalBehavior = value; }
		}

		public bool RestartWhenComplete
		{
			get { return restartWhenComplete; }
			set { restartWhenComplete = value; }
		}

		protected virtual void Awake()
		{
			if (externalBehavior != null && tasks.Count == 0)
			{
				externalBehavior.Deserialize(this);
			}
		}

		/// <summary>Appends a task to the sequence this Behavior runs.</summary>
		public void AddTask(Task task)
		{
			task.SetOwner(this);
			tasks.Add(task);
			BindVariables(task);
		}

		private SharedVariable GetVariable(string name)
		{
			SharedVariable variable;
			variables.TryGetValue(name, out variable);
			return variable;
		}

		/// <summary>
		/// Sets the variable called name; when there is none yet, one of the value's shared type is
		/// made (float, int, bool or Vector3 values, the ones the callers set).
		/// </summary>
		public void SetVariableValue(string name, object value)
		{
			SharedVariable variable = GetVariable(name);
			if (variable != null)
			{
				variable.SetValue(value);
				return;
			}
			if (value is float) variable = new SharedFloat();
			else if (value is int) variable = new SharedInt();
			else if (value is bool) variable = new SharedBool();
			else if (value is Vector3) variable = new SharedVector3();
			else
			{
				Debug.LogWarning("Behavior.SetVariableValue: no shared variable type for the value of " + name);
				return;
			}
			variable.Name = name;
			variable.SetValue(value);
			variables[name] = variable;
			foreach (Task task in tasks)
			{
				BindVariables(task);
			}
		}

		/// <summary>Starts the tree from its first task, unless it is running.</summary>
		public void EnableBehavior()
		{
			restartPending = false;
			if (activeIndex >= 0)
			{
				return;
			}
			foreach (Task task in tasks)
			{
				BindVariables(task);
				if (!task.awoken)
				{
					task.awoken = true;
					task.OnAwake();
				}
			}
			if (tasks.Count > 0)
			{
				run++;
				activeIndex = 0;
				tasks[0].OnStart();
			}
		}

		/// <summary>Stops the tree (the active task gets OnEnd). The callers never pause it (pause is false).</summary>
		public void DisableBehavior(bool pause = false)
		{
			restartPending = false;
			if (activeIndex < 0)
			{
				return;
			}
			Task active = tasks[activeIndex];
			run++;
			activeIndex = -1;
			active.OnEnd();
		}

		protected void Update()
		{
			if (restartPending)
			{
				EnableBehavior();
			}
			while (activeIndex >= 0)
			{
				Task active = tasks[activeIndex];
				int thisRun = run;
				TaskStatus status = active.OnUpdate();
				if (run != thisRun || status == TaskStatus.Running || status == TaskStatus.Inactive)
				{
					return;
				}
				active.OnEnd();
				if (status == TaskStatus.Success && activeIndex + 1 < tasks.Count)
				{
					activeIndex++;
					tasks[activeIndex].OnStart();
				}
				else
				{
					activeIndex = -1;
					restartPending = restartWhenComplete;
				}
			}
		}

		// Points each shared-variable field of the task at the Behavior's variable of its name; a
		// field left null gets a fresh, unshared instance.
		private void BindVariables(Task task)
		{
			for (Type type = task.GetType(); type != null && type != typeof(Task); type = type.BaseType)
			{
				foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (!typeof(SharedVariable).IsAssignableFrom(field.FieldType))
					{
						continue;
					}
					SharedVariable current = (SharedVariable)field.GetValue(task);
					SharedVariable variable = GetVariable(current != null && current.Name != null ? current.Name : field.Name);
					if (variable != null && field.FieldType.IsInstanceOfType(variable))
					{
						field.SetValue(task, variable);
					}
					else if (current == null && !field.FieldType.IsAbstract)
					{
						field.SetValue(task, Activator.CreateInstance(field.FieldType));
					}
				}
			}
		}
	}
}
