namespace Ixtelin.DCS
{
    /// <summary>
    /// Where the data capture server is and how this client signs in to it. Host, Port and the
    /// paths are joined as OAuth.BuildUrl joins them, e.g. Host "http://127.0.0.1", Port "5000"
    /// and OAuthUrl "/oauth/token".
    /// </summary>
    public class AppConfig
    {
        public string ClientId { get; set; }

        public string ClientSerect { get; set; }

        public string Host { get; set; }

        public string Port { get; set; }

        /// <summary>
        /// Path of the token endpoint.
        /// </summary>
        public string OAuthUrl { get; set; }

        /// <summary>
        /// Path of the endpoint that tells where to upload a file.
        /// </summary>
        public string UploadUriUrl { get; set; }

        /// <summary>
        /// Path of the endpoint that answers the caller's external address.
        /// </summary>
        public string ExternalIPUrl { get; set; }
    }
}
