/*
 * Sends HTTP POST requests and hands back the server's reply. PostDataAsyc posts a URL-encoded
 * form and parses the JSON reply into a string map. PostFileAsync posts text fields plus one file
 * as multipart form data and returns the reply text unparsed. Each call creates and disposes its
 * own HttpClient, copies the given headers onto it, and throws HttpRequestException on a
 * non-success status.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Ixtelin.DCS 
{
    static class AvroHttpUtil
    {
        public static async Task<Dictionary<string, string>> PostDataAsyc(string url, Dictionary<string,string> parameters, Dictionary<string, string> headers) 
        {
            using (var httpClient = new HttpClient())
            {
                foreach (KeyValuePair<string, string> pair in headers)
                {
                    // DefaultRequestHeaders.Add checks each header, so a content header such as
                    // Content-Type throws here before any request is sent.
                    httpClient.DefaultRequestHeaders.Add(pair.Key, pair.Value);
                }

                using (var httpParam = new FormUrlEncodedContent(parameters))
                {
                    var httpResp = await httpClient.PostAsync(url, httpParam);
                    // The body is read before the status check, so on a failing status the text is
                    // read and then discarded when the exception is thrown.
                    var respStr = await httpResp.Content.ReadAsStringAsync();

                    httpResp.EnsureSuccessStatusCode();

                    // The reply is expected to be one JSON object, and its members become the keys
                    // and values of the returned map.
                    var respMap = JsonConvert.DeserializeObject<Dictionary<string, string>>(respStr);

                    return respMap;
                }
            }
        }


        public static async Task<string> PostFileAsync(string url, string filePath, Dictionary<string, string> parameters, Dictionary<string, string> headers)
        {
            using (var httpClient = new HttpClient())
            {
                foreach (KeyValuePair<string, string> pair in headers)
                {
                    httpClient.DefaultRequestHeaders.Add(pair.Key, pair.Value);
                }

                Encoding encoding = Encoding.UTF8;
                string boundary = string.Format("----------{0:N}", Guid.NewGuid()); // 定义数据分隔线
                using (var multipartFormDataContent = new MultipartFormDataContent(boundary))
                {
                    foreach (KeyValuePair<string, string> pair in parameters)
                    {
                        // Each parameter becomes its own part holding the value's UTF-8 bytes,
                        // with its key as the field name.
                        var dataContent = new ByteArrayContent(encoding.GetBytes(pair.Value));
                        multipartFormDataContent.Add(dataContent, pair.Key);
                    }

                    // FileMode.Open throws if the file is missing. The file is only read, so a
                    // read-only file or one another process is writing can be sent. The stream must
                    // stay open until PostAsync finishes, so the await sits inside this using.
                    using (var filestream = new System.IO.FileStream(filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite))
                    {
                        var streamContent = new StreamContent(filestream);
                        streamContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/octet-stream");
                        // The file part is named "file", carries no filename, and follows all the
                        // text parts.
                        multipartFormDataContent.Add(streamContent, "file");

                        var response = await httpClient.PostAsync(url, multipartFormDataContent);
                        response.EnsureSuccessStatusCode();
                        var body = await response.Content.ReadAsStringAsync();
                        return body;
                    }
                }
            }
        }
    }
}
