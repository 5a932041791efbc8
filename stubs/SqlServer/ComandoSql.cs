// Stand-in for SqlCommand and SqlParameter (stubs/SqlServer): the command that Dapper creates on the
// SQL Server stand-in's connection. Its text is a T-SQL batch; ExecutorLote runs it on SQLite.
using System.Collections;
using System.Data.Common;

namespace System.Data.SqlClient
{
    internal sealed class ComandoSql : DbCommand
    {
        private SqlConnection _conexao;
        private readonly ParametrosSql _parametros = new ParametrosSql();

        public override string CommandText { get; set; } = string.Empty;
        public override int CommandTimeout { get; set; } = 30;
        public override CommandType CommandType { get; set; } = CommandType.Text;
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }

        protected override DbConnection DbConnection
        {
            get => _conexao;
            set => _conexao = (SqlConnection)value;
        }

        protected override DbParameterCollection DbParameterCollection => _parametros;

        /// <summary>
        /// The transaction set here is never read: statements run in the connection's own SQLite
        /// transaction, whereas SqlCommand throws when its Transaction does not match the
        /// connection's pending one.
        /// </summary>
        protected override DbTransaction DbTransaction { get; set; }

        /// <summary>
        /// Does nothing in this stub, while SqlCommand.Cancel asks the server to stop the running
        /// command.
        /// </summary>
        public override void Cancel()
        {
        }

        public override void Prepare()
        {
        }

        protected override DbParameter CreateDbParameter() => new ParametroSql();

        public override int ExecuteNonQuery() => Executar("ExecuteNonQuery").Afetados;

        public override object ExecuteScalar()
        {
            var resultado = Executar("ExecuteScalar").Resultados.FirstOrDefault();
            return resultado != null && resultado.Linhas.Count > 0 && resultado.Nomes.Length > 0 ? resultado.Linhas[0][0] : null;
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            var executor = Executar("ExecuteReader");
            return new LeitorSql(executor.Resultados, executor.Afetados,
                                 (behavior & CommandBehavior.CloseConnection) != 0 ? _conexao : null);
        }

        private ExecutorLote Executar(string metodo)
        {
            if (_conexao == null)
                throw new InvalidOperationException($"{metodo}: Connection property has not been initialized.");
            if (_conexao.State != ConnectionState.Open)
                throw new InvalidOperationException($"{metodo} requires an open and available Connection. The connection's current state is closed.");

            var valores = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            foreach (ParametroSql p in _parametros)
                if (p.Direction != ParameterDirection.ReturnValue && p.Direction != ParameterDirection.Output)
                    valores[ParametrosSql.Nome(p.ParameterName)] = p.Value;

            lock (_conexao.Trava)
            {
                _conexao.TempoLimite = CommandTimeout;
                var executor = new ExecutorLote(_conexao, valores);
                if (CommandType == CommandType.StoredProcedure)
                {
                    // Arguments reach the procedure by position only, while SqlClient passes them
                    // by name, and Output or InputOutput parameters never get a value back; only
                    // ReturnValue ones are set.
                    var argumentos = _parametros.Cast<ParametroSql>()
                        .Where(p => p.Direction == ParameterDirection.Input || p.Direction == ParameterDirection.InputOutput)
                        .Select(p => p.Value).ToArray();
                    var retorno = executor.ExecutarProcedimento(CommandText, argumentos);
                    foreach (ParametroSql p in _parametros)
                        if (p.Direction == ParameterDirection.ReturnValue)
                            p.Value = retorno;
                }
                else
                    executor.Executar(CommandText);
                return executor;
            }
        }
    }

    internal sealed class ParametroSql : DbParameter
    {
        /// <summary>
        /// DbType stays String whatever Value holds, unlike SqlParameter, which infers its type
        /// from the value when none was set.
        /// </summary>
        public override DbType DbType { get; set; } = DbType.String;
        public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;
        public override bool IsNullable { get; set; }
        public override string ParameterName { get; set; } = string.Empty;
        public override int Size { get; set; }
        public override string SourceColumn { get; set; } = string.Empty;
        public override bool SourceColumnNullMapping { get; set; }
        public override object Value { get; set; }
        public override byte Precision { get; set; }
        public override byte Scale { get; set; }

        public override void ResetDbType() => DbType = DbType.String;
    }

    internal sealed class ParametrosSql : DbParameterCollection
    {
        private readonly List<ParametroSql> _lista = new List<ParametroSql>();

        /// <summary>A parameter name without its '@' (or ':' / '?').</summary>
        public static string Nome(string nome) => (nome ?? string.Empty).TrimStart('@', ':', '?');

        public override int Count => _lista.Count;
        public override object SyncRoot => _lista;

        public override int Add(object value)
        {
            _lista.Add((ParametroSql)value);
            return _lista.Count - 1;
        }

        public override void AddRange(Array values)
        {
            foreach (var v in values) Add(v);
        }

        public override void Clear() => _lista.Clear();
        public override bool Contains(object value) => _lista.Contains(value as ParametroSql);
        public override bool Contains(string value) => IndexOf(value) >= 0;
        public override void CopyTo(Array array, int index) => ((ICollection)_lista).CopyTo(array, index);
        public override IEnumerator GetEnumerator() => _lista.GetEnumerator();
        public override int IndexOf(object value) => _lista.IndexOf(value as ParametroSql);

        public override int IndexOf(string parameterName) =>
            _lista.FindIndex(p => string.Equals(Nome(p.ParameterName), Nome(parameterName), StringComparison.OrdinalIgnoreCase));

        public override void Insert(int index, object value) => _lista.Insert(index, (ParametroSql)value);
        public override void Remove(object value) => _lista.Remove(value as ParametroSql);
        public override void RemoveAt(int index) => _lista.RemoveAt(index);

        public override void RemoveAt(string parameterName)
        {
            int i = IndexOf(parameterName);
            if (i >= 0) _lista.RemoveAt(i);
        }

        protected override DbParameter GetParameter(int index) => _lista[index];

        protected override DbParameter GetParameter(string parameterName)
        {
            int i = IndexOf(parameterName);
            if (i < 0) throw new IndexOutOfRangeException($"An SqlParameter with ParameterName '{parameterName}' is not contained by this SqlParameterCollection.");
            return _lista[i];
        }

        protected override void SetParameter(int index, DbParameter value) => _lista[index] = (ParametroSql)value;

        protected override void SetParameter(string parameterName, DbParameter value)
        {
            int i = IndexOf(parameterName);
            // A name not in the list adds the parameter here, where SqlParameterCollection throws
            // IndexOutOfRangeException.
            if (i < 0) Add(value);
            else _lista[i] = (ParametroSql)value;
        }
    }
}
