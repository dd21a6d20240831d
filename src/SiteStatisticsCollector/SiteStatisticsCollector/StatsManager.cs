/*
 * Runs every .sql script in an input folder against a database and packages the results as CSV
 * files in a password-protected zip archive. StatsManager keeps the connection and collector
 * settings and builds one DbHelper from the connection settings. CollectData prepares the working
 * and zip folders, writes a customer-details row, runs each script into a data file and a schema
 * file, turns the current log into a CSV, and zips the working folder. Progress and per-script
 * errors go through LogWriter.Instance.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.Sql;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Configuration;

namespace SiteStatisticsCollector
{
    class StatsManager
    {
        private DbHelperConnParams _connParams;
        private CollectorParams _collectorParams;
        private DbHelper _dbHelper;
        /// <summary>
        /// Both constructors set the same fields, and the single DbHelper built here is reused for
        /// every query in CollectData.
        /// </summary>
        public StatsManager(DbHelperConnParams connParams, CollectorParams formParams)
        {
            _connParams = connParams;
            this.collectorParams = formParams;

            _dbHelper = new DbHelper(connParams);
        }

        /// <summary>
        /// Construction matches the two-argument overload; the worker and event arguments are not
        /// kept.
        /// </summary>
        public StatsManager(DbHelperConnParams connParams, CollectorParams formParams, BackgroundWorker worker, DoWorkEventArgs e)
        {
            _connParams = connParams;
            this.collectorParams = formParams;

            _dbHelper = new DbHelper(connParams);
        }
        /// <summary>
        /// Uses the same folder and *.sql pattern as CollectData, so the count equals the number of
        /// scripts that loop will attempt; only the top level of the folder is searched.
        /// </summary>
        public int GetScriptsCount()
        {
            return Directory.GetFiles(collectorParams.inputFolder, "*.sql").Length;
        }

        /// <summary>
        /// Reads the product version from the file of the assembly that calls this getter; passing
        /// it through Version throws if that string is not a dotted number.
        /// </summary>
        public static string ProductVersion { get { return new Version(FileVersionInfo.GetVersionInfo(Assembly.GetCallingAssembly().Location).ProductVersion).ToString(); } }

        public CollectorParams collectorParams { get { return _collectorParams; } set { _collectorParams = value; } }

        public bool CollectData()
        {
            string outputFile, outputFileSchema;
            string query = null;
            int filesCount = 0;

            try
            {
                // Existing folders are emptied rather than reused as they are, so files from an
                // earlier run cannot reach this archive, and the later File.Copy to _log.txt finds
                // no file already there.
                if (Directory.Exists(collectorParams.workingFolder))
                {
                    FileHelper.ClearFolder(collectorParams.workingFolder);
                }
                else
                {
                    Directory.CreateDirectory(collectorParams.workingFolder);
                }

                if (Directory.Exists(collectorParams.zipFolder))
                {
                    FileHelper.ClearFolder(collectorParams.zipFolder);
                }
                else
                {
                    Directory.CreateDirectory(collectorParams.zipFolder);
                }

                // The path is relative to the current directory, and CreateDirectory does nothing
                // if the folder exists.
                Directory.CreateDirectory("log");

                //  Log CustomerDetails & Schema
                string customerDetailsFile = Path.Combine(collectorParams.workingFolder, "CustomerDetails.csv");
                string customerDetailsSchemaFile = Path.Combine(collectorParams.workingFolder, "CustomerDetails_Schema.csv");
                string logFile = Path.Combine(collectorParams.workingFolder, "Log.csv");
                string logFileSchema = Path.Combine(collectorParams.workingFolder, "Log_Schema.csv");

                // Doubling single quotes keeps the name inside the SQL literal, so O'Brien becomes
                // O''Brien; a null customer becomes an empty string.
                string safeCustomer = (collectorParams.customer ?? string.Empty).Replace("'", "''");
                query = "SELECT TOP 1 '" + safeCustomer + "' AS Customer, ServerVersion, getdate() AS DateTime, '" + StatsManager.ProductVersion + "' AS CollectorVersion FROM ServerVersions WITH(NOLOCK)";
                DataTable statsDataTable = _dbHelper.ReturnDataTable(query);

                _dbHelper.WriteDataTableToFile(statsDataTable, customerDetailsFile);
                _dbHelper.WriteDataTableHeaderToFile(statsDataTable, customerDetailsSchemaFile);

                //  Log everything else
                string[] scriptFiles = Directory.GetFiles(collectorParams.inputFolder, "*.sql");
                // filesCount is the total in the progress messages, as in "Executing (3/12):
                // Sales...".
                filesCount = scriptFiles.Length;
                int i = 1;

                foreach (string filePath in scriptFiles)
                {
                    // Each script has its own try, so a failing script logs its error message and
                    // the loop continues; i is incremented in both cases.
                    try
                    {
                        LogWriter.Instance.WriteToLog(String.Format("Executing ({0}/{1}): {2}...", i, filesCount, Path.GetFileNameWithoutExtension(filePath)), false, true);

                        // Output names come from the script name, so Sales.sql produces Sales.csv
                        // and Sales_Schema.csv.
                        outputFile = Path.Combine(collectorParams.workingFolder, Path.GetFileNameWithoutExtension(filePath) + ".csv");
                        outputFileSchema = Path.Combine(collectorParams.workingFolder, Path.GetFileNameWithoutExtension(filePath) + "_Schema.csv");

                        query = File.ReadAllText(filePath);

                        var scriptKey = Path.GetFileNameWithoutExtension(filePath);
                        // An appSettings entry keyed by the script name supplies format arguments,
                        // so "7,100" fills {0} with 7 and {1} with 100. When the entry is set,
                        // literal braces in the script must be doubled, because string.Format
                        // parses the whole text.
                        if (!String.IsNullOrEmpty(ConfigurationManager.AppSettings[scriptKey]))
                        {
                            query = string.Format(query, ConfigurationManager.AppSettings[scriptKey].Split(','));
                        }

                        using (statsDataTable = _dbHelper.ReturnDataTable(query))
                        {
                            _dbHelper.WriteDataTableHeaderToFile(statsDataTable, outputFileSchema);
                            _dbHelper.WriteDataTableToFile(statsDataTable, outputFile);
                        }

                        LogWriter.Instance.WriteToLog("done", true, false);
                    }
                    catch (Exception e)
                    {
                        LogWriter.Instance.WriteToLog("error (" + e.Message + ")", true, false);
                    }
                    i++;
                }

                // Splitting on '\n' and then removing '\r' handles CRLF endings, and the empty
                // entry after a final newline is skipped.
                string[] outputLog = File.ReadAllText(LogWriter.LatestLogPath).Split('\n');
                DataTable customLog = new DataTable();

                customLog.Columns.Add("LogMessage");
                foreach (string outputString in outputLog)
                {
                    if (!string.IsNullOrEmpty(outputString))
                    {
                        DataRow dr = customLog.NewRow();
                        dr["LogMessage"] = outputString.Replace("\r", "");
                        customLog.Rows.Add(dr);
                    }
                }

                _dbHelper.WriteDataTableToFile(customLog, logFile);
                _dbHelper.WriteDataTableHeaderToFile(customLog, logFileSchema);

                LogWriter.Instance.WriteToLog("copying log to output folder", true, true);
                // Log.csv was built before this message, so it lacks the copying and zipping
                // lines, while _log.txt includes the copying line.
                File.Copy(LogWriter.LatestLogPath, Path.Combine(collectorParams.workingFolder, "_log.txt"));

                //  Zipping
                LogWriter.Instance.WriteToLog("zipping output folder", true, true);
                // The customer value is used unescaped here, followed by a yyyyMMdd_hhmmss
                // timestamp.
                string zipName = collectorParams.customer + "_" + DateTime.Now.ToString("yyyyMMdd_hhmmss") + ".zip";
                FileHelper.ZipPath(Path.Combine(collectorParams.zipFolder, zipName), collectorParams.workingFolder, "", true, collectorParams.zipPassword, true);
                // The zip already exists at this point, so a failure to delete the working folder
                // is ignored and the run still returns true.
                if (collectorParams.deleteWorkingFolder)
                {
                    try
                    {
                        FileHelper.DeleteDirectory(collectorParams.workingFolder);
                    }
                    catch
                    { }
                }

                return true;
            }
            catch (Exception e)
            {
                // Any failure outside the per-script handler reaches the caller; true is returned
                // only when every step above completes.
                throw e;
            }
        }
    }
}
