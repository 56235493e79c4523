// Stand-ins for Ixtelin.WPF.Library's Singleton<T> and Log4netLogger, which hands on to log4net.
using System.IO;
using log4net;
using log4net.Config;

namespace Ixtelin.WPF.Library
{
    public static class Singleton<T> where T : new()
    {
        private static readonly System.Lazy<T> _instance = new System.Lazy<T>(() => new T());

        public static T Instance => _instance.Value;
    }
}

namespace Ixtelin.WPF.Library.Logging
{
    public class Log4netLogger
    {
        private ILog _logger;

        /// <summary>
        /// Reads the log4net configuration file at configPath.
        /// </summary>
        public void Configure(string configPath)
        {
            XmlConfigurator.Configure(LogManager.GetRepository(typeof(Log4netLogger).Assembly), new FileInfo(configPath));
        }

        public void CreateLogger(string name)
        {
            _logger = LogManager.GetLogger(typeof(Log4netLogger).Assembly, name);
        }

        public void LogError(string text)
        {
            (_logger ?? LogManager.GetLogger(typeof(Log4netLogger))).Error(text);
        }
    }
}
