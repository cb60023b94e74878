using System;
using System.IO;

namespace CloudConnectorBase.Logger
{
    /// <summary>
    /// Appends time-stamped entries to a daily file in the "log" folder of the connector's data
    /// folder, the one that Setup's log-files button opens.
    /// </summary>
    public static class DirectoryLogger
    {
        private static readonly object Sync = new object();

        public static void Log(string title, string message)
        {
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "DaltaFen", "log");
            lock (Sync)
            {
                Directory.CreateDirectory(folder);
                File.AppendAllText(Path.Combine(folder, DateTime.Now.ToString("yyyy-MM-dd") + ".log"),
                    $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {title}{Environment.NewLine}{message}{Environment.NewLine}{Environment.NewLine}");
            }
        }
    }
}
