/*
 * Runs uploads end to end against a local HTTP server that each test starts on a fixed port, with
 * the process working directory moved into a per-test temp folder. The service's token files
 * appear in a DCS folder under that directory, where the tests read refresh_token.json and
 * ticket.json. Files uploaded to the server are saved in the store folder. The tests cover a first
 * upload, a service built without a config, a repeated upload that refreshes tokens, and a refused
 * refresh that forces a new login.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Ixtelin.DCS.Stubs;
using Microsoft.AspNetCore.Builder;
using Xunit;

// DataCaptureService.AppConfig is static, so each constructor call sets it for every test.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Ixtelin.DCS.Tests
{
    /// <summary>
    /// Uploads run against the server stand-in; the token files land under the working directory,
    /// which these tests point at a folder of their own.
    /// </summary>
    public class UploadTests : IAsyncLifetime
    {
        /// <summary>
        /// Every test shares this one port, which works only because parallel runs are disabled and
        /// each test stops its server in DisposeAsync before the next test starts.
        /// </summary>
        private const int Port = 5381;
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "dcs-upload-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Captured when the instance is built, so DisposeAsync can restore the process-wide
        /// working directory after InitializeAsync has moved it.
        /// </summary>
        private readonly string _originalDirectory = Environment.CurrentDirectory;
        private WebApplication _server;

        private string Store => Path.Combine(_folder, "store");
        private string DcsFile(string name) => Path.Combine(_folder, "DCS", name);

        public Task InitializeAsync()
        {
            Directory.CreateDirectory(_folder);
            // The directory must change before any upload runs, since the token files are placed
            // relative to it.
            Environment.CurrentDirectory = _folder;
            _server = DcsServer.Start(Port, Store, "kel", "secret");
            return Task.CompletedTask;
        }

        public async Task DisposeAsync()
        {
            // Stopping the server frees the port for the next test, and the working directory is
            // restored before the folder is deleted so the process is not left inside a removed
            // directory.
            await _server.StopAsync();
            Environment.CurrentDirectory = _originalDirectory;
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// Every setting points the service at the local server, and the paths come from the
        /// server's own constants so client and server agree on routes.
        /// </summary>
        private static DataCaptureService NewService() => new DataCaptureService(new AppConfig
        {
            Host = "http://127.0.0.1",
            Port = Port.ToString(),
            ClientId = "kel",
            ClientSerect = "secret",
            OAuthUrl = DcsServer.OAuthPath,
            UploadUriUrl = DcsServer.UploadUriPath,
            ExternalIPUrl = DcsServer.ExternalIPPath,
        }, "device-1", "user-token");

        private string WriteFile()
        {
            var path = Path.Combine(_folder, "launches.avro");
            // The file is written with an ixtelin.source entry so the tests can check that
            // uploading keeps existing metadata.
            DataCaptureService.WriteAvroToFile(AppLaunch._SCHEMA.ToString(), path,
                new List<Dictionary<string, object>> { new Dictionary<string, object> { { "app", "game" }, { "seconds", 60 } } },
                new Dictionary<string, string> { { "ixtelin.source", "test" } });
            return path;
        }

        private string Json(string name) => File.ReadAllText(DcsFile(name));

        [Fact]
        public async Task UploadStoresTheFileWithItsSendTime()
        {
            var service = NewService();
            var path = WriteFile();

            await service.UploadAvroDataAsync(path);

            // Assert.Single also checks that nothing else was stored, and the name's ending shows
            // the stored file keeps the original file name after a prefix.
            var stored = Assert.Single(Directory.GetFiles(Store));
            Assert.EndsWith("_launches.avro", stored);
            var metas = await service.GetMetas(stored);
            // The stored copy's header is expected to carry ixtelin.send_datetime in the same
            // second-precision UTC format as the save time.
            Assert.Matches(@"^\d{4}-\d\d-\d\dT\d\d:\d\d:\d\dZ$", metas["ixtelin.send_datetime"]);
            Assert.Equal("test", metas["ixtelin.source"]);
            Assert.Contains("refresh_token", Json("refresh_token.json"));
            Assert.Contains("ticket", Json("ticket.json"));
        }

        [Fact]
        public async Task ServiceMadeWithoutAConfigUploadsWithTheOneAlreadySet()
        {
            // This call exists only to set the static AppConfig; the config-less constructor below
            // relies on that earlier value.
            NewService();
            var path = WriteFile();

            await new DataCaptureService("device-2", "user-token").UploadAvroDataAsync(path);

            Assert.Single(Directory.GetFiles(Store));
        }

        [Fact]
        public async Task SecondUploadRefreshesAndReplacesTheSendTime()
        {
            var service = NewService();
            var path = WriteFile();
            await service.UploadAvroDataAsync(path);
            var firstRefresh = Json("refresh_token.json");
            var ticket = Json("ticket.json");
            var firstSend = (await service.GetMetas(path))["ixtelin.send_datetime"];
            // Waiting just over a second guarantees that the second-precision send time differs
            // between the two uploads.
            await Task.Delay(1100);

            await service.UploadAvroDataAsync(path);

            // The second upload is expected to use the refresh token, getting a new refresh token
            // but keeping the same ticket, and to rewrite the send time in the local file.
            Assert.NotEqual(firstRefresh, Json("refresh_token.json"));
            Assert.Equal(ticket, Json("ticket.json"));
            Assert.NotEqual(firstSend, (await service.GetMetas(path))["ixtelin.send_datetime"]);
            Assert.Equal(2, Directory.GetFiles(Store).Length);
        }

        [Fact]
        public async Task RefusedRefreshFallsBackToAFullLogin()
        {
            var service = NewService();
            var path = WriteFile();
            await service.UploadAvroDataAsync(path);
            var ticket = Json("ticket.json");
            // Replacing the refresh token with one the server never issued makes the refresh fail,
            // so the service is expected to log in again and replace both the ticket and the
            // refresh token.
            File.WriteAllText(DcsFile("refresh_token.json"), "{\"refresh_token\":\"never-issued\"}");

            await service.UploadAvroDataAsync(path);

            Assert.NotEqual(ticket, Json("ticket.json"));
            Assert.DoesNotContain("never-issued", Json("refresh_token.json"));
            Assert.Equal(2, Directory.GetFiles(Store).Length);
        }
    }
}
