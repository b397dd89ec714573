/*
 * In play mode, Awake reparents this object under attachmentTarget and keeps its local position,
 * rotation and scale; RevertAttachment moves it back under helperParent. Each move happens only
 * when its target is set, and attached records the result.
 */
using UnityEngine;

[ExecuteInEditMode]
public class AttachmentHelper : MonoBehaviour
{
    public bool previewAttachment = false;          // used to show/hide the attachment while editing the scene
	public Transform helperParent = null;
	public Transform attachmentTarget = null;
    protected bool attached = false;

	// Use this for initialization
	void Awake ()
	{
		if (Application.isPlaying)
		{
            PerformAttachment();
		}
	}

    private void PerformAttachment()
    {
        if (attachmentTarget != null)
        {
            transform.SetParent(attachmentTarget, false);
            attached = true;
        }
    }

    private void RevertAttachment()
    {
        if (helperParent != null)
        {
            transform.SetParent(helperParent, false);
            attached = false;
        }
    }
}
