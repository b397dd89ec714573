using System.Text;
using UnityEngine.UI;

/// <summary>
/// The vendors window: the vendors' names, a line each, and the stock of the vendor chosen, a line
/// a slot (a slot bought is left blank, so lines keep their slot's index). The vendor and slot
/// buttons pass their line's index.
/// </summary>
public class VendorSelectWindow : BaseWindow
{
	public Text vendorsText;
	public Text stockText;

	protected VendorManager.VendorInstance vendor;

	public override void Init(BaseWindowFactory f, WindowStackEntry w, bool editorMode = false)
	{
		base.Init(f, w, editorMode);
		VendorManager.OnVendorInventoryReceived += ForceRefresh;
	}

	protected override void OnDestroy()
	{
		VendorManager.OnVendorInventoryReceived -= ForceRefresh;
		base.OnDestroy();
	}

	public override void UpdateDisplay(string sceneKey)
	{
		StringBuilder lines = new StringBuilder();
		foreach (VendorManager.VendorInstance each in VendorManager.GetVendorsAsList())
		{
			lines.AppendLine(LocalizationManager.Instance.GetLocalizedString(each.nameKey, each.vendorID));
		}
		vendorsText.text = lines.ToString();

		lines.Length = 0;
		if (vendor != null && vendor.VendorAvailable())
		{
			foreach (VendorManager.VendorItem stock in vendor.inventory)
			{
				StatItemJaltaria item = InventoryManager.GetItemById(stock.itemId);
				if (!stock.purchased && item != null)
				{
					lines.AppendFormat("{0} x{1}", LocalizationManager.Instance.GetLocalizedString(item.LootItem.nameKey, item.LootItem.name), stock.count);
				}
				lines.AppendLine();
			}
		}
		stockText.text = lines.ToString();

		base.UpdateDisplay(sceneKey);
	}

	/// <summary>
	/// A vendor's button: the visit is recorded, its stock shown and its latest asked for.
	/// </summary>
	public void HandleVendorClick(int index)
	{
		vendor = VendorManager.GetVendorsAsList()[index];
		AccountManager.Instance.VisitedParticularVendor(vendor.vendorID);
		VendorManager.Instance.RequestVendorInventory(vendor.vendorID);
		ForceRefresh();
	}

	/// <summary>
	/// A stock line's button; the account the server answers refreshes the window.
	/// </summary>
	public void HandleBuyClick(int slot)
	{
		VendorManager.Instance.PurchaseItemFromVendor(vendor.vendorID, slot);
	}

	public void HandleRefreshClick()
	{
		VendorManager.Instance.RefreshVendor(vendor.vendorID);
	}
}
