/*
 * On Start, opens the bug report window after every third mission this run, for example at 3 or 6
 * but not at 0.
 */
using UnityEngine;

public class FeedbackGadget : MonoBehaviour
{
    public string sceneKey;
   
    public bool showEvery3Missions = true;
    
    void Start()
    {
        if (showEvery3Missions == true && AccountManager.Instance.MissionCountThisRun > 0 && AccountManager.Instance.MissionCountThisRun % 3 == 0)
        {
            UIStateManager.Instance.PushWindow(sceneKey, "BugReport");
        }
    }
    
}
