// Stand-in for the platform billing service (in-app purchases): it knows no products and never takes a payment.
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
		/// Answers with no product details.
		/// </summary>
		public static void QueryProducts(string[] productIds, Action<List<BillingProduct>> onDone)
		{
			if (onDone != null)
			{
				onDone(new List<BillingProduct>());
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
