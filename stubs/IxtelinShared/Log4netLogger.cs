// Stand-in for Ixtelin.Emily.Settings' Log4netLogger: sets log4net up to log into a folder.
using System.IO;
using System.Reflection;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;

namespace Ixtelin.Emily.Settings
{
    public static class Log4netLogger
    {
        /// <summary>
        /// Logs into root/ixtelin.log; a log4net configuration file of that name in root, when
        /// there is one, is applied over it.
        /// </summary>
        public static void Configure(string root, string fileName)
        {
            Directory.CreateDirectory(root);
            var repository = LogManager.GetRepository(Assembly.GetExecutingAssembly());
            repository.ResetConfiguration();
            var layout = new PatternLayout("%date %-5level %logger - %message%newline");
            var appender = new FileAppender { File = Path.Combine(root, "ixtelin.log"), Layout = layout, AppendToFile = true };
            layout.ActivateOptions();
            appender.ActivateOptions();
            BasicConfigurator.Configure(repository, appender);
            var configFile = new FileInfo(Path.Combine(root, fileName));
            if (configFile.Exists) XmlConfigurator.Configure(repository, configFile);
        }
    }
}
