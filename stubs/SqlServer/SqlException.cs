// Stand-in for System.Data.SqlClient.SqlException (stubs/SqlServer): the error that the SQL Server
// stand-in raises for a failed statement, carrying SQLite's or the stand-in's message. The portals
// catch it and read only Message.
using System.Data.Common;

namespace System.Data.SqlClient
{
    public sealed class SqlException : DbException
    {
        internal SqlException(string mensagem) : base(mensagem)
        {
        }

        internal SqlException(string mensagem, Exception interna) : base(mensagem, interna)
        {
        }
    }
}
