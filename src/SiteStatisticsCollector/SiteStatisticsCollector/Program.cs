/*
 * Entry point that reads the database and collector settings from appSettings, logs the collector
 * version and script count, and then runs one collection. Keys missing from the config come
 * through as null.
 */
using System;
using System.Collections.Specialized;
using System.Configuration;

namespace SiteStatisticsCollector
{
    class Program
    {
        static void Main(string[] args)
        {
            NameValueCollection settings = ConfigurationManager.AppSettings;
            DbHelperConnParams connParams = new DbHelperConnParams { server = settings["server"], database = settings["database"], user = settings["user"], password = settings["password"] };
            // bool.Parse throws if deleteWorkingFolder is absent or is not "true" or "false" (case
            // ignored), so this key must be present before anything runs.
            CollectorParams collectorParams = new CollectorParams { customer = settings["customer"], inputFolder = settings["inputFolder"], workingFolder = settings["workingFolder"], zipFolder = settings["zipFolder"], zipPassword = settings["zipPassword"], deleteWorkingFolder = bool.Parse(settings["deleteWorkingFolder"]) };
            StatsManager statsManager = new StatsManager(connParams, collectorParams);
            LogWriter.Instance.WriteToLog(String.Format("Collector {0}, {1} scripts", StatsManager.ProductVersion, statsManager.GetScriptsCount()), true, true);
            statsManager.CollectData();
        }
    }
}
