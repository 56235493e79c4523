/*
 * Writes and reads Avro container files of specific or generic records, stamping each written file
 * with header metadata, and prepares a file for upload. Writers take the schema from the first
 * record, merge built-in entries (user id, client id, UTC save time, and the IP address once it
 * has been resolved) with caller entries, and skip keys the Avro writer reserves for itself.
 * Readers return every record, and one overload also returns every header entry as a string.
 * Uploading first rewrites the file with a send-time header entry, then gets an access token,
 * which also makes sure the ticket file exists, then reads that ticket and passes both to the
 * uploader.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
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
        /// <summary>
        /// Serialize avro records to file
        /// </summary>
        /// <typeparam name="T">Record type</typeparam>
        /// <param name="records">Avro records</param>
        /// <param name="savePath">file path to save avro file</param>
        public void SerializeAvroDataToFile<T>(IEnumerable<T> records, Dictionary<string, string> metas, string savePath)
            where T : ISpecificRecord
        {
            // Null or empty input returns silently and writes nothing, so no file is created and
            // any existing file at savePath is left as it is.
            if (records == null || !records.Any())
            {
                return;
            }
            // FileInfo.Directory is the parent folder of savePath, and it is created here so that
            // the FileStream below does not fail on a missing folder.
            var dataDir = new FileInfo(savePath).Directory;
            if (!dataDir.Exists)
            {
                dataDir.Create();
            }

            // The schema of the first record is used for the whole file, so every later record
            // must be writable with that schema.
            var schema = records.First().Schema;
            var writer = new SpecificDatumWriter<T>(schema);
            
            // FileMode.Create truncates any existing file, so a second call with the same path
            // replaces the earlier records instead of appending to them.
            using (var fileWriter = new FileStream(savePath, FileMode.Create))
            using (var dataFileWriter = DataFileWriter<T>.OpenWriter(writer, fileWriter))
            {
                // Basic metas are merged first and caller metas second, so a caller key such as
                // "ixtelin.uid" overrides the built-in value.
                var combinedMetas = GetBasicMetas();
                if (metas != null)
                {
                    combinedMetas = MergeMetas(combinedMetas, metas);
                }
                foreach (var meta in combinedMetas)
                {
                    // Reserved keys are left to the Avro writer, which manages its own header
                    // entries; a caller key in that reserved space is dropped without any error.
                    if (!dataFileWriter.IsReservedMeta(meta.Key))
                    {
                        dataFileWriter.SetMeta(meta.Key, meta.Value);
                    }
                }

                foreach (var record in records)
                {
                    dataFileWriter.Append(record);
                }
            }
        }

        /// <summary>
        /// Serialize avro record to file
        /// </summary>
        /// <param name="record">Avro record</param>
        /// <param name="savePath">file path to save avro file</param>
        public void SerializeAvroDataToFile(ISpecificRecord record, string savePath)
        {
            if (record is null) return;
            // The record is wrapped in an array, so T becomes ISpecificRecord, and null metas
            // means only the basic entries are written.
            SerializeAvroDataToFile(new ISpecificRecord[] { record }, null, savePath);
        }

        /// <summary>
        /// Serialize avro records to file
        /// </summary>
        /// <typeparam name="T">Record type</typeparam>
        /// <param name="records">Avro records</param>
        /// <param name="savePath">file path to save avro file</param>
        public Task SerializeAvroDataToFileAync<T>(IEnumerable<T> records, Dictionary<string, string> metas, string savePath)
            where T : ISpecificRecord
        {
            return Task.Run(() => SerializeAvroDataToFile(records, metas, savePath));
        }

        /// <summary>
        /// Serialize avro record to file
        /// </summary>
        /// <param name="record">Avro record</param>
        /// <param name="savePath">file path to save avro file</param>
        public Task SerializeAvroDataToFileAync(ISpecificRecord record, string savePath)
        {
            return Task.Run(() => SerializeAvroDataToFile(record, savePath));
        }

        /// <summary>
        /// Unlike the specific-record overloads, this generic overload throws
        /// InvalidOperationException on null or empty input instead of returning silently.
        /// </summary>
        public async Task SerializeAvroDataToFileAync(IEnumerable<GenericRecord> records, Dictionary<string, string> metas, string savePath)
        {
            await Task.Run(() =>
            {
                if (records == null || !records.Any())
                {
                    throw new InvalidOperationException("records can not be null or empty");
                }
                var dataDir = new FileInfo(savePath).Directory;
                if (!dataDir.Exists)
                {
                    dataDir.Create();
                }

                // As in the specific overload, the first record fixes the schema for the whole
                // file.
                var schema = records.First().Schema;
                DatumWriter<GenericRecord> writer = new GenericWriter<GenericRecord>(schema);
                
                using (var fileWriter = DataFileWriter<GenericRecord>.OpenWriter(writer, savePath))
                {
                    var combinedMetas = GetBasicMetas();
                    if (metas != null)
                    {
                        combinedMetas = MergeMetas(combinedMetas, metas);
                    }
                    foreach (var meta in combinedMetas)
                    {
                        if (!fileWriter.IsReservedMeta(meta.Key))
                        {
                            fileWriter.SetMeta(meta.Key, meta.Value);
                        }
                    }

                    foreach (var record in records)
                    {
                        fileWriter.Append(record);
                    }
                }
            });
        }

        /// <summary>
        /// Deserialze avro data from file
        /// </summary>
        /// <typeparam name="T">Avro ISpecificRecord type</typeparam>
        /// <param name="dataFilePath">Avro data file path</param>
        /// <returns>Avro records contained in file</returns>
        public IList<T> DeserializeAvroDataFromFile<T>(string dataFilePath) 
            where T : ISpecificRecord, new()
        {
            var records = new List<T>();

            // FileShare.ReadWrite allows the file to be opened even while another handle has it
            // open for writing.
            using (var ins = new FileStream(dataFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (IFileReader<T> reader = DataFileReader<T>.OpenReader(ins))
            {
                while (reader.HasNext())
                {
                    records.Add(reader.Next());
                }
            }

            return records;
        }

        /// <summary>
        /// Deserialze avro data from file
        /// </summary>
        /// <typeparam name="T">Avro ISpecificRecord type</typeparam>
        /// <param name="dataFilePath">Avro data file path</param>
        /// <returns>Avro records contained in file</returns>
        public Task<IList<T>> DeserializeAvroDataFromFileAsync<T>(string dataFilePath)
            where T : ISpecificRecord, new()
        {
            return Task.Run(() => DeserializeAvroDataFromFile<T>(dataFilePath));
        }

        /// <summary>
        /// Deserialze avro data from file
        /// </summary>
        /// <typeparam name="T">Avro ISpecificRecord type</typeparam>
        /// <param name="dataFilePath">Avro data file path</param>
        /// <param name="metas">avro file metas</param>
        /// <returns>Avro records contained in file</returns>
        public IList<T> DeserializeAvroDataFromFile<T>(string dataFilePath, out Dictionary<string, string> metas)
            where T : ISpecificRecord, new()
        {
            var records = new List<T>();

            using (var ins = new FileStream(dataFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (IFileReader<T> reader = DataFileReader<T>.OpenReader(ins))
            {
                // Every key in the file header is copied, including the Avro writer's own entries
                // as well as the ixtelin entries.
                var metaKeys = reader.GetMetaKeys();
                metas = new Dictionary<string, string>();
                foreach (var key in metaKeys)
                {
                    metas.Add(key, reader.GetMetaString(key));
                }

                while (reader.HasNext())
                {
                    records.Add(reader.Next());
                }
            }

            return records;
        }

        /// <summary>
        /// Deserialze avro data from file
        /// </summary>
        /// <param name="dataFilePath">Avro data file path</param>
        /// <returns>Avro records contained in file</returns>
        public async Task<IList<GenericRecord>> DeserializeAvroDataFromFile(string dataFilePath)
        {
            var records = new List<GenericRecord>();
            // The list is filled inside the background task and is returned only after that task
            // has completed.
            await Task.Run(() =>
            {
                using (IFileReader<GenericRecord> reader = DataFileReader<GenericRecord>.OpenReader(dataFilePath))
                {
                    while (reader.HasNext())
                    {
                        records.Add(reader.Next());
                    }
                }
            });
            return records;
        }

        /// <summary>
        /// Read metas from avro data file
        /// </summary>
        /// <param name="dataFilePath">Avro data file path</param>
        /// <returns>Metas contained in file</returns>
        public async Task<Dictionary<string, string>> GetMetas(string dataFilePath)
        {
            var metas = new Dictionary<string, string>();
            // Only the header is read here; no records are decoded from the file.
            await Task.Run(() =>
            {
                using (IFileReader<GenericRecord> reader = DataFileReader<GenericRecord>.OpenReader(dataFilePath))
                {
                    var metaKeys = reader.GetMetaKeys();
                    foreach (var key in metaKeys)
                    {
                        metas.Add(key, reader.GetMetaString(key));
                    }
                }
            });
            return metas;
        }

        /// <summary>
        /// Converts a typed object into a GenericRecord by encoding it to Avro binary in memory and
        /// decoding it again with the same schema, which is used as both the writer and the reader
        /// schema.
        /// </summary>
        public static GenericRecord GenerateGenericRecord<T>(T data, Schema schema)
        {
            using (var stream = new MemoryStream())
            {
                var enc = new BinaryEncoder(stream);
                // The decoder shares the stream with the encoder, so it reads the bytes only after
                // the stream is rewound below.
                Avro.IO.Decoder dec = new BinaryDecoder(stream);
                DatumWriter<T> writer = new Avro.Specific.SpecificWriter<T>(schema);

                writer.Write(data, enc);
                // Flush pushes the buffered bytes into the stream before it is rewound; without it
                // the decoder could find the stream empty.
                enc.Flush();
                stream.Position = 0;
                return new GenericReader<GenericRecord>(schema, schema).Read(null, dec);
            }
        }
        
        /// <summary>
        /// Write avro data<br></br>
        /// you may also modify this method for you self
        /// </summary>
        public static void  WriteAvroToFile(string schemaString, string outputFilePath, List<Dictionary<string, object>> avroData, Dictionary<string, string> meta)
        {
            var schema = Schema.Parse(schemaString) as Avro.RecordSchema;
            var writer = new GenericWriter<GenericRecord>(schema);
            
            // TryGetValue sets coder to null when the key is absent, and IsNullOrEmpty covers both
            // that case and an empty value.
            string coder = "";
            meta.TryGetValue("avro.codec", out coder);
            Codec codec = null;
            if (!string.IsNullOrEmpty(coder))
            {
                codec = Codec.CreateCodecFromString(coder);
                // The codec entry is removed from the caller's dictionary itself, so the caller
                // sees the change, and the key is not passed to SetMeta below.
                meta.Remove("avro.codec");
            }
            using (var dataFileWriter = DataFileWriter<GenericRecord>.OpenWriter(writer, outputFilePath, codec))
            {
                foreach (var kv in meta)
                {
                    dataFileWriter.SetMeta(kv.Key, kv.Value);
                }
                foreach (Dictionary<string, object> row in avroData)
                {
                    // Each row's keys are used as field names of the parsed record schema, and any
                    // field missing from a row is simply not set by this loop.
                    GenericRecord r = new GenericRecord(schema);
                    foreach (var v in row)
                    {
                        r.Add(v.Key, v.Value);
                    }
                    dataFileWriter.Append(r);
                }
            }
        }

        /// <summary>
        /// Because this is an iterator, the file is opened only when enumeration starts and closed
        /// when enumeration finishes or the enumerator is disposed. Each new enumeration opens the
        /// file again.
        /// </summary>
        public static IEnumerable<GenericRecord> ReadAvroFromFile(string filePath)
        {
            using (IFileReader<GenericRecord> reader = DataFileReader<GenericRecord>.OpenReader(filePath))
            {
                while (reader.HasNext())
                {
                    var record = reader.Next();
                    yield return record;
                }
            }
        }

        public async Task UploadAvroDataAsync(string avroFilePath)
        {
            // The file is rewritten with a send-time entry before any network call, so the entry
            // is present even if getting the token or uploading fails afterwards.
            await SetSendTimeAsync(avroFilePath, DateTime.UtcNow);

            var accessToken = await GetAccessTokenAsync(this.UUID, this.UserToken);

            // This read must come after GetAccessTokenAsync, because that call writes ticket.json
            // when it is missing; a missing "ticket" key throws KeyNotFoundException.
            var ticketPath = Path.Combine(Environment.CurrentDirectory, "DCS", "ticket.json");
            var ticketDic = DeserializeJsonData<Dictionary<string, string>>(ticketPath);
            var ticket = ticketDic["ticket"];

            var uploadUriBlock = await S3Uploader.GetUploadUriBlockAsync(accessToken, ticket, avroFilePath, AppConfig);
            await S3Uploader.PostAvroFileAsync(uploadUriBlock, avroFilePath);
        }

        private Dictionary<string, string> GetBasicMetas()
        {
            var dict = new Dictionary<string, string>();

            dict.Add("ixtelin.uid", this.UUID);
            dict.Add("ixtelin.pid", AppConfig.ClientId);
            dict.Add("ixtelin.save_time", FormatDateTime(DateTime.UtcNow));
            // _localIP is filled by a background lookup started in the constructor, so files saved
            // before that lookup finishes, or after it fails, carry no IP entry.
            if (!string.IsNullOrEmpty(_localIP))
            {
                dict.Add("ixtelin.originating_ip", _localIP);
            }
            return dict;
        }

        /// <summary>
        /// Dictionaries are applied in argument order and later values replace earlier ones; for
        /// example, merging {a:1, b:2} with {b:3} gives {a:1, b:3}.
        /// </summary>
        private Dictionary<string, string> MergeMetas(params Dictionary<string, string>[] metas)
        {
            var dict = new Dictionary<string, string>();
            foreach (var subDict in metas)
            {
                foreach (var kv in subDict)
                {
                    if (dict.ContainsKey(kv.Key))
                    {
                        dict[kv.Key] = kv.Value;
                    }
                    else
                    {
                        dict.Add(kv.Key, kv.Value);
                    }
                }
            }
            return dict;
        }

        private Task SetSendTimeAsync(string avroFilePath, DateTime sendTime)
        {
            return Task.Run(() => SetSendTime(avroFilePath, sendTime));
        }

        private void SetSendTime(string avroFilePath, DateTime sendTime)
        {
            // Records are copied into a side file that then replaces the original, because the
            // file cannot be rewritten while it is being read.
            var targetPath = avroFilePath + ".tmp";

            // read 
            using (IFileReader<GenericRecord> reader = DataFileReader<GenericRecord>.OpenReader(avroFilePath))
            {
                // A file with no records is returned unchanged, so it gets no send time and no
                // .tmp file is created.
                if (!reader.HasNext()) return;

                // init writer
                var first = reader.Next();
                // The schema comes from the first record, which is written out ahead of the
                // remaining records.
                var writer = new GenericWriter<GenericRecord>(first.Schema);
                using (var dataFileWriter = DataFileWriter<GenericRecord>.OpenWriter(writer, targetPath))
                {
                    // copy old meta
                    var metaKeys = reader.GetMetaKeys();
                    foreach (var key in metaKeys)
                    {
                        // Any earlier send time is skipped here so that only the new value set
                        // below ends up in the header.
                        if (!dataFileWriter.IsReservedMeta(key) && key != "ixtelin.send_datetime")
                        {
                            // GetMeta returns the raw bytes, so the old entries are copied exactly
                            // as they were stored.
                            dataFileWriter.SetMeta(key, reader.GetMeta(key));
                        }
                    }
                    // add send time
                    dataFileWriter.SetMeta("ixtelin.send_datetime", FormatDateTime(sendTime));

                    // write all record
                    dataFileWriter.Append(first);
                    while (reader.HasNext())
                    {
                        dataFileWriter.Append(reader.Next());
                    }
                }
            }

            // delete old file
            File.Delete(avroFilePath);

            // move file
            File.Move(targetPath, avroFilePath);
        }
        
        /// <summary>
        /// async void: the constructor does not wait for this lookup, any exception is swallowed,
        /// and on failure the static _localIP keeps its previous value.
        /// </summary>
        private async void GetLocalIP()
        {
            try
            {
                _localIP = await IPHelper.GetExternalIPAsync();
            }
            catch { }
        }
    }
}
