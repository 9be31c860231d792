/*
 * Asks the web service to reset the password for a username. The reply's DTO supplies the result
 * code and is also passed on whole, while failures of the call itself go to the inherited
 * ErrorCallback.
 */
using PrileTia.Nornelia.Net.Result;
using PrileTia.Nornelia.Net.Web.Dto;


namespace PrileTia.Nornelia.Net.Operation
{
    public class ResetPasswordOperation : BaseOperation
    {

        public ResetPasswordOperation(ServerManager server)
            : base(server)
        {
        }

        /** Request */
        public string Username { get; set; }

        public override void Request()
        {
            ResetPasswordRequest request = new ResetPasswordRequest
            {
                Username = Username
            };

            Manager.WebClient.QueueRequest<ResetPasswordRequest, ResetPasswordResponse>("ResetPasswordRequest", request,
                ResetPasswordResult, ErrorCallback);
        }

        /* Response */
        public void ResetPasswordResult(Web.GenericWebResponse response)
        {

            ResetPasswordResponse res = response.Object as ResetPasswordResponse;
            // The caller receives the whole response object as data, not one field of it.
            Response(res.Result, response.Object);
        }

    }
}
