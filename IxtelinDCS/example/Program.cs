using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Ixtelin.DCS;

// Writes three records to an Avro file, reads them back and uploads the file.
// Usage: DcsExample HOST PORT CLIENT_ID CLIENT_SECRET, e.g. http://127.0.0.1 5080 kel secret
class Program
{
    const string SchemaString = @"{""type"":""record"",""name"":""AppLaunch"",""fields"":[
        {""name"":""app"",""type"":""string""},{""name"":""seconds"",""type"":""int""}]}";

    /// <summary>
    /// Needs four arguments: host, port, client id and client secret.
    /// </summary>
    static async Task Main(string[] args)
    {
        // These paths are the routes DcsServer maps.
        var config = new AppConfig
        {
            Host = args[0],
            Port = args[1],
            ClientId = args[2],
            ClientSerect = args[3],
            OAuthUrl = "/oauth/token",
            UploadUriUrl = "/upload_uri",
            ExternalIPUrl = "/ip",
        };
        var service = new DataCaptureService(config, "example-device", "example-user-token");

        var path = Path.Combine(Environment.CurrentDirectory, "launches.avro");
        // Every row must give "app" as a string and "seconds" as an int, matching the two fields
        // of SchemaString.
        var rows = new List<Dictionary<string, object>>
        {
            new Dictionary<string, object> { { "app", "editor" }, { "seconds", 12 } },
            new Dictionary<string, object> { { "app", "browser" }, { "seconds", 340 } },
            new Dictionary<string, object> { { "app", "game" }, { "seconds", 5400 } },
        };
        // The avro.codec entry makes the file's blocks deflate-compressed.
        DataCaptureService.WriteAvroToFile(SchemaString, path, rows, new Dictionary<string, string> { { "avro.codec", "deflate" } });

        foreach (var record in DataCaptureService.ReadAvroFromFile(path))
        {
            Console.WriteLine($"{record["app"]}: {record["seconds"]} s");
        }

        await service.UploadAvroDataAsync(path);
        Console.WriteLine($"uploaded {path}, send time {(await service.GetMetas(path))["ixtelin.send_datetime"]}");
    }
}
