/*
 * Connection settings for DbHelper; an empty user selects Windows authentication.
 */
namespace SiteStatisticsCollector
{
    class DbHelperConnParams
    {
        public string server;
        public string database;
        public string user;
        public string password;
    }
}
