/*
 * Runs a query against SQL Server and writes the result to disk as text. ReturnDataTable opens a
 * fresh connection on each call and buffers the whole result in a DataTable. The two writers then
 * turn that table into a quoted CSV of the rows, and into a list of column names with their .NET
 * types.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;

namespace SiteStatisticsCollector
{
    class DbHelper
    {
        private string _connectionString;

        public DbHelper(DbHelperConnParams connParams)
        {
            // With no user name the string requests Windows authentication. For example, server S,
            // database D, user U and password P give "Data Source=S;Initial Catalog=D;User
            // ID=U;Password=P".
            _connectionString = String.Format("Data Source={0};Initial Catalog={1};", connParams.server, connParams.database)
                + (String.IsNullOrEmpty(connParams.user) ? "Integrated Security=SSPI" : String.Format("User ID={0};Password={1}", connParams.user, connParams.password));
        }

        public DataTable ReturnDataTable(string query)
        {
            DataTable dataTable = new DataTable();
            using (SqlConnection connection = new SqlConnection(_connectionString))
            using (SqlCommand command = new SqlCommand(query, connection))
            using (SqlDataAdapter adapter = new SqlDataAdapter(command))
            {
                connection.Open();
                adapter.Fill(dataTable);
            }
            return dataTable;
        }

        public void WriteDataTableToFile(DataTable dataTable, string path)
        {
            using (StreamWriter writer = new StreamWriter(path))
            {
                foreach (DataRow row in dataTable.Rows)
                {
                    string[] values = new string[dataTable.Columns.Count];
                    for (int i = 0; i < values.Length; i++)
                    {
                        // Every value is quoted and inner quotes are doubled, so say "hi" becomes
                        // "say ""hi""". DBNull becomes an empty quoted field, and no header row is
                        // written.
                        values[i] = "\"" + row[i].ToString().Replace("\"", "\"\"") + "\"";
                    }
                    writer.WriteLine(String.Join(",", values));
                }
            }
        }

        public void WriteDataTableHeaderToFile(DataTable dataTable, string path)
        {
            using (StreamWriter writer = new StreamWriter(path))
            {
                foreach (DataColumn column in dataTable.Columns)
                {
                    // Names are written unquoted, one column per line, for example "Hits,Int64".
                    writer.WriteLine(String.Format("{0},{1}", column.ColumnName, column.DataType.Name));
                }
            }
        }
    }
}
