/*
 * Boss condition that mirrors the controller's IsPlayingIntro property as Success or Failure.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace BehaviorDesigner.Runtime.Tasks.Basic.UnityCharacterController
{
	[TaskDescription("Returns Success if boss has played his intro")]
	[TaskCategory("BossController")]
	public class IsPlayingIntro : BossConditional
	{
		public override TaskStatus OnUpdate ()
		{
			if(base.OnUpdate() == TaskStatus.Failure){
				return TaskStatus.Failure;
			}
			bool isPlaying = bossController.IsPlayingIntro;
			return (isPlaying) ? TaskStatus.Success : TaskStatus.Failure;
		}
	}
}
