/*
 * Asks the Photon server for a battle reward and hands back whatever payload the matching reply
 * carries. Request subscribes to the client's shared response event and then queues the message.
 * The handler ignores replies for other message codes and detaches only once the AddBattleReward
 * reply arrives.
 */
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Net.Photon;
using PrileTia.Nornelia.Net.Photon.Dto;
using PrileTia.Nornelia.Net.Result;
using PrileTia.Nornelia.Net.Web;
using PrileTia.Nornelia.Net.Web.Dto;
using PrileTia.Nornelia.Net.Photon.Enum;

namespace PrileTia.Nornelia.Net.Operation
{
    /// <summary>
    /// 获取战斗奖励操作类
    /// </summary>
    public class AddBattleRewardOperation : BaseOperation
    {
        public AddBattleRewardOperation(ServerManager server) : base(server)
        {
        }

        public override void Request()
        {
            Logger.Debug("AddBattleRewardOperation::Request ");
            AddBattleRewardRequest req = new AddBattleRewardRequest();
            Manager.PhotonClient.OnResponseCallback += AddBattleRewardResult;
            Manager.PhotonClient.QueueRequest<AddBattleRewardRequest, AddBattleRewardResponse>((byte)ClientMessageCode.AddBattleReward, req, Manager.Token);
        }

        /// <summary>
        /// API请求结果回调
        /// </summary>
        private void AddBattleRewardResult(ServerResult result, object param)
        {
            PhotonResponse resp = param as PhotonResponse;
            // Every subscriber to the shared event sees every reply, so only this code ends the
            // operation. Other replies leave the handler attached.
            if (resp.ResponseCode == ClientResponseCode.AddBattleReward)
            {
                Manager.PhotonClient.OnResponseCallback -= AddBattleRewardResult;
                Response(result, resp.Payload);
            }
        }
    }
}
