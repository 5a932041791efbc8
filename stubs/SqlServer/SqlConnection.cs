// Stand-in for System.Data.SqlClient.SqlConnection (stubs/SqlServer): the ERP's SQL Server database
// cannot be had off Windows, so this connection opens a SQLite file named by the connection string
// ("Data Source=<file>.db"), lays the ERP schema (erp.sql) on a file that has no tables yet, and runs
// each command through the T-SQL translation of ExecutorLote. The portals use it as IDbConnection
// through Dapper.
using System.Data.Common;
using System.Reflection;
using Microsoft.Data.Sqlite;

namespace System.Data.SqlClient
{
    public sealed class SqlConnection : DbConnection
    {
        private string _connectionString = string.Empty;
        private SqliteConnection _sqlite;
        private SqliteTransaction _transacao;
        private ConnectionState _estado = ConnectionState.Closed;
        private readonly Dictionary<string, Dictionary<string, string>> _esquema = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
        private int _numero;

        /// <summary>One command at a time on the connection, as SQL Server allows on one connection.</summary>
        internal readonly object Trava = new object();
        internal int TempoLimite;

        public SqlConnection()
        {
        }

        public SqlConnection(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public override string ConnectionString
        {
            get => _connectionString;
            // Any keyword is accepted without checking, unlike SqlClient, which throws
            // ArgumentException for a keyword it does not support.
            set => _connectionString = value ?? string.Empty;
        }

        /// <summary>
        /// This is the database file's name without its extension, unlike SqlClient, which gives
        /// the current database or the Initial Catalog.
        /// </summary>
        public override string Database => Path.GetFileNameWithoutExtension(DataSource);

        public override string DataSource
        {
            get
            {
                var construtor = new DbConnectionStringBuilder { ConnectionString = _connectionString };
                foreach (var chave in new[] { "Data Source", "DataSource", "Server", "Filename", "Initial Catalog" })
                    if (construtor.TryGetValue(chave, out var valor) && !string.IsNullOrWhiteSpace(valor as string))
                        return ((string)valor).Trim();
                return string.Empty;
            }
        }

        /// <summary>
        /// This also answers on a closed connection, with just "SQLite ", unlike SqlClient, which
        /// throws InvalidOperationException there.
        /// </summary>
        public override string ServerVersion => "SQLite " + (_sqlite?.ServerVersion ?? string.Empty);

        public override ConnectionState State => _estado;

        internal SqliteConnection Sqlite => _sqlite;

        internal SqliteTransaction TransacaoSqlite => _transacao;

        /// <summary>
        /// This always throws, unlike SqlClient, which switches the open connection to the named
        /// database.
        /// </summary>
        public override void ChangeDatabase(string databaseName) =>
            throw new NotSupportedException("The SQL Server stand-in works on the one file of its connection string.");

        public override void Open()
        {
            if (_estado == ConnectionState.Open)
                throw new InvalidOperationException("The connection was not closed. The connection's current state is open.");

            var arquivo = DataSource;
            if (arquivo.Length == 0)
                throw new ArgumentException("The connection string names no database file (Data Source=<file>.db).");

            var construtor = new SqliteConnectionStringBuilder
            {
                DataSource = arquivo,
                Mode = SqliteOpenMode.ReadWriteCreate,
                Pooling = false
            };

            var sqlite = new SqliteConnection(construtor.ToString());
            FuncoesTSql.Registrar(sqlite);
            try
            {
                sqlite.Open();
                _sqlite = sqlite;
                _estado = ConnectionState.Open;
                LimparEsquema();
                // Unlike SqlClient, Open can write: a file without tables gets all of erp.sql laid
                // in one transaction before Open returns.
                CriarEsquemaErp();
                CriarSysObjects();
            }
            catch (SqliteException ex)
            {
                FecharSqlite();
                throw new SqlException(ExecutorLote.Mensagem(ex), ex);
            }
            catch
            {
                FecharSqlite();
                throw;
            }
        }

        public override void Close()
        {
            FecharSqlite();
        }

        private void FecharSqlite()
        {
            try
            {
                _transacao?.Dispose();
            }
            catch (SqliteException) { }
            _transacao = null;
            _sqlite?.Dispose();
            _sqlite = null;
            _estado = ConnectionState.Closed;
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            if (_estado != ConnectionState.Open)
                throw new InvalidOperationException("BeginTransaction requires an open and available Connection.");
            if (_transacao != null)
                throw new InvalidOperationException("SqlConnection does not support parallel transactions.");

            lock (Trava)
            {
                // The isolation level is only recorded; the SQLite transaction starts the same way
                // for every level, unlike SqlClient, which applies the asked level.
                _transacao = _sqlite.BeginTransaction();
                return new TransacaoSql(this, isolationLevel);
            }
        }

        internal void FimTransacao(bool confirmar)
        {
            lock (Trava)
            {
                if (_transacao == null)
                    throw new InvalidOperationException("This SqlTransaction has completed; it is no longer usable.");
                if (confirmar) _transacao.Commit();
                else _transacao.Rollback();
                _transacao.Dispose();
                _transacao = null;
                LimparEsquema();
            }
        }

        protected override DbCommand CreateDbCommand() => new ComandoSql { Connection = this };

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                FecharSqlite();
            base.Dispose(disposing);
        }

        internal int ProximoNumero() => Interlocked.Increment(ref _numero);

        internal void LimparEsquema()
        {
            lock (_esquema)
                _esquema.Clear();
        }

        /// <summary>Column name -> declared type of a table or view, or null when there is none.</summary>
        internal Dictionary<string, string> Colunas(string tabela)
        {
            lock (_esquema)
            {
                if (_esquema.TryGetValue(tabela, out var colunas))
                    return colunas;

                using var cmd = _sqlite.CreateCommand();
                cmd.Transaction = _transacao;
                cmd.CommandText = $"PRAGMA table_info(\"{tabela.Replace("\"", "\"\"")}\")";
                colunas = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                using (var leitor = cmd.ExecuteReader())
                {
                    while (leitor.Read())
                        colunas[leitor.GetString(1)] = leitor.IsDBNull(2) ? string.Empty : leitor.GetString(2);
                }
                if (colunas.Count == 0)
                    colunas = null;
                _esquema[tabela] = colunas;
                return colunas;
            }
        }

        /// <summary>A database file with no tables gets the ERP schema of erp.sql.</summary>
        private void CriarEsquemaErp()
        {
            if (ContarTabelas() > 0)
                return;

            string sql;
            using (var recurso = Assembly.GetExecutingAssembly().GetManifestResourceStream("erp.sql"))
            using (var leitor = new StreamReader(recurso))
                sql = leitor.ReadToEnd();

            lock (Trava)
            {
                _transacao = _sqlite.BeginTransaction();
                try
                {
                    // Another connection may have laid it in the meantime.
                    if (ContarTabelas() == 0)
                        new ExecutorLote(this, null).Executar(sql);
                    _transacao.Commit();
                }
                finally
                {
                    _transacao.Dispose();
                    _transacao = null;
                    LimparEsquema();
                }
            }
        }

        private long ContarTabelas()
        {
            using var cmd = _sqlite.CreateCommand();
            cmd.Transaction = _transacao;
            cmd.CommandText = "SELECT COUNT(*) FROM sqlite_master WHERE type IN ('table', 'view')";
            return (long)cmd.ExecuteScalar();
        }

        /// <summary>
        /// sys.objects lists the ERP procedures and functions that the stand-in runs, so that code
        /// which looks one up before calling it finds them (and finds no other).
        /// </summary>
        private void CriarSysObjects()
        {
            using var cmd = _sqlite.CreateCommand();
            // Unlike SQL Server's sys.objects, this table lists no tables, views or constraints,
            // only what FuncoesTSql.Objetos gives. It lives in memory, so each opened connection
            // builds its own.
            cmd.CommandText = "ATTACH DATABASE ':memory:' AS sys; " +
                              "CREATE TABLE sys.objects (name varchar(128) COLLATE NOCASE, object_id int, type char(2) COLLATE NOCASE, type_desc varchar(60));";
            cmd.ExecuteNonQuery();

            foreach (var (nome, tipo) in FuncoesTSql.Objetos())
            {
                using var inserir = _sqlite.CreateCommand();
                inserir.CommandText = "INSERT INTO sys.objects VALUES (@nome, @id, @tipo, @descricao)";
                inserir.Parameters.AddWithValue("@nome", nome);
                inserir.Parameters.AddWithValue("@id", FuncoesTSql.IdObjeto(nome));
                inserir.Parameters.AddWithValue("@tipo", tipo);
                inserir.Parameters.AddWithValue("@descricao", tipo == "P" ? "SQL_STORED_PROCEDURE" : tipo == "FN" ? "SQL_SCALAR_FUNCTION" : "SQL_TABLE_VALUED_FUNCTION");
                inserir.ExecuteNonQuery();
            }
        }
    }

    /// <summary>Stands in for SqlTransaction: a SQLite transaction on the connection.</summary>
    internal sealed class TransacaoSql : DbTransaction
    {
        private readonly SqlConnection _conexao;
        private readonly IsolationLevel _nivel;
        private bool _terminada;

        public TransacaoSql(SqlConnection conexao, IsolationLevel nivel)
        {
            _conexao = conexao;
            _nivel = nivel;
        }

        public override IsolationLevel IsolationLevel => _nivel;

        protected override DbConnection DbConnection => _terminada ? null : _conexao;

        public override void Commit()
        {
            _conexao.FimTransacao(true);
            _terminada = true;
        }

        public override void Rollback()
        {
            _conexao.FimTransacao(false);
            _terminada = true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && !_terminada && _conexao.TransacaoSqlite != null)
                Rollback();
            base.Dispose(disposing);
        }
    }
}
