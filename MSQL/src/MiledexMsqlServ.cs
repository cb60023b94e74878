/*
 * Runs as a Windows service. On start it reads an optional logging flag and sets the storage
 * folder, then opens a WCF host for ApiMessageService; on stop it closes that host.
 */
using System;
using System.IO;
using System.ServiceModel;
using System.ServiceProcess;
using Newtonsoft.Json.Linq;

namespace MSQL
{
    /// <summary>
    /// The Windows service that Setup starts and stops: it hosts ApiMessageService at the endpoint
    /// in App.config.
    /// </summary>
    public class MiledexMsqlServ : ServiceBase
    {
        private ServiceHost _host;

        public MiledexMsqlServ()
        {
            ServiceName = "MiledexMsqlServ";
        }

        public static void Main()
        {
            Run(new MiledexMsqlServ());
        }

        protected override void OnStart(string[] args)
        {
            var dataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "DaltaFen");
            var settingsFile = Path.Combine(dataFolder, "msql_settings.json");
            if (File.Exists(settingsFile))
            {
                // Without the settings file or its log member, logging stays off. Malformed JSON
                // in the file throws out of OnStart.
                Globals.Log = (bool?)JObject.Parse(File.ReadAllText(settingsFile))["log"] ?? false;
            }
            // Ends in a separator because ConnFilePath appends file names directly to it.
            Globals.LocalStoragePath = dataFolder + Path.DirectorySeparatorChar;

            _host = new ServiceHost(typeof(ApiMessageService));
            _host.Open();
        }

        protected override void OnStop()
        {
            _host?.Close();
        }
    }
}
