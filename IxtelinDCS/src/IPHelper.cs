using System.Net.Http;
using System.Threading.Tasks;

namespace Ixtelin.DCS
{
    static class IPHelper
    {
        /// <summary>
        /// Asks the address-echo endpoint of DataCaptureService.AppConfig for this machine's
        /// external address.
        /// </summary>
        public static async Task<string> GetExternalIPAsync()
        {
            var config = DataCaptureService.AppConfig;
            using (var httpClient = new HttpClient())
            {
                var ip = await httpClient.GetStringAsync(OAuth.BuildUrl(config, config.ExternalIPUrl));
                return ip.Trim();
            }
        }
    }
}
