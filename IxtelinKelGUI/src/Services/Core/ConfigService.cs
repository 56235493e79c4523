using System.IO;
using System.Threading.Tasks;
using Ixtelin.Kel.Model.Core;
using Newtonsoft.Json;

namespace Ixtelin.Kel.Services.Core
{
    /// <summary>
    /// Reads and saves the program's configs as JSON files under ConstantResource.DataDirectory.
    /// </summary>
    public static class ConfigService
    {
        /// <summary>
        /// Built anew on each call from ConstantResource.CurrentUserAccount, so switching accounts
        /// switches files. Account "abc" maps to Users/abc.json under DataDirectory.
        /// </summary>
        private static string UserFilePath(string suffix) => Path.Combine(ConstantResource.DataDirectory, "Users", ConstantResource.CurrentUserAccount + suffix);

        public static Task<AppConfig> ReadAppConfigAsync()
        {
            return ReadAsync<AppConfig>(ConstantResource.AppConfigFilePath);
        }

        public static Task SaveAppConfigAsync(AppConfig appConfig)
        {
            return SaveAsync(ConstantResource.AppConfigFilePath, appConfig);
        }

        public static Task<UserConfig> ReadUserConfigAsync()
        {
            return ReadAsync<UserConfig>(UserFilePath(".json"));
        }

        public static Task SaveUserConfigAsync(UserConfig userConfig)
        {
            return SaveAsync(UserFilePath(".json"), userConfig);
        }

        public static Task SaveUserProfileAsync(object userProfile)
        {
            return SaveAsync(UserFilePath(".profile.json"), userProfile);
        }

        /// <summary>
        /// A missing file reads as a new T.
        /// </summary>
        private static async Task<T> ReadAsync<T>(string path) where T : new()
        {
            if (!File.Exists(path)) return new T();
            // A file holding only null, or no JSON at all, deserializes to null and also reads as
            // a new T.
            return JsonConvert.DeserializeObject<T>(await File.ReadAllTextAsync(path)) ?? new T();
        }

        private static Task SaveAsync(string path, object value)
        {
            // WriteAllTextAsync does not create folders. CreateDirectory does nothing when the
            // folder already exists.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            return File.WriteAllTextAsync(path, JsonConvert.SerializeObject(value, Formatting.Indented));
        }
    }
}
