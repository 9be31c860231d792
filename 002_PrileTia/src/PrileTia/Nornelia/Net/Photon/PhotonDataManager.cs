/*
 * Keeps a table of per-user data fetches, each entry holding a state and a callback that stores
 * its reply on the manager. Request, or a server invalidation event once init has run, creates
 * each operation type still in Update, marks it Updating and routes its reply through
 * GenericHandler. A successful reply marks the entry Updated, stores the data and calls the
 * matching public On...UpdateCallback. When every type in the last requested list is Updated,
 * Response reports Success. A failure resets that entry to Update and passes the failure on at
 * once.
 */
namespace PrileTia.Nornelia.Net.Photon {
	#region Global using
	using System;
	using System.Collections.Generic;
	using PrileTia.Nornelia.UserType;
	using PrileTia.Nornelia.Net.Operation;
	using PrileTia.Nornelia.Net.Photon.Dto;
	using PrileTia.Nornelia.Net.Photon.Enum;
	#endregion

	public class PhotonDataManager : BaseOperation {
		/// <summary>
		/// Holds the list from the most recent RequestByType call; CheckAllRequestComplete looks
		/// only at these types, so each new call replaces what counts toward completion.
		/// </summary>
		private List<Type> dataToUpdate = new List<Type>();

		/// <summary>
		/// Entry for one operation type: it starts in Update so the first Request fetches it, and
		/// its ServerCallback copies the reply onto the manager.
		/// </summary>
		private class DataParams {
			public DataParams() {
				DataState = DataState.Update;
			}

			public DataState DataState { get; set; }
			public ServerCallback ServerCallback { get; set; }
		}

		/// <summary>
		/// The cycle is Update (stale, needs a fetch) to Updating (fetch in flight) to Updated
		/// (fetch succeeded).
		/// </summary>
		enum DataState {
			Update,
			Updating,
			Updated
		}

		/// <summary>
		/// Keys must derive from BaseOperation and take the manager as their only constructor
		/// argument, because RequestByType creates them through Activator. Dictionary.Add throws on
		/// a duplicate key, so each type appears once.
		/// </summary>
		public PhotonDataManager(ServerManager parent) : base(parent) {
			// build dat table..
			Dictionary<Type, DataParams> build = new Dictionary<Type, DataParams>();
			build.Add(typeof(GetUserInfoOperation)			, new DataParams() { ServerCallback = GetUserInfo });
			build.Add(typeof(GetGameInfoOperation)			, new DataParams() { ServerCallback = GetGameInfo });
			build.Add(typeof(GetPlayerInfoOperation)		, new DataParams() { ServerCallback = GetPlayerInfo });
			build.Add(typeof(GetProfileInfoOperation)		, new DataParams() { ServerCallback = GetProfileInfo });
			build.Add(typeof(GetHistoryRecordOperation)		, new DataParams() { ServerCallback = GetHistoryRecord });
			build.Add(typeof(GetTeamMemberInfoOperation)	, new DataParams() { ServerCallback = GetTeamMemberInfo });
			build.Add(typeof(GetClanMemberInfoOperation)	, new DataParams() { ServerCallback = GetClanMemberInfo });
			DataCache = build;
		}
		
		public ServerCallback OnUserInfoUpdateCallback { get; set; }
		public ServerCallback OnGameInfoUpdateCallback { get; set; }
		public ServerCallback OnPlayerInfoUpdateCallback { get; set; }
		public ServerCallback OnHistoryRecordUpdateCallback { get; set; }
		public ServerCallback OnProfileInfoUpdateCallback { get; set; }
		public ServerCallback OnTeamMemberInfoUpdateCallback { get; set; }
		public ServerCallback OnClanMemberInfoUpdateCallback { get; set; }

		private Dictionary<Type, DataParams> DataCache { get; set; }

		/// <summary>
		/// Until this runs, invalidation events from the server never reach HandleEvent; each extra
		/// call subscribes the handler again.
		/// </summary>
		public void init(){
			Manager.PhotonClient.OnEventCallback 			+= HandleEvent;
		}

		#region Event..
		private void HandleEvent(PrileTia.Nornelia.Net.Result.ServerResult result, object Params) {
			PhotonEvent photonEvent = Params as PhotonEvent;
			// Only the invalidate-user-data event is handled, and an UpdateDataType with no case
			// here is ignored.
			if (photonEvent.EventCode == ClientEventCode.CLIENT_CALLBACK_INVALIDATE_USER_DATA) {
				var userEvent = photonEvent.Payload as InvalidateUserDataEvent;
				switch(userEvent.UpdateDataType){
					case UpdateDataType.AccountInfo			: InvalidateUserData(typeof(GetUserInfoOperation)); 		break;
					case UpdateDataType.GameInfo			: InvalidateUserData(typeof(GetGameInfoOperation)); 		break;
					case UpdateDataType.PlayerInfo			: InvalidateUserData(typeof(GetPlayerInfoOperation)); 		break;
					case UpdateDataType.HistoryRecord		: InvalidateUserData(typeof(GetHistoryRecordOperation)); 	break;
					case UpdateDataType.ProfileInfo			: InvalidateUserData(typeof(GetProfileInfoOperation)); 		break;
					case UpdateDataType.TeamMemberInfo		: InvalidateUserData(typeof(GetTeamMemberInfoOperation)); 	break;
					case UpdateDataType.ClanMemberInfo		: InvalidateUserData(typeof(GetClanMemberInfoOperation)); 	break;
				}
			}
		}
		#endregion

		/// <summary>
		/// A type not in the table does nothing. For a known type the entry is reset and Request
		/// runs over every type, so any other entry still in Update is fetched too, while Updating
		/// and Updated entries are skipped.
		/// </summary>
		public void InvalidateUserData(Type operationName) {
			Logger.Debug("InvalidateData called" + operationName);
			if (DataCache.ContainsKey(operationName)) {
				Logger.Debug("InvalidateData called");
				DataCache[operationName].DataState = DataState.Update;
				Request();
			}
		}

		public override void Dispose() {
			PayLoad = null;
		}

		#region : Callback..
		/// <summary>
		/// Each store callback copies one field of the reply onto the manager, then forwards the
		/// result and the payload to its public callback if one is set.
		/// </summary>
		private void GetHistoryRecord(PrileTia.Nornelia.Net.Result.ServerResult result, object payload) {
			Logger.DebugFormat("GetHistoryRecord Okay");
			var resp = payload as HistoryRecordResponse;
			Manager.HistoryRecord = resp.HistoryRecord;

			if(OnHistoryRecordUpdateCallback != null)
				OnHistoryRecordUpdateCallback(result, payload);
		}

		private void GetPlayerInfo(PrileTia.Nornelia.Net.Result.ServerResult result, object payload) {
			Logger.Debug("GetPlayerInfo Okay");
			var resp = payload as PlayerInfoResponse;
			Manager.PlayerInfo = resp.PlayerInfo;

			if(OnPlayerInfoUpdateCallback != null)
				OnPlayerInfoUpdateCallback(result, payload);
		}

		private void GetProfileInfo(PrileTia.Nornelia.Net.Result.ServerResult result, object payload) {
			Logger.Debug("GetProfileInfo Okay");
			var resp = payload as ProfileInfoResponse;
			Manager.ProfileInfo = resp.ProfileInfo;

			if(OnProfileInfoUpdateCallback != null)
				OnProfileInfoUpdateCallback(result, payload);
		}
		
		private void GetGameInfo(PrileTia.Nornelia.Net.Result.ServerResult result, object payload) {
			Logger.Debug("GetGameInfo Okay"); 
			var resp = payload as GameInfoResponse;
			Manager.GameInfo = resp.GameInfo;

			if(OnGameInfoUpdateCallback != null)
				OnGameInfoUpdateCallback(result, payload);
		}
		
		/// <summary>
		/// Unlike the callbacks above, this one checks the cast and ignores a payload of another
		/// type, storing nothing and notifying no one.
		/// </summary>
		private void GetUserInfo(PrileTia.Nornelia.Net.Result.ServerResult result, object payload) {
			Logger.Debug("GetUserInfo Okay");
			var resp = payload as PrileTia.Nornelia.Net.Web.Dto.GetAccountInfoResponse;
			if (resp != null) {
				Manager.UserInfo = resp.userInfo;
			
				if(OnUserInfoUpdateCallback != null)
					OnUserInfoUpdateCallback(result, payload);
			}
		}

		private void GetTeamMemberInfo(PrileTia.Nornelia.Net.Result.ServerResult result, object payload) {
			Logger.Debug("GetTeamMemberInfo Okay");
			var resp = payload as GetTeamMemberInfoResponse;
			if(resp != null) {
				Manager.TeamMemberInfo = resp.TeamMemberInfo;

				if(OnTeamMemberInfoUpdateCallback != null)
					OnTeamMemberInfoUpdateCallback(result, payload);
			}
		}

		private void GetClanMemberInfo(PrileTia.Nornelia.Net.Result.ServerResult result, object payload) {
			Logger.Debug("GetClanMemberInfo Okay");
			var resp = payload as GetClanMemberInfoResponse;
			if(resp != null) {
				Manager.ClanMemberInfo = resp.clanMemberInfo;

				if(OnClanMemberInfoUpdateCallback != null)
					OnClanMemberInfoUpdateCallback(result, payload);
			}
		}
		#endregion

		#region : Request system..
		/// <summary>
		/// Only marks entries stale and fetches nothing; the next Request fetches all of them
		/// again.
		/// </summary>
		public void Clear() {
			foreach(var data in DataCache)
				data.Value.DataState = DataState.Update;
		}
		
		public override void Request() {
			Logger.Debug("Request called");
			RequestByType(new List<Type>(DataCache.Keys));
		}
		
		public void RequestByType(List<Type> types) {
			Logger.Debug("RequestByType called");
			// Example: if all seven entries are Updated and the game info is invalidated, only
			// GetGameInfoOperation is fetched. The list still holds all seven types, and the other
			// six already count as complete.
			dataToUpdate = types;
			for (int i = 0; i < dataToUpdate.Count; i++) {
				var data = DataCache[dataToUpdate[i]];
				// Entries move to Updating while a fetch is in flight, so running this twice before
				// the replies come back does not request them again.
				if (data.DataState == DataState.Update) {
					data.DataState = DataState.Updating;
					// The manager is passed as the constructor argument, which is why every key
					// type needs that constructor.
					BaseOperation operation = Activator.CreateInstance(dataToUpdate[i], new object[] {Manager}) as BaseOperation;
					operation.Callback += GenericHandler;
					operation.Request();
				}
			}
		}
		
		/// <summary>
		/// Returns early while any listed type is not Updated. An entry that failed back to Update
		/// holds back Success until a later fetch of it succeeds.
		/// </summary>
		private void CheckAllRequestComplete () {
			for (int i = 0; i < dataToUpdate.Count; i++)
				if (DataCache[dataToUpdate[i]].DataState != DataState.Updated)
					return;
				
			Response(PrileTia.Nornelia.Net.Result.ServerResult.Success, null);
		}

		/// <summary>
		/// The payload here is the operation object itself. Its PayLoad is the reply handed to the
		/// store callback. The handler is detached first, so later callbacks from this operation do
		/// not reach it.
		/// </summary>
		private void GenericHandler(PrileTia.Nornelia.Net.Result.ServerResult result, object payload) {
			// remove and continue..
			var operation = payload as BaseOperation;
			Logger.DebugFormat("GenericHandler => {0}", operation.PayLoad);
			operation.Callback -= GenericHandler;
			
			if (result == PrileTia.Nornelia.Net.Result.ServerResult.Success) {
				Logger.DebugFormat("GenericHandler Removed => {0}", operation.PayLoad);
				// The state is set before the store callback and the completion check, so
				// CheckAllRequestComplete already counts this entry as Updated.
				DataCache[operation.GetType()].DataState = DataState.Updated;
				DataCache[operation.GetType()].ServerCallback(result, operation.PayLoad);
				CheckAllRequestComplete();
			}
			else {
				// On failure the entry goes back to Update, so the next Request retries it.
				DataCache[operation.GetType()].DataState = DataState.Update;
				// The failure is reported straight away with the operation as payload, without
				// waiting for other fetches still in flight.
				Response(result, payload);
			}
		}
		#endregion
	}
}
