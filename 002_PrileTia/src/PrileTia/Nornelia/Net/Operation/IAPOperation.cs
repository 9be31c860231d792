/*
 * Runs an in-app purchase from order to confirmation: the server creates an order, a store
 * purchase follows, its receipt is sent for validation, and a Photon IAPSuccessEvent ends the
 * operation. Static Init starts Unibill once; OnUnibillerInitialized records whether it is ready,
 * copies localized prices into the IAP repo data, and starts a purchase queued before readiness.
 * On iPhone and Android, Request leads to IAPResult, which stores the pending order in Preferences
 * and starts the Unibill purchase, whose completion event calls RequestValidation. On Windows a
 * PayPal order is made and its approval URL opened.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using PrileTia.Nornelia;
using PrileTia.Nornelia.Net.Operation;
using PrileTia.Nornelia.Net.Result;
using PrileTia.Nornelia.Net.Photon.Dto;
using PrileTia.Nornelia.Net.Photon.Enum;
using PrileTia.Nornelia.Net.Web;
using PrileTia.Nornelia.Net.Web.Dto;
using PrileTia.Nornelia.IAP;
using PrileTia.Nornelia.Preference;

using Newtonsoft.Json;
using Unibill;

namespace PrileTia.Nornelia.Net.Operation
{
		public class IAPOperation : BaseOperation
		{
				/// <summary>
				/// UnibillInitialized is set once Unibill has reported back from Init, whatever the
				/// outcome; UnibillReady is true only for SUCCESS or SUCCESS_WITH_ERRORS.
				/// </summary>
				public static bool UnibillInitialized;
				public static bool UnibillReady;
				/// <summary>
				/// These are static, so a purchase requested before Unibill is ready survives until
				/// OnUnibillerInitialized; only one purchase is held, and a later IAPResult
				/// overwrites it.
				/// </summary>
				private static string _queuedProductId;
				private static string _queuedJson;
				public IAPOperation (ServerManager server) : base (server)
				{
						// Reports Failed when Unibill has not finished initializing; construction
						// then continues and the handlers below are still attached.
						if (!UnibillInitialized) {
								//Unibiller initialization is not complete yet
								this.Response (ServerResult.Failed, null);
						}
						// Each instance subscribes to two static Unibill events and to the shared
						// Photon event stream; Dispose removes all three.
						Unibiller.onPurchaseFailed += OnUnibillerPurchaseFailed;
						Unibiller.onPurchaseCompleteEvent += RequestValidation;
						Manager.PhotonClient.OnEventCallback += this.OnReceivedEventFromServer;
				}
		
				public string BuyerId { get; set; } // Account Id
				public string ProductId { get; set; } // Item Id
				public DateTime TimeBuy { get; set; }
				public string Status { get; set; }
				public string Receipt { get; set; }
				public Int32 iapId { get; set; }
				public string OrderId { get; private set; }

			public static void Init ()
				{
						// Skips setup once UnibillInitialized is set.
						if (!UnibillInitialized) {
								Unibiller.onBillerReady += OnUnibillerInitialized;
								Unibiller.Initialise (null);
						}
				}

				private static void OnUnibillerInitialized (UnibillState result)
				{
						// Unsubscribes first so this handler runs only once for the pending
						// Initialise.
						Unibiller.onBillerReady -= OnUnibillerInitialized;
						UnibillInitialized = true;
						switch (result) {
						case UnibillState.SUCCESS:
								UnibillReady = true;
								Debug.Log ("Unibiller initialized: Success");
								break;
						case UnibillState.SUCCESS_WITH_ERRORS:
								UnibillReady = true;
								Debug.Log ("Unibiller initialized: Success With Errors");
								break;
						case UnibillState.CRITICAL_ERROR:
								UnibillReady = false;
								Debug.Log ("Unibiller initialized: Critical Errors");
								break;
						}

						if (UnibillReady) {
								PurchasableItem[] items = Unibiller.AllPurchasableItems;
								List<DATASET> iapRepoData = RepoManager.GetRepoData (RepoManager.Instance.IAPRepoID);
								// For each repo entry, finds the Unibill item whose Id equals the
								// entry's iap_id and writes the localized price, currency symbol
								// and local-currency price into that entry; entries with no
								// matching item are left unchanged.
								for (int i = 0; i < iapRepoData.Count; i++) {
										DATASET repo = iapRepoData[i];
										string productId = repo["iap_id"].ToString ();
										for (int j = 0; j < items.Length; j++) {
												PurchasableItem item = items [j];
												if (item.Id == productId) {
														repo ["localized_price"] = item.localizedPriceString;
														repo ["iso_currency_symbol"] = item.isoCurrencySymbol;
														repo ["price_in_local_currency"] = item.priceInLocalCurrency;
														break;
												}
										}
								}
						}

						//Just in case the operation was called prior to the IAP initialization
						if (UnibillReady && !String.IsNullOrEmpty (_queuedProductId) && !String.IsNullOrEmpty (_queuedJson)) {
								// Starts the purchase that IAPResult queued while Unibill was not
								// ready, with the same pending-order JSON as its payload.
								Unibiller.initiatePurchase (_queuedProductId, _queuedJson);
						}
				}

				/// <summary>
				/// Handles every Photon event while subscribed; only an event whose payload is an
				/// IAPSuccessEvent ends the wait, detaching this handler and reporting the event
				/// with the server's result.
				/// </summary>
				private void OnReceivedEventFromServer (ServerResult result, object param)
				{
						PhotonEvent _event = param as PhotonEvent;
						if (_event != null) {
								IAPSuccessEvent response = _event.Payload as IAPSuccessEvent;
								if (response != null) {
										Manager.PhotonClient.OnEventCallback -= this.OnReceivedEventFromServer;		
										Logger.Debug ("IAPOperation::OnReceivedEventFromServer " + result);
										this.Response (result, response);
								}
						}
				}
		
		public override void Request ()
				{
						Logger.Debug ("IAPOperation::Request " + ProductId);
						IAPRequest request = new IAPRequest ();
						// BuyerId and TimeBuy come from the manager, not from this operation's
						// BuyerId and TimeBuy properties.
						request.BuyerId = Manager.UId;
						request.ProductId = ProductId;
						request.TimeBuy = Manager.ServerTime.Now;
						request.Status = IAPStatusEnums.Inprogress;
						// GetIAPPlatform always returns UnityAndroid, so iPhone requests carry
						// that value too.
						request.Platform = GetIAPPlatform ();
			
						// Any other platform queues no request, so no result is reported for it.
						switch (Application.platform) {
						case RuntimePlatform.IPhonePlayer:
						case RuntimePlatform.Android:
								Manager.WebClient.QueueRequest<IAPRequest, IAPResponse> ("IAPRequest",
						request,
						IAPResult,
						ErrorCallback);
								break;
			
						case RuntimePlatform.WindowsEditor:
						case RuntimePlatform.WindowsPlayer:
								Manager.WebClient.QueueRequest<IAPRequest, IAPPayPalResponse> ("IAPPayPalRequest",
						request,
						IAPPayPalResult,
						ErrorCallback);
								break;
						}//End of switch/case
				}//End of request method

		private void IAPPayPalResult (GenericWebResponse res)
				{
						IAPPayPalResponse response = (IAPPayPalResponse)res.Object;
						// The PayPal approval page is opened only when the order number is
						// positive and an approval URL came back; that order number is also stored
						// on the manager as the most recent IAP order.
						if (response.Result == ServerResult.Success && response.OrderNo > 0 && !string.IsNullOrEmpty (response.ApprovalUrl)) {
								Manager.RecentIAPOrderId = response.OrderNo;
								OrderId = response.OrderNo.ToString ();
								Application.OpenURL (response.ApprovalUrl);
						}
						// Only failures are reported here; after a success the operation stays
						// open and reports later through OnReceivedEventFromServer.
						if (response.Result != ServerResult.Success) {
								Logger.Debug ("IAPOperation::IAPPayPalResult " + response.Result);
								Response (response.Result, res.Object);
						}
				}

		private void IAPResult (GenericWebResponse response)
				{
						IAPResponse _response = response.Object as IAPResponse;
						// A null response or a non-positive order number reports nothing here.
						if (_response != null && _response.OrderNo > 0) {

								Debug.Log ("got IAPResult " + _response.OrderNo);
								// Stored under the key pendingIAPItem followed by the user id, for
								// example pendingIAPItem7 for user 7; RequestValidation reads it
								// back to match the purchased product and to recover the order
								// number.
								Dictionary<string, object> pendingDataDict = new Dictionary<string, object> () {
										{ "orderId", _response.OrderNo },
										{ "buyerId", Manager.UId },
										{ "productId", ProductId }
								};
								
								//Save the data so IAP can reward items after validating receipt
								string json = JsonConvert.SerializeObject (pendingDataDict);
								Preferences.Set ("pendingIAPItem" + Manager.UId, json);//Safe to use Manager.UId here
								OrderId = _response.OrderNo.ToString ();
								
								// The same JSON is handed to Unibill as the purchase payload,
								// whether the purchase starts now or later from the queue.
								if (UnibillReady) {
										Unibiller.initiatePurchase (ProductId, json);
								} else {
										Debug.Log ("Queuing up unibill request");
										_queuedProductId = ProductId;
										_queuedJson = json;
								}
						}
				}
				
				public void RequestValidation (PurchaseEvent e)
				{
						// Detaches first, so this instance handles at most one completed purchase.
						Unibiller.onPurchaseCompleteEvent -= RequestValidation;
						try {
								// Validation goes ahead only when a pending order is stored for
								// this user and its productId equals the purchased item's Id;
								// otherwise the purchase event is dropped without a Response.
								if (Preferences.HasKey (string.Format ("pendingIAPItem{0}", Manager.UId))) {//Safe to use Manager.UId here
										var obj = JsonConvert.DeserializeObject<Dictionary<string, object>> (Preferences.Get (string.Format ("pendingIAPItem{0}", Manager.UId)));
										var productId = Convert.ToString (obj ["productId"]);
										if (productId == e.PurchasedItem.Id) {
												IAPValidatReceiptRequest request = new IAPValidatReceiptRequest ();
												request.BuyerId = Manager.UId;
												// Convert.ToInt64 accepts whatever numeric type the
												// JSON deserializer produced for orderId.
												request.OrderNo = Convert.ToInt64 (obj ["orderId"]);
												request.Receipt = e.Receipt;
												request.ProductId = productId;
												Debug.Log ("Unity Android");
												// The platform is fixed to UnityAndroid regardless
												// of the running platform.
												request.Platform = IAPPlatforms.UnityAndroid;
												Manager.WebClient.QueueRequest<IAPValidatReceiptRequest, IAPValidateReceiptResponse> ("IAPValidatReceiptRequest",
										request,
										IAPValidationReceiptResult,
										ErrorCallback);
										}
								}
						} catch (Exception ex) {
								// Any exception while reading or parsing the pending order is
								// logged and swallowed, so no Response is issued from this method.
								Logger.Error ("IAPOperation::RequestValidation: " + ex.Message, ex);
						}
				}
				
				private void IAPValidationReceiptResult (GenericWebResponse response)
				{
						IAPValidateReceiptResponse _response = response.Object as IAPValidateReceiptResponse;
						// On failure the stored pending order is deleted and the failure is
						// reported; a successful validation reports nothing here, leaving
						// OnReceivedEventFromServer to deliver the result.
						if (_response.Result != ServerResult.Success) {
								if (Preferences.HasKey (string.Format ("pendingIAPItem{0}", Manager.UId))) {//Safe to use Manager.UId here
										Preferences.Delete (string.Format ("pendingIAPItem{0}", Manager.UId));
								}
								Logger.Debug ("IAPOperation::IAPValidationReceiptResult " + _response.Result);
								Response (_response.Result, response.Object);
						}
				}

		private void OnUnibillerPurchaseFailed (PurchaseFailedEvent purchaseFailedEvent)
				{
						// Any Unibill purchase failure ends the operation with Failed and no data.
						this.Response (ServerResult.Failed, null);
				}

		public override void Dispose ()
				{
						// Removes the three subscriptions made in the constructor; removing a
						// handler that already unsubscribed itself has no effect.
						Unibiller.onPurchaseFailed -= OnUnibillerPurchaseFailed;
						Unibiller.onPurchaseCompleteEvent -= RequestValidation;
						Manager.PhotonClient.OnEventCallback -= this.OnReceivedEventFromServer;
						base.Dispose ();
				}
				
				public IAPPlatforms GetIAPPlatform ()
				{
						return IAPPlatforms.UnityAndroid;
				}
		}
}
