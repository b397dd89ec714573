// Stand-in for the platform billing service (in-app purchases): it knows the products of its catalogue (none unless a test lists one) and never takes a payment.
using System;
using System.Collections.Generic;

namespace Billing
{
	/// <summary>
	/// Store details of one product, as the billing service reports them.
	/// </summary>
	public class BillingProduct
	{
		public string productId;
		public string price;
		public float priceNum;
		public string currencyCode;
	}

	public static class BillingService
	{
		/// <summary>
		/// The products the store lists for the app: none unless a test's own call adds one.
		/// </summary>
		public static readonly List<BillingProduct> Catalogue = new List<BillingProduct>();

		/// <summary>
		/// Answers with the details of the asked products the catalogue lists.
		/// </summary>
		public static void QueryProducts(string[] productIds, Action<List<BillingProduct>> onDone)
		{
			if (onDone != null)
			{
				onDone(Catalogue.FindAll(p => Array.IndexOf(productIds, p.productId) >= 0));
			}
		}

		/// <summary>
		/// Answers unpaid: onFailed is called and onPaid never is.
		/// </summary>
		public static void Purchase(string productId, Action<string, string, string> onPaid, Action<string> onFailed)
		{
			if (onFailed != null)
			{
				onFailed("billing unavailable");
			}
		}

		/// <summary>
		/// Tells the service the purchase was delivered; there is nothing to finish here.
		/// </summary>
		public static void FinishTransaction(string transactionId)
		{
		}
	}
}
