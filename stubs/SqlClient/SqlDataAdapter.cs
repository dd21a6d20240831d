// Stand-in for SQL Server's SqlDataAdapter.
using System.Data.Common;

namespace System.Data.SqlClient
{
    public class SqlDataAdapter : DbDataAdapter
    {
        public SqlDataAdapter(SqlCommand command)
        {
            SelectCommand = command;
        }
    }
}
