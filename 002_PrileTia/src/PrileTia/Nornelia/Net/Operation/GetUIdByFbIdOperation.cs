/*
 * Maps an array of Facebook ids to user ids through the manager's web client. Request sends the
 * ids together with the manager's token, with GetUIdByFbIdResult as the success handler and
 * ErrorCallback for failures. The handler reports a string-to-Int64 dictionary on Success and null
 * otherwise.
 */
using System;
using System.Collections.Generic;

using PrileTia.Nornelia.Net.Operation;
using PrileTia.Nornelia.Net.Result;
using PrileTia.Nornelia.Net.Web;
using PrileTia.Nornelia.Net.Photon.Dto;
using PrileTia.Nornelia.Net.Web.Dto;

using PrileTia.Nornelia.Net.Photon.Enum;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PrileTia.Nornelia.Net.Operation
{
		public class GetUIdByFbIdOperation : BaseOperation
		{
				public GetUIdByFbIdOperation (ServerManager parent) : base (parent)
				{
				}
		
				public string[] FbId { get; set; }
		
				public bool autoAdd { get; set; }
		
				public override void Request ()
				{
						Logger.Debug ("GetUIdByFbIdOperation::Request");
						GetUIdByFbIdRequest request = new GetUIdByFbIdRequest ();
						request.FbId = FbId;
						request.Token = Manager.Token;
						Manager.WebClient.QueueRequest<GetUIdByFbIdRequest, GetUIdByFbIdResponse> ("GetUIdByFbIdRequest",
				request,
				GetUIdByFbIdResult,
				ErrorCallback);
				}
		
				private void GetUIdByFbIdResult (GenericWebResponse res)
				{
						GetUIdByFbIdResponse response = res.Object as GetUIdByFbIdResponse;	
						Logger.Debug ("GetUIdByFbIdOperation::GetUIdByFbIdResult: " + response.Result);
						// Stays null on any non-Success result, so callers receive no partial map.
						Dictionary<string, Int64> IdMap = null;
						if (response.Result == ServerResult.Success) {
								IdMap = response.UId;
						}
						Response (response.Result, IdMap);
				}
		}
}//End of namespace
