using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Where-to-find entry for a vendor that sells the item. Its button opens the vendor selection.
/// </summary>
public class VendorSourceUI : MonoBehaviour
{
	public Text vendorNameText;

	protected VendorManager.VendorInstance vendor;

	public void Init(VendorManager.VendorInstance vendorIn)
	{
		vendor = vendorIn;
		vendorNameText.text = LocalizationManager.Instance.GetLocalizedString(vendor.nameKey, vendor.vendorID);
	}

	public void OnGoButtonClick()
	{
		UIStateManager.Instance.PushWindow(UIStateManager.Instance.CurrentSceneName, "VendorSelectWindow");
	}
}
