/*
 * Adds an item to the wishlist or removes it, depending on IsAdd, by sending ItemId and ItemType
 * over the Photon client with the manager's token. The request is labelled with
 * PhotonRequestCode.UpdateWishlist, and the reply is matched on
 * ClientResponseCode.UPDATE_WISHLIST. Only a matching reply completes the operation.
 */
using PrileTia.Nornelia.Net.Photon.Dto;
using PrileTia.Nornelia.Net.Result;
using PrileTia.Nornelia.Net.Photon.Enum;
using PrileTia.Nornelia.UserType;

namespace PrileTia.Nornelia.Net.Operation
{
    public class UpdateWishlistOperation : BaseOperation
    {
        public UpdateWishlistOperation(ServerManager server) : base(server) { }

        public int ItemId { get; set; }
        public ItemType ItemType { get; set; }
        public bool IsAdd { get; set; }

        public override void Request()
        {
            Logger.Debug("UpdateWishlistOperation::Request");
            var request = new UpdateWishlistRequest();
            request.IsAdd = IsAdd;
            request.ItemId = ItemId;
            request.ItemType = ItemType;
            // The handler is attached before queuing, so it also receives every other response
            // raised on the shared callback until it detaches.
            Manager.PhotonClient.OnResponseCallback += new ServerCallback(UpdateWishlistResult);
            Manager.PhotonClient.QueueRequest<UpdateWishlistRequest, UpdateWishlistResponse>(
                (byte)PhotonRequestCode.UpdateWishlist, request, Manager.Token);
        }

        /// <summary>
        /// This handler ignores responses that are not wishlist responses, so only the
        /// wishlist response completes it and detaches it.
        /// </summary>
        private void UpdateWishlistResult(ServerResult result, object param)
        {
            Logger.Debug("UpdateWishlistOperation::UpdateWishlistResult");
            if ((param as PhotonResponse).ResponseCode != ClientResponseCode.UPDATE_WISHLIST)
                return;
            Manager.PhotonClient.OnResponseCallback -= UpdateWishlistResult;
            // Unlike the other Photon operations, this passes the whole PhotonResponse as the
            // payload instead of its Payload property.
            Response(result, param);
        }
    }
}
