/*
 * Settings that tell the collector whose data it gathers and where scripts, working files and the
 * protected zip go.
 */
namespace SiteStatisticsCollector
{
    class CollectorParams
    {
        public string customer;
        public string inputFolder;
        public string workingFolder;
        public string zipFolder;
        public string zipPassword;
        public bool deleteWorkingFolder;
    }
}
