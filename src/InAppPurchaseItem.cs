using UnityEngine;

/// <summary>
/// Real-money product details of a store item, on the same object as its StatItemJaltaria. Added
/// by InAppPurchaseManager for the products the billing service reports.
/// </summary>
public class InAppPurchaseItem : MonoBehaviour
{
	public string productId;

	/// <summary>
	/// The price as the store shows it, with its currency sign.
	/// </summary>
	public string Price;

	public float PriceNum;
	public string CurrencyCode;
}
