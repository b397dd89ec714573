/*
 * Holds the player and opponent character and pet preview anchors behind a static Instance that is
 * set in Awake and cleared on destroy only if it still points here.
 */
using UnityEngine;

public class PreviewCameraParent : MonoBehaviour
{
	public CharacterPreviewAnchor playerCharacterPreviewAnchor;

	public CharacterPreviewAnchor opponentCharacterPreviewAnchor;

	public PetPreviewAnchor playerPetPreviewAnchor;

	public PetPreviewAnchor opponentPetPreviewAnchor;

	public static PreviewCameraParent Instance { get; protected set; }

	protected void Awake()
	{
		Instance = this;
	}

	protected void OnDestroy()
	{
		if (Instance == this)
		{
			Instance = null;
		}
	}
}
