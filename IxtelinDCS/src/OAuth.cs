/*
 * Requests OAuth tokens from a token endpoint. Both methods post a URL-encoded form to
 * BuildUrl(config), which joins Host, Port and OAuthUrl. They send it through
 * AvroHttpUtil.PostDataAsyc with no extra headers and return its parsed JSON map unchanged. A
 * failing status surfaces as the exception that call throws.
 */
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;

namespace Ixtelin.DCS
{
    sealed class OAuth
    {
        /// <summary>
        /// Uses the password grant: uuid is sent as username and userToken as password, with the
        /// client id and secret from config in the form body.
        /// </summary>
        public static async Task<Dictionary<string, string>> GetTokenByUUIDAsync(string uuid, string userToken, AppConfig config)
        {
            var url = BuildUrl(config);
            var parameters = new Dictionary<string, string>();
            parameters.Add("username", uuid);
            parameters.Add("password", userToken);
            parameters.Add("grant_type", "password");
            parameters.Add("client_id", config.ClientId);
            parameters.Add("client_secret", config.ClientSerect);

            var respDto = await AvroHttpUtil.PostDataAsyc(url, parameters, new Dictionary<string, string>());
            return respDto;
        }

        /// <summary>
        /// Uses the refresh_token grant: username carries uuid alongside the refresh token, and the
        /// client credentials go in the form body as in the password request.
        /// </summary>
        public static async Task<Dictionary<string,string>> GetTokenByRefreshAsync(string uuid, string refreshToken, AppConfig config)
        {
            var url = BuildUrl(config);
            var parameters = new Dictionary<string, string>();
            parameters.Add("refresh_token", refreshToken);
            parameters.Add("grant_type", "refresh_token");
            parameters.Add("username", uuid);
            parameters.Add("client_id", config.ClientId);
            parameters.Add("client_secret", config.ClientSerect);

            var respDto = await AvroHttpUtil.PostDataAsyc(url, parameters, new Dictionary<string, string>());
            return respDto;
        }

        /// <summary>
        /// Parts are joined as they are, with nothing inserted between them. For example, Host "H",
        /// Port "8080" and OAuthUrl "/p" give "H:8080/p". An empty Port drops the colon. A path
        /// given takes the place of OAuthUrl.
        /// </summary>
        internal static string BuildUrl(AppConfig config, string path = null)
        {
            var src = new StringBuilder(config.Host);
            if (!string.IsNullOrEmpty(config.Port))
            {
                src.Append(":");
                src.Append(config.Port);
            }
            src.Append(path ?? config.OAuthUrl);
            return src.ToString();
        }
    }
}
