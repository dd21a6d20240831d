// Stand-in for SQL Server: runs the query on SQLite, TOP n and WITH(NOLOCK) translated.
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace System.Data.SqlClient
{
    public class SqlCommand : SqliteCommand
    {
        public SqlCommand(string commandText, SqlConnection connection)
            : base(Translate(commandText), connection)
        {
        }

        private static string Translate(string commandText)
        {
            string query = Regex.Replace(commandText, @"\s*WITH\s*\(\s*NOLOCK\s*\)", "", RegexOptions.IgnoreCase);
            // Rewrites the query; SqlClient sends it unchanged.
            return Regex.Replace(query, @"^\s*SELECT\s+TOP\s+(\d+)\s+(.*?)[\s;]*$", "SELECT $2 LIMIT $1", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        }
    }
}
