using Newtonsoft.Json;
using System;
using System.Text;

namespace PrileTia.Nornelia.Security.Token
{
    /// <summary>
    /// The session token the login service issues: base64 of the JSON of this class. TokenPass is the
    /// account's chat password (for a new guest, also its login password).
    /// </summary>
    public class TokenData
    {
        public long UId { get; set; }
        public string TokenPass { get; set; }

        public string EncodeToken()
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(this)));
        }

        /// <summary>
        /// Null when the text is not a token.
        /// </summary>
        public static TokenData DecodeToken(string token)
        {
            try
            {
                return JsonConvert.DeserializeObject<TokenData>(Encoding.UTF8.GetString(Convert.FromBase64String(token)));
            }
            catch (Exception e) when (e is FormatException || e is JsonException || e is ArgumentNullException)
            {
                return null;
            }
        }
    }
}
