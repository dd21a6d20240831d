// Stand-in for SQL Server, which this machine lacks: Data Source names a SQLite file.
using System;
using System.Data.Common;
using Microsoft.Data.Sqlite;

namespace System.Data.SqlClient
{
    public class SqlConnection : SqliteConnection
    {
        public SqlConnection(string connectionString)
            : base("Data Source=" + new DbConnectionStringBuilder { ConnectionString = connectionString }["Data Source"])
        {
        }

        public override void Open()
        {
            base.Open();
            CreateFunction("getdate", () => DateTime.Now);
        }
    }
}
