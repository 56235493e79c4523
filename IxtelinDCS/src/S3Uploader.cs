using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Ixtelin.DCS
{
    static class S3Uploader
    {
        /// <summary>
        /// Asks the server where this file goes; the answer holds the upload "url" and the form
        /// fields that must go with the file.
        /// </summary>
        public static Task<Dictionary<string, string>> GetUploadUriBlockAsync(string accessToken, string ticket, string avroFilePath, AppConfig config)
        {
            var parameters = new Dictionary<string, string>
            {
                { "ticket", ticket },
                { "file_name", Path.GetFileName(avroFilePath) },
            };
            var headers = new Dictionary<string, string> { { "Authorization", "Bearer " + accessToken } };
            return AvroHttpUtil.PostDataAsyc(OAuth.BuildUrl(config, config.UploadUriUrl), parameters, headers);
        }

        public static Task<string> PostAvroFileAsync(Dictionary<string, string> block, string avroFilePath)
        {
            var fields = block.Where(pair => pair.Key != "url").ToDictionary(pair => pair.Key, pair => pair.Value);
            return AvroHttpUtil.PostFileAsync(block["url"], avroFilePath, fields, new Dictionary<string, string>());
        }
    }
}
