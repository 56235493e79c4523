/*
 * Obtains an OAuth access token for a user id and caches the refresh token and ticket as JSON
 * files in a DCS folder under the current directory, and supplies JSON file and date-format
 * helpers. When both files exist, the stored refresh token is exchanged for new tokens; otherwise,
 * or when that exchange fails in any way, both files are deleted and new tokens are fetched by
 * user id and user token.
 */
using System;
using System.Collections.Generic;
using Avro;
using Avro.Specific;
using Avro.IO;
using Avro.Generic;
using System.IO;
using Avro.File;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;

namespace Ixtelin.DCS
{
    /// <summary>
    /// Main servce of Data Capture Service
    /// </summary>
    public partial class DataCaptureService
    {
        private static async Task<string> GetAccessTokenAsync(string uuid, string userToken)
        {
            var directory = Path.Combine(Environment.CurrentDirectory, "DCS");
            MakeSureDirectoryExist(directory);

            var refreshTokenPath = Path.Combine(directory, "refresh_token.json");
            var ticketPath = Path.Combine(directory, "ticket.json");

            var needReGetRefreshToken = true;
            // Both files are required, so if only one of them is present, new tokens are fetched
            // by user id and both files are rewritten.
            if (File.Exists(refreshTokenPath) && File.Exists(ticketPath))
            {
                needReGetRefreshToken = false;
            }

            if (needReGetRefreshToken)
            {
                var oAuthJson = await OAuth.GetTokenByUUIDAsync(uuid, userToken, AppConfig);

                var refreshTokenContent = new Dictionary<string, string> {
                        {
                            "refresh_token", oAuthJson["refresh_token"]
                        }
                    };
                SerializeJsonData(refreshTokenPath, refreshTokenContent);

                var ticketContent = new Dictionary<string, string> {
                        {
                            "ticket", oAuthJson["ticket"]
                        }
                    };
                SerializeJsonData(ticketPath, ticketContent);
                return oAuthJson["access_token"];
            }
            else
            {
                try
                {
                    // The ticket file is left untouched on this path, so the ticket from the first
                    // fetch keeps being used.
                    var refreshToken = DeserializeJsonData<Dictionary<string, string>>(refreshTokenPath)["refresh_token"];
                    var oAuthJson = await OAuth.GetTokenByRefreshAsync(uuid, refreshToken, AppConfig);

                    // update refresh token
                    var refreshTokenContent = new Dictionary<string, string> {
                        {
                            "refresh_token",  oAuthJson["refresh_token"]
                        }
                    };
                    SerializeJsonData(refreshTokenPath, refreshTokenContent);
                    return oAuthJson["access_token"];
                }
                catch { }
                await Task.Run(() =>
                {
                    File.Delete(refreshTokenPath);
                    File.Delete(ticketPath);
                });
                // With both files deleted, the recursive call takes the fetch-by-user-id branch,
                // so an error from that branch propagates to the caller instead of recursing
                // again.
                return await GetAccessTokenAsync(uuid, userToken);
            }
        }


        private static T DeserializeJsonData<T>(string filePath)
        {
            string jsonTxt = File.ReadAllText(filePath);
            return JsonConvert.DeserializeObject<T>(jsonTxt);
        }

        private static void SerializeJsonData(string filename, object data)
        {
            var contentStr = JsonConvert.SerializeObject(data, Formatting.Indented);
            File.WriteAllText(filename, contentStr);
        }

        private static void MakeSureDirectoryExist(string dirPath)
        {
            if (!Directory.Exists(dirPath))
            {
                Directory.CreateDirectory(dirPath);
            }
        }

        private static string FormatDateTime(DateTime time)
        {
            // T and Z are not format specifiers, so they appear literally in the output; Z is
            // added whatever the DateTime kind is, so callers must pass UTC values, as both
            // callers here do. The en-US culture keeps the colon as the time separator.
            return time.ToString("yyyy-MM-ddTHH:mm:ssZ", DateTimeCultureInfo);
        }
    }
}
