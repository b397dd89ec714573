/*
 * Picks a random wait between the min and max on start and succeeds once that much time has
 * passed, moving the start time forward across pauses so paused time is not counted.
 */
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks
{
	[TaskDescription("Waits a random amount of time. The task will return running until the task is done waiting." +
        " It will return success after the wait time has elapsed.")]
    [TaskIcon("{SkinColor}WaitIcon.png")]
    public class RandomWait : Action
    {
        [Tooltip("The min amount of time to wait")]
        public SharedFloat waitTimeMin = 1f;
		[Tooltip("The max amount of time to wait")]
		public SharedFloat waitTimeMax = 1f;

		private float startTime;
        private float pauseTime;
		private float waitTime;

		public override void OnStart()
        {
            startTime = Time.time;
			waitTime = Random.Range(waitTimeMin.Value, waitTimeMax.Value);
		}

        public override TaskStatus OnUpdate()
        {
            if (startTime + waitTime < Time.time) {
                return TaskStatus.Success;
            }

            return TaskStatus.Running;
        }

        // Stop the wait time.
        public override void OnPause(bool paused)
        {
            if (paused) {
                pauseTime = Time.time;
            } else {
                // Started at 5 s with a 2 s wait, paused at 6 s and resumed at 8 s, the start
                // moves to 7 s and the wait ends after 9 s.
                startTime += Time.time - pauseTime;
            }
        }

        public override void OnReset()
        {
			waitTime = 1;
		}
    }
}
