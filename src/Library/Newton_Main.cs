using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace IxreNex.Library
{
    /// <summary>
    /// The API's calls. Each posts an execute form to the API's address and returns the JSON body,
    /// in which Sent tells whether the server accepted it.
    /// </summary>
    public static class Newton_Main
    {
        static readonly HttpClient client = new HttpClient();

        public static async Task<string> GetStringFromPOST(string url, Dictionary<string, string> postCollection)
        {
            var response = await client.PostAsync(url, new FormUrlEncodedContent(postCollection));
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsStringAsync();
        }

        static Task<string> Execute(Dictionary<string, string> postCollection)
        {
            return GetStringFromPOST(Extensions.BreakDownApiUrl(), postCollection);
        }

        /// <summary>
        /// Fills the token, user id and account in Cache; false when the server refuses the login.
        /// </summary>
        public static async Task<bool> Login(string username, string password)
        {
            var login = JObject.Parse(await Execute(new() { { "execute", "100" }, { "username", username }, { "password", password } }));
            if (!(bool)login["Sent"])
                return false;
            Cache.AuthToken = (string)login["Token"];
            Cache.UserId = (string)login["UserId"];
            Cache.AccountInfo = login["Account"].ToObject<AccountModel>();
            return true;
        }

        public static Task<string> GetFriendsListResponse(string token, string md5)
        {
            return Execute(new() { { "execute", "110" }, { "token", token }, { "md5username", md5 } });
        }

        public static Task<string> GetLiveChatThreadResponse(string token, string username, string friendAccountId)
        {
            return Execute(new() { { "execute", "120" }, { "token", token }, { "username", username }, { "friend_account_id", friendAccountId } });
        }

        public static Task<string> GetLiveChatMessageResponse(string token, string username, string receiverId, string title, string message)
        {
            return Execute(new() { { "execute", "121" }, { "token", token }, { "username", username }, { "receiver_id", receiverId }, { "title", title }, { "message", message } });
        }

        /// <summary>
        /// Cache.NodeApiUrl is left blank when the server offers no live chat.
        /// </summary>
        public static async Task GetAndCacheLiveChatUrl(string token)
        {
            var response = JObject.Parse(await Execute(new() { { "execute", "130" }, { "token", token } }));
            Cache.NodeApiUrl = (string)response["Url"] ?? "";
        }
    }
}
