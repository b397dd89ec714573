using UnityEngine;

public class CheckpointTest_HidePlayerController : MonoBehaviour {
	
	// A feeble attempt at separating presentation (animation) from game logic (collisions)


	public PlayerController playerController;
	
	public Animation checkPointAnimation;
	
	public Transform characterAnimationRoot;
	
	public GameObject standInPlayerGO;
	
	
	void OnEnable()
	{
		// to ensure that the CP prefabs don't always ahve the player visible by default (bad editor setup)
		standInPlayerGO.SetActive(false);
		
		// Assuming there is only one controller
		playerController = FindObjectOfType(typeof(PlayerController)) as PlayerController;
		
		// Static event: every controller hears every entry zone; OnDisable must remove this
		// handler.
		PlayerCheckpointCollider.OnPlayerEnter += OnCinematicVolumeEnter;
	}
	void OnDisable()
	{
		PlayerCheckpointCollider.OnPlayerEnter -= OnCinematicVolumeEnter;
	}
	private void OnCinematicVolumeEnter(Transform inTransform)
	{
		if (playerController != null ) {
			playerController.enabled = false;
			
			if(characterAnimationRoot != null)
			{
				playerController.transform.parent = characterAnimationRoot.transform;
				
			}
			
			// Snaps the player to the rig origin; with no rig, this zeroes it within its current
			// parent.
			playerController.transform.localPosition = Vector3.zero;
			
			playerController.IsVisible = false;
			
			standInPlayerGO.SetActive(true);
		}
		
		if ( checkPointAnimation != null )
		{
			checkPointAnimation.Play();
		}
		
	}
	public void OnCinematicVolumeExit()
	{
		if ( playerController != null ) {
			
			{
				playerController.enabled = true;
				playerController.IsVisible = true;
				// Unparenting keeps the world position the rig animation left.
				playerController.transform.parent = null;
				standInPlayerGO.SetActive(false);
			}
		}
	}
}
