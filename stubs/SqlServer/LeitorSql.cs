// Stand-in for SqlDataReader (stubs/SqlServer): reads the result sets of a batch that ExecutorLote
// has already run and typed (int -> Int32, numeric -> Decimal, bit -> Boolean, datetime -> DateTime,
// ...), one after the other through NextResult.
using System.Collections;
using System.Data.Common;
using System.Globalization;

namespace System.Data.SqlClient
{
    /// <summary>
    /// Hands out, row by row and set by set, result sets already held in memory and typed as SQL
    /// Server would type them; closing it also closes the connection it was given, if any.
    /// </summary>
    internal sealed class LeitorSql : DbDataReader
    {
        private readonly List<ResultadoSql> _resultados;
        private readonly int _afetados;
        private readonly SqlConnection _fecharAoTerminar;
        private int _indice;
        private int _linha = -1;
        private bool _fechado;

        public LeitorSql(List<ResultadoSql> resultados, int afetados, SqlConnection fecharAoTerminar)
        {
            _resultados = resultados;
            _afetados = afetados;
            _fecharAoTerminar = fecharAoTerminar;
        }

        private ResultadoSql Atual => _indice < _resultados.Count ? _resultados[_indice] : null;

        private object[] LinhaAtual
        {
            get
            {
                var atual = Atual;
                if (atual == null || _linha < 0 || _linha >= atual.Linhas.Count)
                    throw new InvalidOperationException("Invalid attempt to read when no data is present.");
                return atual.Linhas[_linha];
            }
        }

        public override int Depth => 0;
        public override int FieldCount => Atual?.Nomes.Length ?? 0;
        public override bool HasRows => Atual != null && Atual.Linhas.Count > 0;
        public override bool IsClosed => _fechado;
        public override int RecordsAffected => _afetados;

        public override object this[int ordinal] => GetValue(ordinal);
        public override object this[string name] => GetValue(GetOrdinal(name));

        public override bool Read()
        {
            var atual = Atual;
            if (atual == null) return false;
            if (_linha < atual.Linhas.Count) _linha++;
            return _linha < atual.Linhas.Count;
        }

        public override bool NextResult()
        {
            if (_indice >= _resultados.Count) return false;
            _indice++;
            _linha = -1;
            return _indice < _resultados.Count;
        }

        public override void Close()
        {
            if (_fechado) return;
            _fechado = true;
            _fecharAoTerminar?.Close();
        }

        public override string GetName(int ordinal) => Atual.Nomes[ordinal];
        public override string GetDataTypeName(int ordinal) => Atual.NomesTipo[ordinal];
        public override Type GetFieldType(int ordinal) => Atual.Tipos[ordinal];

        public override int GetOrdinal(string name)
        {
            var nomes = Atual?.Nomes ?? Array.Empty<string>();
            int i = Array.FindIndex(nomes, n => n == name);
            if (i < 0) i = Array.FindIndex(nomes, n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase));
            if (i < 0) throw new IndexOutOfRangeException(name);
            return i;
        }

        public override object GetValue(int ordinal) => LinhaAtual[ordinal];

        public override int GetValues(object[] values)
        {
            var linha = LinhaAtual;
            int n = Math.Min(values.Length, linha.Length);
            Array.Copy(linha, values, n);
            return n;
        }

        public override bool IsDBNull(int ordinal) => LinhaAtual[ordinal] is DBNull;

        private T Valor<T>(int ordinal)
        {
            var v = LinhaAtual[ordinal];
            if (v is DBNull) throw new InvalidCastException("Data is Null. This method or property cannot be called on Null values.");
            // Unlike SqlDataReader, which throws when the column's type differs, this converts the
            // value with Convert.ChangeType, so GetInt32 on a bigint or decimal column can
            // succeed.
            return v is T t ? t : (T)Convert.ChangeType(v, typeof(T), CultureInfo.InvariantCulture);
        }

        public override bool GetBoolean(int ordinal) => Valor<bool>(ordinal);
        public override byte GetByte(int ordinal) => Valor<byte>(ordinal);
        /// <summary>
        /// SqlDataReader's GetChar throws NotSupportedException; this returns the first character
        /// of the text.
        /// </summary>
        public override char GetChar(int ordinal) => Valor<string>(ordinal)[0];
        public override DateTime GetDateTime(int ordinal) => Valor<DateTime>(ordinal);
        public override decimal GetDecimal(int ordinal) => Valor<decimal>(ordinal);
        public override double GetDouble(int ordinal) => Valor<double>(ordinal);
        public override float GetFloat(int ordinal) => Valor<float>(ordinal);
        public override Guid GetGuid(int ordinal) => LinhaAtual[ordinal] is Guid g ? g : Guid.Parse(Valor<string>(ordinal));
        public override short GetInt16(int ordinal) => Valor<short>(ordinal);
        public override int GetInt32(int ordinal) => Valor<int>(ordinal);
        public override long GetInt64(int ordinal) => Valor<long>(ordinal);
        public override string GetString(int ordinal) => Valor<string>(ordinal);

        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length)
        {
            var dados = Valor<byte[]>(ordinal);
            if (buffer == null) return dados.Length;
            int n = (int)Math.Max(0, Math.Min(length, dados.Length - dataOffset));
            Array.Copy(dados, dataOffset, buffer, bufferOffset, n);
            return n;
        }

        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length)
        {
            var dados = Valor<string>(ordinal);
            if (buffer == null) return dados.Length;
            int n = (int)Math.Max(0, Math.Min(length, dados.Length - dataOffset));
            dados.CopyTo((int)dataOffset, buffer, bufferOffset, n);
            return n;
        }

        public override IEnumerator GetEnumerator() => new DbEnumerator(this, closeReader: false);

        public override DataTable GetSchemaTable()
        {
            var tabela = new DataTable("SchemaTable");
            tabela.Columns.Add("ColumnName", typeof(string));
            tabela.Columns.Add("ColumnOrdinal", typeof(int));
            tabela.Columns.Add("DataType", typeof(Type));
            tabela.Columns.Add("DataTypeName", typeof(string));
            tabela.Columns.Add("AllowDBNull", typeof(bool));
            var atual = Atual;
            if (atual != null)
                for (int i = 0; i < atual.Nomes.Length; i++)
                    tabela.Rows.Add(atual.Nomes[i], i, atual.Tipos[i], atual.NomesTipo[i], true);
            return tabela;
        }
    }
}
