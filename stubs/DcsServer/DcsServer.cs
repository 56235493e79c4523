// Stand-in for the data capture server that IxtelinDCS talks to, which can't be had here.
// It does the server's work on 127.0.0.1: issues and checks OAuth tokens, hands out upload
// blocks, keeps the uploaded files in a folder and echoes the caller's address.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Net.Http.Headers;

namespace Ixtelin.DCS.Stubs
{
    public class DcsServer
    {
        public const string OAuthPath = "/oauth/token";
        public const string UploadUriPath = "/upload_uri";
        public const string UploadPath = "/upload";
        public const string ExternalIPPath = "/ip";

        private readonly ConcurrentDictionary<string, bool> _accessTokens = new ConcurrentDictionary<string, bool>();
        private readonly ConcurrentDictionary<string, bool> _refreshTokens = new ConcurrentDictionary<string, bool>();
        private readonly ConcurrentDictionary<string, bool> _tickets = new ConcurrentDictionary<string, bool>();
        private readonly ConcurrentDictionary<string, string> _uploadSignatures = new ConcurrentDictionary<string, string>();

        /// <summary>
        /// Usage: DcsServer PORT STORE_FOLDER CLIENT_ID CLIENT_SECRET
        /// </summary>
        public static void Main(string[] args)
        {
            var app = Start(int.Parse(args[0]), args[1], args[2], args[3]);
            Console.WriteLine($"DCS stand-in on http://127.0.0.1:{args[0]}, files in {args[1]}");
            app.WaitForShutdown();
        }

        public static WebApplication Start(int port, string storeFolder, string clientId, string clientSecret)
        {
            Directory.CreateDirectory(storeFolder);
            var builder = WebApplication.CreateBuilder();
            builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
            builder.Logging.ClearProviders();
            var app = builder.Build();
            var server = new DcsServer();
            var uploadUrl = $"http://127.0.0.1:{port}{UploadPath}";

            app.MapPost(OAuthPath, async (HttpRequest request) =>
            {
                var form = await request.ReadFormAsync();
                if (form["client_id"] != clientId || form["client_secret"] != clientSecret) return Results.Unauthorized();
                var answer = new Dictionary<string, string>();
                switch ((string)form["grant_type"])
                {
                    case "password":
                        if (string.IsNullOrEmpty(form["username"])) return Results.BadRequest();
                        answer["ticket"] = server.Issue(server._tickets);
                        break;
                    case "refresh_token":
                        if (!server._refreshTokens.TryRemove((string)form["refresh_token"] ?? "", out _)) return Results.BadRequest();
                        break;
                    default:
                        return Results.BadRequest();
                }
                answer["access_token"] = server.Issue(server._accessTokens);
                answer["refresh_token"] = server.Issue(server._refreshTokens);
                return Results.Json(answer);
            });

            app.MapPost(UploadUriPath, async (HttpRequest request) =>
            {
                var form = await request.ReadFormAsync();
                var authorization = (string)request.Headers.Authorization ?? "";
                if (!authorization.StartsWith("Bearer ") || !server._accessTokens.ContainsKey(authorization.Substring(7))) return Results.Unauthorized();
                if (!server._tickets.ContainsKey((string)form["ticket"] ?? "") || string.IsNullOrEmpty(form["file_name"])) return Results.BadRequest();
                var key = Guid.NewGuid().ToString("N") + "_" + Path.GetFileName(form["file_name"]);
                var signature = Guid.NewGuid().ToString("N");
                server._uploadSignatures[key] = signature;
                return Results.Json(new Dictionary<string, string> { { "url", uploadUrl }, { "key", key }, { "signature", signature } });
            });

            // The client sends the file part without a file name, so the parts are read one by one
            // rather than through ReadFormAsync, which would take that part for a text field.
            app.MapPost(UploadPath, async (HttpRequest request) =>
            {
                var boundary = HeaderUtilities.RemoveQuotes(MediaTypeHeaderValue.Parse(request.ContentType).Boundary).Value;
                var reader = new MultipartReader(boundary, request.Body);
                var fields = new Dictionary<string, string>();
                var file = new MemoryStream();
                for (var section = await reader.ReadNextSectionAsync(); section != null; section = await reader.ReadNextSectionAsync())
                {
                    var name = HeaderUtilities.RemoveQuotes(ContentDispositionHeaderValue.Parse(section.ContentDisposition).Name).Value;
                    if (name == "file") await section.Body.CopyToAsync(file);
                    else fields[name] = await new StreamReader(section.Body).ReadToEndAsync();
                }
                var key = fields.GetValueOrDefault("key") ?? "";
                if (file.Length == 0 || !server._uploadSignatures.TryRemove(new KeyValuePair<string, string>(key, fields.GetValueOrDefault("signature")))) return Results.StatusCode(403);
                await File.WriteAllBytesAsync(Path.Combine(storeFolder, key), file.ToArray());
                return Results.Text(key);
            });

            app.MapGet(ExternalIPPath, (HttpContext context) => Results.Text(context.Connection.RemoteIpAddress?.ToString()));

            app.Start();
            return app;
        }

        private string Issue(ConcurrentDictionary<string, bool> issued)
        {
            var token = Guid.NewGuid().ToString("N");
            issued[token] = true;
            return token;
        }
    }
}
