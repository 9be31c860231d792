/*
 * Verifies a purchase order with the web server. Request packs the buyer id, the order id and
 * Manager's session token into a request and queues it on the web client. IAPPayPalVerifyResult
 * passes the server's result to Response, and transport errors go to the inherited ErrorCallback.
 */
using System;

using PrileTia.Nornelia.Net;
using PrileTia.Nornelia.Net.Result;
using PrileTia.Nornelia.Net.Web;
using PrileTia.Nornelia.Net.Web.Dto;

namespace PrileTia.Nornelia.Net.Operation
{
		internal class IAPPayPalVerifyOperation : BaseOperation
		{		
				public IAPPayPalVerifyOperation (ServerManager server) : base(server)
				{}
				
				/*
				 * Properties
				 */
			
				public long BuyerId { get; set; }
		
				public long OrderId { get; set; }
				
				/*
				 * Methods
				 */
				
				public override void Request ()
				{
						Logger.Debug (String.Format ("IAPPayPalVerifyOperation::Request: Buyer Id: {0} Order Id: {1}", BuyerId, OrderId));
			
						var request = new IAPPayPalVerifyRequest {
					  	BuyerId = this.BuyerId,
								OrderId = this.OrderId,
								Token = Manager.Token
						};
			
						Manager.WebClient.QueueRequest<IAPPayPalVerifyRequest, IAPPayPalVerifyResponse> (
								"IAPPayPalVerifyRequest",
								request,
								IAPPayPalVerifyResult,
								ErrorCallback
						);
				}
		
				private void IAPPayPalVerifyResult (GenericWebResponse webResponse)
				{
						// The web client hands back the response object untyped, so this cast
						// depends on the response type given to QueueRequest.
						IAPPayPalVerifyResponse response = (IAPPayPalVerifyResponse)webResponse.Object;
						
						Logger.Debug (String.Format ("IAPPayPalVerifyOperation::IAPPayPalVerifyResult: {0}", response.Result));
			
						Response (response.Result);
				}
		}
}
