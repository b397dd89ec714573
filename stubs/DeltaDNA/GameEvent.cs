// Plain stand-in for the deltaDNA analytics SDK: one analytics event with its parameters.
using System.Collections.Generic;

namespace DeltaDNA
{
	public class GameEvent
	{
		public string Name { get; private set; }

		public Dictionary<string, object> Parameters { get; private set; }

		public GameEvent(string name)
		{
			Name = name;
			Parameters = new Dictionary<string, object>();
		}

		/// <summary>Sets a parameter; a later value for the same key replaces the earlier one.</summary>
		public GameEvent AddParam(string key, object value)
		{
			Parameters[key] = value;
			return this;
		}
	}
}
