/*
 * Process-wide log that appends each message to a single timestamped file under a relative "log"
 * folder and echoes it to the console. The file name is fixed when the class is first used, so all
 * messages of one run land in the same file.
 */
using System;
using System.IO;

namespace SiteStatisticsCollector
{
    class LogWriter
    {
        private static LogWriter _instance = new LogWriter();
        private static string _latestLogPath = Path.Combine("log", DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".txt");

        public static LogWriter Instance { get { return _instance; } }

        public static string LatestLogPath { get { return _latestLogPath; } }

        public void WriteToLog(string message, bool newLine, bool withTime)
        {
            if (withTime)
            {
                message = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + message;
            }
            if (newLine)
            {
                message += Environment.NewLine;
            }
            // Called on every write because the folder is relative to the current directory and
            // may not exist yet.
            Directory.CreateDirectory("log");
            File.AppendAllText(_latestLogPath, message);
            Console.Write(message);
        }
    }
}
