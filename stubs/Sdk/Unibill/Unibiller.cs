// Stand-in for the Unibill billing plug-in (Unibill): the store answers unpaid, so every purchase fails.
// Only a test may switch it to paid, through Unibiller.SetPaidForTest.
using System;

namespace Unibill
{
	public enum UnibillState { SUCCESS, SUCCESS_WITH_ERRORS, CRITICAL_ERROR }

	public class PurchasableItem
	{
		public string Id { get; set; }
		public string localizedPriceString { get; set; }
		public string isoCurrencySymbol { get; set; }
		public decimal priceInLocalCurrency { get; set; }
	}

	public class PurchaseEvent
	{
		public PurchasableItem PurchasedItem { get; set; }
		public string Receipt { get; set; }
	}

	public class PurchaseFailedEvent
	{
		public PurchasableItem PurchasedItem { get; set; }
		public string Reason { get; set; }
	}

	public static class Unibiller
	{
		static bool _paid;

		public static event Action<UnibillState> onBillerReady;
		public static event Action<PurchaseEvent> onPurchaseCompleteEvent;
		public static event Action<PurchaseFailedEvent> onPurchaseFailed;

		/// <summary>The stand-in store lists no products.</summary>
		public static PurchasableItem[] AllPurchasableItems { get { return new PurchasableItem[0]; } }

		/// <summary>For tests only: true makes later purchases complete with a receipt.</summary>
		public static void SetPaidForTest(bool paid) { _paid = paid; }

		public static void Initialise(object runtimeProducts = null)
		{
			if (onBillerReady != null)
				onBillerReady(UnibillState.SUCCESS);
		}

		public static void initiatePurchase(string productId, string developerPayload)
		{
			PurchasableItem item = new PurchasableItem { Id = productId };
			if (_paid)
			{
				if (onPurchaseCompleteEvent != null)
					onPurchaseCompleteEvent(new PurchaseEvent { PurchasedItem = item, Receipt = "test-receipt-" + productId });
			}
			else if (onPurchaseFailed != null)
				onPurchaseFailed(new PurchaseFailedEvent { PurchasedItem = item, Reason = "unpaid" });
		}
	}
}
