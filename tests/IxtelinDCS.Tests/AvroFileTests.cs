/*
 * Exercises DataCaptureService's Avro file round trips. Records are written through the specific,
 * generic and dictionary-row paths, then read back and their header metadata checked. AppLaunch is
 * a hand-written specific record whose schema is also used to build generic records, so every path
 * shares one two-field layout. xUnit builds a new class instance for each test, so each test gets
 * its own temp folder, which Dispose deletes. Each test also gets a service built with a fixed
 * device id and client id, and the metadata assertions expect to find those values in the file
 * header.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avro;
using Avro.Generic;
using Avro.Specific;
using Ixtelin.DCS;
using Xunit;

namespace Ixtelin.DCS.Tests
{
    public class AppLaunch : ISpecificRecord
    {
        public static readonly Schema _SCHEMA = Schema.Parse(@"{""type"":""record"",""name"":""AppLaunch"",""namespace"":""Ixtelin.DCS.Tests"",""fields"":[
            {""name"":""app"",""type"":""string""},{""name"":""seconds"",""type"":""int""}]}");

        public Schema Schema => _SCHEMA;
        public string App { get; set; }
        public int Seconds { get; set; }

        /// <summary>
        /// Positions follow the schema's field order: 0 is app, and any other position is read as
        /// seconds, so Get(1) returns Seconds.
        /// </summary>
        public object Get(int fieldPos) => fieldPos == 0 ? (object)App : Seconds;

        public void Put(int fieldPos, object fieldValue)
        {
            // The casts are unchecked, so a value of the wrong type for its position throws
            // InvalidCastException.
            if (fieldPos == 0) App = (string)fieldValue; else Seconds = (int)fieldValue;
        }
    }

    public class AvroFileTests : IDisposable
    {
        /// <summary>
        /// Nothing in the constructor creates this folder, which is why Dispose checks that it
        /// exists before deleting it.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "dcs-tests-" + Guid.NewGuid().ToString("N"));
        private readonly DataCaptureService _service = new DataCaptureService(new AppConfig { ClientId = "kel" }, "device-1", "user-token");

        public void Dispose()
        {
            if (Directory.Exists(_folder)) Directory.Delete(_folder, true);
        }

        private static GenericRecord Generic(string app, int seconds)
        {
            // The cast holds because the schema is parsed from a record definition, and adding the
            // fields by name fills them in schema order, so the generic record has the same layout
            // as AppLaunch.
            var record = new GenericRecord((RecordSchema)AppLaunch._SCHEMA);
            record.Add("app", app);
            record.Add("seconds", seconds);
            return record;
        }

        [Fact]
        public void SpecificRecordsComeBackWithTheirMetas()
        {
            // The nested "new" folder does not exist beforehand, so reading the file back also
            // shows that the serializer creates missing directories.
            var path = Path.Combine(_folder, "new", "specific.avro");
            var records = new[] { new AppLaunch { App = "editor", Seconds = 12 }, new AppLaunch { App = "game", Seconds = 5400 } };

            _service.SerializeAvroDataToFile(records, new Dictionary<string, string> { { "ixtelin.session", "7" } }, path);
            var read = _service.DeserializeAvroDataFromFile<AppLaunch>(path, out var metas);

            Assert.Equal(new[] { "editor", "game" }, read.Select(r => r.App));
            Assert.Equal(5400, read[1].Seconds);
            // Alongside the caller's session entry, the test expects uid to come from the
            // constructor's device id and pid from the config's ClientId, plus a UTC save time
            // with second precision.
            Assert.Equal("device-1", metas["ixtelin.uid"]);
            Assert.Equal("kel", metas["ixtelin.pid"]);
            Assert.Equal("7", metas["ixtelin.session"]);
            Assert.Matches(@"^\d{4}-\d\d-\d\dT\d\d:\d\d:\d\dZ$", metas["ixtelin.save_time"]);
        }

        [Fact]
        public async Task GenericRecordsComeBack()
        {
            var path = Path.Combine(_folder, "generic.avro");

            // Null metadata is passed here to check that the generic async path accepts it.
            await _service.SerializeAvroDataToFileAync(new[] { Generic("browser", 340) }, null, path);
            var read = await _service.DeserializeAvroDataFromFile(path);

            Assert.Equal("browser", Assert.Single(read)["app"]);
            Assert.Equal(340, read[0]["seconds"]);
        }

        [Fact]
        public async Task GetMetasReadsTheFileHeader()
        {
            var path = Path.Combine(_folder, "metas.avro");
            await _service.SerializeAvroDataToFileAync(new AppLaunch[] { new AppLaunch { App = "a" } }, new Dictionary<string, string> { { "ixtelin.batch", "b1" } }, path);

            var metas = await _service.GetMetas(path);

            Assert.Equal("b1", metas["ixtelin.batch"]);
            // avro.codec and avro.schema are header entries written by the Avro container; the
            // test expects the null codec and the schema text naming the record.
            Assert.Equal("null", metas["avro.codec"]);
            Assert.Contains("AppLaunch", metas["avro.schema"]);
        }

        [Fact]
        public void GenerateGenericRecordCopiesTheFields()
        {
            var record = DataCaptureService.GenerateGenericRecord(new AppLaunch { App = "editor", Seconds = 12 }, AppLaunch._SCHEMA);

            Assert.Equal("editor", record["app"]);
            Assert.Equal(12, record["seconds"]);
        }

        [Fact]
        public async Task WriteAvroToFileTakesTheCodecOutOfTheMetas()
        {
            var path = Path.Combine(_folder, "rows.avro");
            Directory.CreateDirectory(_folder);
            var meta = new Dictionary<string, string> { { "avro.codec", "deflate" }, { "ixtelin.source", "rows" } };
            var rows = new List<Dictionary<string, object>>
            {
                new Dictionary<string, object> { { "app", "editor" }, { "seconds", 12 } },
                new Dictionary<string, object> { { "app", "game" }, { "seconds", 5400 } },
            };

            // The meta dictionary belongs to the caller, and the assertion after this call shows
            // that WriteAvroToFile removes avro.codec from it while still writing the file with
            // the deflate codec.
            DataCaptureService.WriteAvroToFile(AppLaunch._SCHEMA.ToString(), path, rows, meta);

            Assert.False(meta.ContainsKey("avro.codec"));
            Assert.Equal(new object[] { "editor", "game" }, DataCaptureService.ReadAvroFromFile(path).Select(r => r["app"]));
            var metas = await _service.GetMetas(path);
            Assert.Equal("deflate", metas["avro.codec"]);
            Assert.Equal("rows", metas["ixtelin.source"]);
        }

        [Fact]
        public async Task EmptyInputWritesNoSpecificFileButThrowsForGeneric()
        {
            var path = Path.Combine(_folder, "empty.avro");

            // An empty specific array is expected to write no file, while the same empty input on
            // the generic async path is expected to throw InvalidOperationException.
            _service.SerializeAvroDataToFile(new AppLaunch[0], null, path);

            Assert.False(File.Exists(path));
            await Assert.ThrowsAsync<InvalidOperationException>(() => _service.SerializeAvroDataToFileAync(new GenericRecord[0], null, path));
        }

        [Fact]
        public async Task CallerMetasWinAndReservedKeysAreSkipped()
        {
            var path = Path.Combine(_folder, "override.avro");
            // Caller entries override the service's own uid, but a caller-supplied avro.codec is
            // ignored and the file keeps the null codec.
            var metas = new Dictionary<string, string> { { "ixtelin.uid", "caller" }, { "avro.codec", "deflate" } };

            await _service.SerializeAvroDataToFileAync(new[] { Generic("a", 1) }, metas, path);
            var read = await _service.GetMetas(path);

            Assert.Equal("caller", read["ixtelin.uid"]);
            Assert.Equal("null", read["avro.codec"]);
        }

        [Fact]
        public void EmptyUuidThrows()
        {
            // An empty device id is expected to be rejected with ArgumentNullException
            // specifically, not the broader ArgumentException.
            Assert.Throws<ArgumentNullException>(() => new DataCaptureService(new AppConfig(), "", "token"));
        }
    }
}
