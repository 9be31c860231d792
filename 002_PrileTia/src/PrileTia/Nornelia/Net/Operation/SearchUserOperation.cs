/*
 * Searches users by keyword through the web client: Request copies Keyword into the request DTO
 * and queues it, and the result handler turns the reply into a result code plus the list of
 * matching users.
 */
using PrileTia.Nornelia.Net.Result;
using PrileTia.Nornelia.Net.Web.Dto;


namespace PrileTia.Nornelia.Net.Operation
{
    public class SearchUserOperation : BaseOperation
    {

        public SearchUserOperation(ServerManager server)
            : base(server)
        {
        }

        /** Request */
        public string Keyword { get; set; }

        public override void Request()
        {
            Logger.Debug("SearchUserOperation::Request");

            SearchUserRequest request = new SearchUserRequest
            {
                KeyWord = Keyword
            };

            Manager.WebClient.QueueRequest<SearchUserRequest, SearchUserResponse>("SearchUserRequest", request, SearchUserResult, ErrorCallback);
        }

        /* Response */
        private void SearchUserResult(Web.GenericWebResponse response)
        {
            Logger.Debug("SearchUserOperation::SearchUserResult");

            SearchUserResponse res = (SearchUserResponse)response.Object;

            // Only a successful reply yields data. Any other result is forwarded with null, so
            // callers check the code before reading the list.
            if (res.Result == ServerResult.Success)
            {
                Response(res.Result, res.UserResults);
            }
            else
            {
                Response(res.Result, null);
            }
        }

    }
}
