/*
 * Checks that a RandomWait whose minimum and maximum are both set to 2 seconds through tree
 * variables holds the next task back until about 2 seconds of engine time.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class BehaviorTaskTests
{
	class Reached : Action
	{
		public bool started;
		public override void OnStart() { started = true; }
	}

	[Fact]
	public void RandomWaitRunsForTheTimeSetThroughTheBehavior()
	{
		EngineHost.Reset();
		GameObject bot = new GameObject("bot");
		BehaviorTree tree = bot.AddComponent<BehaviorTree>();
		Reached after = new Reached();
		tree.AddTask(new RandomWait());
		tree.AddTask(after);
		tree.SetVariableValue("waitTimeMin", 2f);
		tree.SetVariableValue("waitTimeMax", 2f);
		tree.EnableBehavior();

		EngineHost.RunFrames(60);
		Assert.False(after.started);
		Assert.True(EngineHost.RunUntil(() => after.started, 5f));
		// With both bounds at 2, the wait ends at 2 seconds, and a frame's overshoot is allowed.
		Assert.InRange(Time.time, 2f, 2.2f);
	}
}
