using UnityEngine;

public class SlowConnection : MonoBehaviour
{
    public WaitingBoxUI waitingBox;


	#region MB

	void Start()
	{
        // Starts hidden and stays hidden until a speed change flags the connection as slow.
        gameObject.SetActive(false);
        ClientRequests.Instance.OnConnectionSpeedChange -= HandleSlowConnection;
        ClientRequests.Instance.OnConnectionSpeedChange += HandleSlowConnection;
	}

	void OnDestroy()
	{
        if (ClientRequests.Instance != null)
        {
            ClientRequests.Instance.OnConnectionSpeedChange -= HandleSlowConnection;
        }
	}

	#endregion
    #region Delegates

    private void HandleSlowConnection(bool flaggedSlow)
    {
        //Upon contact with power users who don't wait for the box to disappear and then click other buttons, we need another condition on this.
        if(flaggedSlow && waitingBox != null && waitingBox.gameObject.activeInHierarchy)
        {
            return;
        }
        else
        {
            gameObject.SetActive(flaggedSlow);
        }
    }

    #endregion
}
