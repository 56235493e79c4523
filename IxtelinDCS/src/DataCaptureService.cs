using System;
using Avro;
using Avro.Specific;
using Avro.IO;
using Avro.Generic;
using Avro.File;
using Newtonsoft.Json;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Globalization;
using System.Runtime.CompilerServices;

namespace Ixtelin.DCS
{
    /// <summary>
    /// Main servce of Data Capture Service
    /// </summary>
    public partial class DataCaptureService
    {
        /// <summary>
        /// Static, so the IP found by one instance is shared by every instance.
        /// </summary>
        private static string _localIP;

        /// <summary>
        /// Avro schema, you may modify this.
        /// </summary>
        public Avro.Schema Schema { get; private set; }

        /// <summary>
        /// UUID
        /// </summary>
        public string UUID { get; private set; }

        /// <summary>
        /// User Token
        /// </summary>
        public string UserToken { get; private set; }

        /// <summary>
        /// App Config
        /// </summary>
        public static AppConfig AppConfig { get; set; }


        /// <summary>
        /// A fixed culture keeps the date format stable regardless of the machine's locale.
        /// </summary>
        private static readonly CultureInfo DateTimeCultureInfo = new CultureInfo("en-US");

        /// <summary>
        /// Constructor of DataCaptureService, please provide unique uuid for every single end user / machine using<br></br>
        /// </summary>
        /// <param name="uuid">unique user id, please provide unique uuid for every single end user / machine using</param>
        /// <remarks>Keeps the AppConfig already set.</remarks>
        public DataCaptureService(string uuid, string userToken)
            : this(AppConfig, uuid, userToken)
        {
        }

        /// <summary>
        /// Constructor of DataCaptureService, please provide unique uuid for every single end user / machine using<br></br>
        /// </summary>
        /// <param name="config">Configuration of dcs</param>
        /// <param name="uuid">unique user id, please provide unique uuid for every single end user / machine using</param>
        /// <param name="userToken">your company's end user token</param>
        public DataCaptureService(AppConfig config, string uuid, string userToken)
        {
            if (string.IsNullOrEmpty(uuid))
            {
                throw new ArgumentNullException("UUID");
            }

            // Assigns the shared static config, so the last constructed instance decides AppConfig
            // for all instances.
            AppConfig = config;
            UUID = uuid;
            UserToken = userToken;
            // Not awaited; construction returns before the IP lookup completes.
            GetLocalIP();
        }
    }
}
