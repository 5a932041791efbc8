// Stand-in for SQL Server (part of stubs/SqlServer): the ERP database's own stored procedures and
// functions that the portals call (EXEC ProximaSequencia ..., dbo.RetiraCaracteresEspeciais(...),
// FROM Calcular_ICM(...)), written as plain C# over the tables of erp.sql.
//
// To add one: write a method below and name it in one of the three tables at the top.
//  - a procedure gets its arguments (.NET values, in the order of the EXEC) and returns the value
//    that "EXEC @v = Name ..." puts in @v (null = 0); it may add result sets with ctx.Resultado;
//  - a scalar function gets SQLite values (long, double, string, null) and returns one;
//  - a table-valued function returns a ResultadoSql built with ContextoErp.Tabela.
using System.Globalization;
using System.Text;
using Microsoft.Data.Sqlite;

namespace System.Data.SqlClient
{
    internal delegate object ProcedimentoErp(ContextoErp ctx, object[] argumentos);

    internal delegate ResultadoSql FuncaoTabelaErp(ContextoErp ctx, object[] argumentos);

    internal sealed class FuncaoEscalarErp
    {
        public string TipoRetorno;
        public Func<object[], object> Corpo;

        public FuncaoEscalarErp(string tipoRetorno, Func<object[], object> corpo)
        {
            TipoRetorno = tipoRetorno;
            Corpo = corpo;
        }
    }

    internal static class ErpProcedimentos
    {
        /// <summary>EXEC [@retorno =] Nome arg1, arg2, ...</summary>
        public static readonly Dictionary<string, ProcedimentoErp> Procedimentos = new Dictionary<string, ProcedimentoErp>(StringComparer.OrdinalIgnoreCase)
        {
            ["ProximaSequencia"] = ProximaSequencia,
            ["IncrementaMovEstoque"] = IncrementaMovEstoque,
            ["ProximaEntidade"] = ProximaEntidade,
        };

        /// <summary>[dbo.]Nome(args) anywhere in a statement.</summary>
        public static readonly Dictionary<string, FuncaoEscalarErp> FuncoesEscalares = new Dictionary<string, FuncaoEscalarErp>(StringComparer.OrdinalIgnoreCase)
        {
            ["RetiraCaracteresEspeciais"] = new FuncaoEscalarErp("varchar(8000)", RetiraCaracteresEspeciais),
        };

        /// <summary>FROM Nome(args).</summary>
        public static readonly Dictionary<string, FuncaoTabelaErp> FuncoesTabela = new Dictionary<string, FuncaoTabelaErp>(StringComparer.OrdinalIgnoreCase)
        {
            ["Calcular_ICM"] = CalcularIcm,
        };

        #region Sequences

        /// <summary>
        /// ProximaSequencia 'Tabela', Empresa, Quantidade: reserves Quantidade numbers of the
        /// table's sequence for the company and returns the first. The counter is kept in
        /// Sequencias; a new counter starts after the highest number already in the table.
        /// </summary>
        private static object ProximaSequencia(ContextoErp ctx, object[] args)
        {
            var tabela = ContextoErp.Texto(args, 0)?.Trim() ?? "";
            var empresa = ContextoErp.Inteiro(args, 1) ?? 0;
            var quantidade = Math.Max(1, ContextoErp.Inteiro(args, 2) ?? 1);

            return Reservar(ctx, tabela, empresa, quantidade, () =>
            {
                // The number already in use where the table is one that numbers its rows per company.
                if (tabela.Equals("Pedidos", StringComparison.OrdinalIgnoreCase) && ctx.ExisteTabela("Pedidos"))
                    return ctx.Escalar("SELECT MAX(CodPedido) FROM Pedidos WHERE Empresa = @p0", empresa);
                return null;
            });
        }

        /// <summary>
        /// IncrementaMovEstoque EmpresaEstoque: the next NumLancamento of MovEstoque for the stock
        /// company.
        /// </summary>
        private static object IncrementaMovEstoque(ContextoErp ctx, object[] args)
        {
            var empresaEstoque = ContextoErp.Inteiro(args, 0) ?? 0;
            return Reservar(ctx, "MovEstoque", empresaEstoque, 1, () =>
                ctx.ExisteTabela("MovEstoque")
                    ? ctx.Escalar("SELECT MAX(NumLancamento) FROM MovEstoque WHERE EmpresaEstoque = @p0", empresaEstoque)
                    : null);
        }

        private static int Reservar(ContextoErp ctx, string tabela, int empresa, int quantidade, Func<object> maiorEmUso)
        {
            var atual = ctx.Escalar("SELECT Sequencia FROM Sequencias WHERE Tabela = @p0 AND Empresa = @p1", tabela, empresa);
            long inicio;
            if (atual == null)
            {
                var emUso = maiorEmUso();
                inicio = (emUso == null ? 0 : Convert.ToInt64(emUso, CultureInfo.InvariantCulture)) + 1;
                ctx.Executar("INSERT INTO Sequencias (Tabela, Empresa, Sequencia) VALUES (@p0, @p1, @p2)", tabela, empresa, inicio + quantidade - 1);
            }
            else
            {
                inicio = Convert.ToInt64(atual, CultureInfo.InvariantCulture) + 1;
                ctx.Executar("UPDATE Sequencias SET Sequencia = @p0 WHERE Tabela = @p1 AND Empresa = @p2", inicio + quantidade - 1, tabela, empresa);
            }
            return (int)inicio;
        }

        /// <summary>
        /// ProximaEntidade IdTipoEntidade: advances tbTipoEntidade.SequenciaAtual of the entity
        /// type, which the caller reads afterwards. A type with no row gets one that starts after
        /// the highest number of that type in tbEntidade (IdEntidade is the type's letter and the
        /// number, "C000042").
        /// </summary>
        private static object ProximaEntidade(ContextoErp ctx, object[] args)
        {
            var tipo = ContextoErp.Texto(args, 0);
            if (ctx.Escalar("SELECT COUNT(*) FROM tbTipoEntidade WHERE IdTipoEntidade = @p0", tipo) is long n && n == 0)
            {
                var emUso = ctx.ExisteTabela("tbEntidade")
                    ? ctx.Escalar("SELECT MAX(CAST(SUBSTR(IdEntidade, 2) AS INTEGER)) FROM tbEntidade WHERE UPPER(SUBSTR(IdEntidade, 1, 1)) = UPPER(@p0)", tipo)
                    : null;
                ctx.Executar("INSERT INTO tbTipoEntidade (IdTipoEntidade, SequenciaAtual) VALUES (@p0, @p1)", tipo, emUso == null ? 0L : Convert.ToInt64(emUso, CultureInfo.InvariantCulture));
            }
            ctx.Executar("UPDATE tbTipoEntidade SET SequenciaAtual = IFNULL(SequenciaAtual, 0) + 1 WHERE IdTipoEntidade = @p0", tipo);
            return 0;
        }

        #endregion

        #region Functions

        /// <summary>
        /// RetiraCaracteresEspeciais(texto): accents taken off the letters, and every character
        /// that is not a letter, digit, space or one of . , - / ( ) dropped.
        /// </summary>
        private static object RetiraCaracteresEspeciais(object[] args)
        {
            if (args.Length == 0 || args[0] == null || args[0] is DBNull)
                return null;

            var texto = Convert.ToString(args[0], CultureInfo.InvariantCulture).Normalize(NormalizationForm.FormD);
            var sb = new StringBuilder(texto.Length);
            foreach (var c in texto)
            {
                if (CharUnicodeInfo.GetUnicodeCategory(c) == UnicodeCategory.NonSpacingMark)
                    continue;
                if ((c < 128 && char.IsLetterOrDigit(c)) || c == ' ' || c == '.' || c == ',' || c == '-' || c == '/' || c == '(' || c == ')')
                    sb.Append(c);
            }
            return sb.ToString().Normalize(NormalizationForm.FormC);
        }

        /// <summary>
        /// Calcular_ICM(Empresa, CodProduto, CodTributacao, CodEntidade, CodOperacao, ValorTotal,
        /// AcrescimoIcms, ..., AliqIPI (10th), CodClassFiscal, ..., CodListaPreco, AliqICMFixo
        /// (15th), ...): one row with the item's ICMS base and value, IPI and ICMS-ST. The ICMS
        /// rate is AliqICMFixo; IPI is ValorTotal * AliqIPI / 100; no ST is worked out.
        /// </summary>
        private static ResultadoSql CalcularIcm(ContextoErp ctx, object[] args)
        {
            decimal valorTotal = ContextoErp.Decimal(args, 5) ?? 0m;
            decimal acrescimo = ContextoErp.Decimal(args, 6) ?? 0m;
            decimal aliqIpi = ContextoErp.Decimal(args, 9) ?? 0m;
            decimal aliqIcm = ContextoErp.Decimal(args, 14) ?? 0m;

            decimal baseIcm = valorTotal + acrescimo;
            decimal valorIcm = Math.Round(baseIcm * aliqIcm / 100m, 2, MidpointRounding.AwayFromZero);
            decimal valorIpi = Math.Round(valorTotal * aliqIpi / 100m, 2, MidpointRounding.AwayFromZero);

            return ContextoErp.Tabela(
                new[] { "AliqICM", "ValorBaseICM", "ValorICM", "AliqIPI", "ValorIPI", "ValorBaseSubTrib", "ValorSubTrib" },
                new[] { "numeric(7,4)", "numeric(15,2)", "numeric(15,2)", "numeric(7,4)", "numeric(15,2)", "numeric(15,2)", "numeric(15,2)" },
                new object[] { aliqIcm, baseIcm, valorIcm, aliqIpi, valorIpi, 0m, 0m });
        }

        #endregion
    }

    /// <summary>What an ERP procedure or function may do: plain SQLite SQL on the connection.</summary>
    internal sealed class ContextoErp
    {
        private readonly SqlConnection _conexao;
        public readonly List<ResultadoSql> Resultados = new List<ResultadoSql>();

        public ContextoErp(SqlConnection conexao)
        {
            _conexao = conexao;
        }

        private SqliteCommand Comando(string sql, object[] valores)
        {
            var cmd = _conexao.Sqlite.CreateCommand();
            cmd.Transaction = _conexao.TransacaoSqlite;
            cmd.CommandText = sql;
            for (int i = 0; i < valores.Length; i++)
                cmd.Parameters.AddWithValue("@p" + i, TiposSql.ParaSqlite(valores[i]));
            return cmd;
        }

        /// <summary>First column of the first row (SQLite value), or null.</summary>
        public object Escalar(string sql, params object[] valores)
        {
            using var cmd = Comando(sql, valores);
            var valor = cmd.ExecuteScalar();
            return valor is DBNull ? null : valor;
        }

        public int Executar(string sql, params object[] valores)
        {
            using var cmd = Comando(sql, valores);
            return cmd.ExecuteNonQuery();
        }

        public List<object[]> Linhas(string sql, params object[] valores)
        {
            using var cmd = Comando(sql, valores);
            using var leitor = cmd.ExecuteReader();
            var linhas = new List<object[]>();
            while (leitor.Read())
            {
                var linha = new object[leitor.FieldCount];
                leitor.GetValues(linha);
                linhas.Add(linha);
            }
            return linhas;
        }

        public bool ExisteTabela(string nome) => _conexao.Colunas(nome) != null;

        /// <summary>A result set that the procedure returns to the caller.</summary>
        public void Resultado(ResultadoSql resultado) => Resultados.Add(resultado);

        public static ResultadoSql Tabela(string[] nomes, string[] tipos, params object[][] linhas)
        {
            var resultado = new ResultadoSql
            {
                Nomes = nomes,
                NomesTipo = tipos,
                Tipos = tipos.Select(t => TiposSql.TipoClr(TipoSql.Ler(t)) ?? typeof(object)).ToArray()
            };
            foreach (var linha in linhas)
                resultado.Linhas.Add(linha.Select((v, i) => TiposSql.ParaClr(TiposSql.ParaSqlite(v), resultado.Tipos[i], TipoSql.Ler(tipos[i]))).ToArray());
            return resultado;
        }

        public static int? Inteiro(object[] args, int i) =>
            i < args.Length && args[i] != null && !(args[i] is DBNull) ? (int?)Convert.ToInt32(args[i], CultureInfo.InvariantCulture) : null;

        public static decimal? Decimal(object[] args, int i) =>
            i < args.Length && args[i] != null && !(args[i] is DBNull) ? (decimal?)Convert.ToDecimal(args[i], CultureInfo.InvariantCulture) : null;

        public static string Texto(object[] args, int i) =>
            i < args.Length && args[i] != null && !(args[i] is DBNull) ? Convert.ToString(args[i], CultureInfo.InvariantCulture) : null;
    }
}
