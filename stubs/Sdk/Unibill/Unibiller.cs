// Stand-in for the Unibill billing plug-in (Unibill): the store answers unpaid, so every purchase fails.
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
		public static event Action<UnibillState> onBillerReady;
		public static event Action<PurchaseEvent> onPurchaseCompleteEvent;
		public static event Action<PurchaseFailedEvent> onPurchaseFailed;

		/// <summary>The stand-in store lists no products.</summary>
		public static PurchasableItem[] AllPurchasableItems { get { return new PurchasableItem[0]; } }

		/// <summary>
		/// runtimeProducts is ignored, and SUCCESS is reported synchronously inside this call,
		/// unlike the real biller, which reports only after the store answers. Handlers attached
		/// after Initialise therefore never hear it.
		/// </summary>
		public static void Initialise(object runtimeProducts = null)
		{
			if (onBillerReady != null)
				onBillerReady(UnibillState.SUCCESS);
		}

		public static void initiatePurchase(string productId, string developerPayload)
		{
			if (onPurchaseFailed != null)
				onPurchaseFailed(new PurchaseFailedEvent { PurchasedItem = new PurchasableItem { Id = productId }, Reason = "unpaid" });
		}
	}
}
