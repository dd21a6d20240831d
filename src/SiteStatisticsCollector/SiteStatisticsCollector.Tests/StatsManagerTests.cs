/*
 * Builds a throwaway SQLite site database and three SQL scripts in a temporary folder, runs a full
 * collection through StatsManager, and inspects the password-protected zip it leaves behind. One
 * script succeeds with a placeholder filled from an app setting, and two fail on a missing table.
 * The assertions cover the quoted CSV output, the schema file, the customer line, the error log
 * and the progress count.
 */
using System.Configuration;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.Data.Sqlite;
using Xunit;

namespace SiteStatisticsCollector.Tests
{
    public class StatsManagerTests
    {
        private static string Read(ZipFile zip, string name)
        {
            using (StreamReader reader = new StreamReader(zip.GetInputStream(zip.GetEntry(name))))
            {
                return reader.ReadToEnd();
            }
        }

        [Fact]
        public void CollectDataZipsEachScriptsResult()
        {
            string folder = Directory.CreateTempSubdirectory().FullName;
            string input = Directory.CreateDirectory(folder + "/in").FullName;
            using (SqliteConnection connection = new SqliteConnection("Data Source=" + folder + "/site.db"))
            {
                connection.Open();
                // The quoted name checks that embedded double quotes are doubled in the CSV
                // output, and the two rows sit on either side of the threshold of 10 set below.
                new SqliteCommand("CREATE TABLE ServerVersions(ServerVersion); INSERT INTO ServerVersions VALUES('15.0'); CREATE TABLE Pages(Name, Hits); INSERT INTO Pages VALUES('say \"hi\"', 7), ('home', 42)", connection).ExecuteNonQuery();
            }
            File.WriteAllText(input + "/A.sql", "SELECT Name, Hits FROM Pages WHERE Hits < {0}");
            // B and C query a table that does not exist, so the run has to carry on past failing
            // scripts; the count of 3 and the "(3/3)" entry show that every script is still
            // counted.
            File.WriteAllText(input + "/B.sql", "SELECT * FROM Missing");
            File.WriteAllText(input + "/C.sql", "SELECT * FROM Missing");
            // Stores A=10 in the test host's exe config and refreshes the section so
            // ConfigurationManager sees it. The assertions expect it to fill the {0} in A.sql,
            // which keeps only the row with 7 hits.
            Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            config.AppSettings.Settings.Remove("A");
            config.AppSettings.Settings.Add("A", "10");
            config.Save();
            ConfigurationManager.RefreshSection("appSettings");
            CollectorParams collectorParams = new CollectorParams { customer = "Acme", inputFolder = input, workingFolder = folder + "/work", zipFolder = folder + "/zip", zipPassword = "secret", deleteWorkingFolder = true };
            StatsManager statsManager = new StatsManager(new DbHelperConnParams { server = folder + "/site.db" }, collectorParams);

            statsManager.CollectData();
            Assert.Equal(3, statsManager.GetScriptsCount());
            Assert.False(Directory.Exists(collectorParams.workingFolder));
            using (ZipFile zip = new ZipFile(Assert.Single(Directory.GetFiles(collectorParams.zipFolder, "Acme_*.zip"))))
            {
                zip.Password = "secret";
                Assert.Equal(7, zip.Count);
                Assert.True(zip.GetEntry("A.csv").IsCrypted);
                // No header row is expected, only the one matching row with every value quoted.
                Assert.Equal("\"say \"\"hi\"\"\",\"7\"\n", Read(zip, "A.csv"));
                Assert.Equal("Name,String\nHits,Int64\n", Read(zip, "A_Schema.csv"));
                // The third field accepts any quote-free value because it is not fixed across
                // runs.
                Assert.Matches("^\"Acme\",\"15.0\",\"[^\"]+\",\"" + StatsManager.ProductVersion + "\"\n$", Read(zip, "CustomerDetails.csv"));
                Assert.Contains("B...error (", Read(zip, "_log.txt"));
                Assert.Contains("(3/3)", Read(zip, "Log.csv"));
            }
        }
    }
}
