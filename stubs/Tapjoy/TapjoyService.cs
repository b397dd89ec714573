// Stand-in for the Tapjoy ad and offer-wall service: no ads, no offers, no earnings.
using System;
using System.Collections.Generic;

namespace Tapjoy
{
	public static class TapjoyService
	{
		/// <summary>
		/// Would be raised when the player earned currency from an offer; never raised here.
		/// </summary>
		public static event Action OnEarnedCurrency;

		public static void SetUserID(string userId)
		{
		}

		public static void SetUserCohort(int cohort)
		{
		}

		/// <summary>
		/// The placements asked for, in order.
		/// </summary>
		public static readonly List<string> RequestedPlacements = new List<string>();

		/// <summary>
		/// No content is ever available, so nothing is shown; the request is kept.
		/// </summary>
		public static void ShowPlacement(string placementName)
		{
			RequestedPlacements.Add(placementName);
		}
	}
}
