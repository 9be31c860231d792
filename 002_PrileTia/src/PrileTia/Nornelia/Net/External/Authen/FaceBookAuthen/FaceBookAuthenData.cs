/*
 * Holds a Facebook user id and access token as an implementation of IAuthenData.
 */
namespace PrileTia.Nornelia.Net.External.Authen.FaceBookAuthen
{
    public class FacebookAuthenData : IAuthenData
    {
        public FacebookAuthenData()
        {

        }

        public string UserId { get; set; }
        public string Token { get; set; }
    }
}
