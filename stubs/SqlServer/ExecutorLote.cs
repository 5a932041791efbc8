// Stand-in for SQL Server (part of stubs/SqlServer): runs a T-SQL batch statement by statement
// on SQLite. DECLARE/SET/SELECT @variable are kept here and passed to each statement as
// parameters, a table variable is a temporary table for the length of the batch, EXEC runs the
// ERP procedure written in C# (ErpProcedimentos.cs), and every result set is read into memory
// with its values typed as SqlClient would type them.
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace System.Data.SqlClient
{
    /// <summary>One result set, already read and typed.</summary>
    internal sealed class ResultadoSql
    {
        public string[] Nomes;
        public Type[] Tipos;
        public string[] NomesTipo;
        public List<object[]> Linhas = new List<object[]>();
    }

    internal sealed class ExecutorLote : IContextoTraducao
    {
        private sealed class Variavel
        {
            public TipoSql Tipo;
            public object Valor = DBNull.Value;   // as SQLite keeps it
        }

        private readonly SqlConnection _conexao;
        private readonly Dictionary<string, object> _parametros;
        private readonly Dictionary<string, Variavel> _variaveis = new Dictionary<string, Variavel>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, string> _tabelasVariaveis = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly List<string> _temporarias = new List<string>();

        public readonly List<ResultadoSql> Resultados = new List<ResultadoSql>();
        public int Afetados = -1;

        /// <param name="parametros">The command's parameters, by name without '@'.</param>
        public ExecutorLote(SqlConnection conexao, Dictionary<string, object> parametros)
        {
            _conexao = conexao;
            _parametros = parametros ?? new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        }

        public void Executar(string sql)
        {
            try
            {
                foreach (var instrucao in Separar(Lexico.Arvore(sql)))
                    ExecutarInstrucao(instrucao);
            }
            catch (SqliteException ex)
            {
                throw new SqlException(Mensagem(ex), ex);
            }
            finally
            {
                foreach (var tabela in _temporarias)
                {
                    try
                    {
                        using var cmd = NovoComando($"DROP TABLE IF EXISTS temp.\"{tabela}\"");
                        cmd.ExecuteNonQuery();
                    }
                    catch (SqliteException) { }
                }
                if (_temporarias.Count > 0)
                    _conexao.LimparEsquema();
            }
        }

        /// <summary>EXEC of a procedure named by a command of CommandType.StoredProcedure.</summary>
        public object ExecutarProcedimento(string nome, object[] argumentos)
        {
            try
            {
                return ChamarProcedimento(NomeSemEsquema(nome), argumentos);
            }
            catch (SqliteException ex)
            {
                throw new SqlException(Mensagem(ex), ex);
            }
        }

        /// <summary>SQLite's message in the words SQL Server uses for the same fault.</summary>
        public static string Mensagem(SqliteException ex)
        {
            var m = Regex.Match(ex.Message, @"^SQLite Error \d+: '(.*)'\.?$", RegexOptions.Singleline);
            var texto = m.Success ? m.Groups[1].Value : ex.Message;

            m = Regex.Match(texto, @"^no such table: (?:\w+\.)?(.+)$");
            if (m.Success) return $"Invalid object name '{m.Groups[1].Value}'.";
            m = Regex.Match(texto, @"^no such column: (.+)$");
            if (m.Success) return $"Invalid column name '{m.Groups[1].Value.Split('.').Last()}'.";
            // Any UNIQUE failure, even on an index that is not the key, is worded as a PRIMARY KEY
            // violation without the constraint's name, unlike SQL Server.
            m = Regex.Match(texto, @"^(?:UNIQUE|PRIMARY KEY) constraint failed: (\w+)\.");
            if (m.Success) return $"Violation of PRIMARY KEY constraint. Cannot insert duplicate key in object 'dbo.{m.Groups[1].Value}'.";
            m = Regex.Match(texto, @"^NOT NULL constraint failed: (\w+)\.(\w+)");
            if (m.Success) return $"Cannot insert the value NULL into column '{m.Groups[2].Value}', table '{m.Groups[1].Value}'; column does not allow nulls.";
            // Other SQLite messages reach the caller unchanged, not in SQL Server's words.
            return texto;
        }

        #region Statements of a batch

        /// <summary>
        /// T-SQL needs no ';' between statements: a new one starts at a keyword that cannot go on
        /// the one before (SELECT after INSERT ... (...) still belongs to the INSERT, SET after
        /// UPDATE to the UPDATE, SELECT after UNION to the union).
        /// </summary>
        public static List<List<No>> Separar(List<No> nos)
        {
            var lista = new List<List<No>>();
            List<No> atual = null;
            string primeira = null;
            bool temFonte = false, temSet = false, temSelect = false;

            void Fechar()
            {
                if (atual != null && atual.Count > 0)
                    lista.Add(atual);
                atual = null;
            }

            for (int i = 0; i < nos.Count; i++)
            {
                var no = nos[i];
                if (no.EhSimbolo(";"))
                {
                    Fechar();
                    continue;
                }

                bool inicia = atual == null;
                if (!inicia && no.EhIdentificador && !no.Token.Delimitado)
                {
                    bool ddl = primeira == "CREATE" || primeira == "ALTER";
                    bool depoisUniao = atual.Count > 0 && atual[atual.Count - 1].EhPalavra("UNION", "ALL", "EXCEPT", "INTERSECT");
                    switch (no.Token.Texto.ToUpperInvariant())
                    {
                        case "SELECT":
                            if (depoisUniao) break;
                            if (primeira == "INSERT" && !temFonte) { temFonte = true; break; }
                            if ((ddl || primeira == "WITH") && !temSelect) { temSelect = true; break; }
                            inicia = true;
                            break;
                        case "VALUES":
                            if (primeira == "INSERT") temFonte = true;
                            break;
                        case "SET":
                            if (primeira == "UPDATE" && !temSet) { temSet = true; break; }
                            inicia = !ddl;
                            break;
                        case "EXEC":
                        case "EXECUTE":
                            if (primeira == "INSERT" && !temFonte) { temFonte = true; break; }
                            inicia = true;
                            break;
                        case "INSERT":
                        case "UPDATE":
                        case "DELETE":
                            inicia = !ddl;
                            break;
                        case "DECLARE":
                        case "TRUNCATE":
                        case "CREATE":
                        case "DROP":
                        case "ALTER":
                            inicia = true;
                            break;
                        case "WITH":
                            inicia = !ddl && i + 1 < nos.Count && nos[i + 1].EhIdentificador;
                            break;
                    }
                }

                if (inicia)
                {
                    Fechar();
                    atual = new List<No>();
                    primeira = no.EhIdentificador ? no.Token.Texto.ToUpperInvariant() : null;
                    temFonte = temSet = temSelect = false;
                }
                atual.Add(no);
            }

            Fechar();
            return lista;
        }

        private void ExecutarInstrucao(List<No> instr)
        {
            var primeira = instr[0];

            if (primeira.EhPalavra("DECLARE"))
            {
                Declarar(instr);
                return;
            }

            // SET NOCOUNT ON is ignored, so the row count still reaches ExecuteNonQuery, whereas
            // SQL Server with NOCOUNT ON makes it return -1.
            if (primeira.EhPalavra("SET"))
            {
                if (instr.Count > 2 && instr[1].EhVariavel && instr[2].EhSimbolo("="))
                    Atribuir(instr[1].Token.Texto, Avaliar(instr.GetRange(3, instr.Count - 3)));
                // SET NOCOUNT ON and the other session options change nothing here.
                return;
            }

            if (primeira.EhPalavra("EXEC", "EXECUTE"))
            {
                Exec(instr);
                return;
            }

            if (primeira.EhPalavra("SELECT"))
            {
                var itens = Tradutor.ItensSelect(instr, 0, out int ini, out int fim);
                if (itens.Count > 0 && itens[0].Count > 1 && itens[0][0].EhVariavel && itens[0][1].EhSimbolo("="))
                {
                    SelectAtribuicao(instr, itens, ini, fim);
                    return;
                }
            }

            // Control flow, BEGIN TRANSACTION and MERGE, which SQL Server runs, are refused here
            // rather than emulated.
            if (primeira.EhPalavra("IF", "WHILE", "BEGIN", "RETURN", "GOTO", "PRINT", "RAISERROR", "THROW", "MERGE"))
                throw new SqlException($"The SQL Server stand-in does not run '{primeira.Token.Texto}' statements.");

            Rodar(instr, true);
        }

        private void Declarar(List<No> instr)
        {
            foreach (var parte in Tradutor.Dividir(instr, 1))
            {
                if (parte.Count < 2 || !parte[0].EhVariavel)
                    throw new SqlException("Incorrect syntax near 'DECLARE'.");

                var nome = parte[0].Token.Texto;
                int j = 1;
                if (parte[j].EhPalavra("AS")) j++;

                if (parte[j].EhPalavra("TABLE") && j + 1 < parte.Count && parte[j + 1].Tipo == TipoNo.Grupo)
                {
                    // Rows written to this SQLite temporary table are undone when the connection's
                    // transaction rolls back, while a SQL Server table variable keeps them through
                    // a rollback.
                    var tabela = $"__tv{_conexao.ProximoNumero()}_{nome.TrimStart('@')}";
                    var criar = new List<No> { No.Palavra("CREATE"), No.Palavra("TEMP"), No.Palavra("TABLE"), No.Palavra(tabela, true), parte[j + 1] };
                    Rodar(criar, false);
                    _tabelasVariaveis[nome] = tabela;
                    _temporarias.Add(tabela);
                    continue;
                }

                int igual = parte.FindIndex(j, n => n.EhSimbolo("="));
                var tipoNos = parte.GetRange(j, (igual < 0 ? parte.Count : igual) - j);
                _variaveis[nome] = new Variavel { Tipo = TipoSql.Ler(Lexico.Escrever(tipoNos).Replace(" ", "")) };

                if (igual >= 0)
                    Atribuir(nome, Avaliar(parte.GetRange(igual + 1, parte.Count - igual - 1)));
            }
        }

        private void Atribuir(string nome, object valorClr)
        {
            if (!_variaveis.TryGetValue(nome, out var variavel))
                throw new SqlException($"Must declare the scalar variable \"{nome}\".");
            variavel.Valor = TiposSql.ParaVariavel(variavel.Tipo, TiposSql.ParaSqlite(valorClr));
        }

        /// <summary>The value of one expression (SELECT expr), as .NET typed it.</summary>
        private object Avaliar(List<No> expr)
        {
            var instr = new List<No> { No.Palavra("SELECT") };
            instr.AddRange(expr);
            var resultado = Rodar(instr, false);
            if (resultado == null || resultado.Linhas.Count == 0)
                return DBNull.Value;
            return resultado.Linhas[0][0];
        }

        private void SelectAtribuicao(List<No> instr, List<List<No>> itens, int ini, int fim)
        {
            var nomes = new List<string>();
            var novo = instr.GetRange(0, ini);
            for (int k = 0; k < itens.Count; k++)
            {
                var item = itens[k];
                if (item.Count < 3 || !item[0].EhVariavel || !item[1].EhSimbolo("="))
                    throw new SqlException("A SELECT statement that assigns a value to a variable must not be combined with data-retrieval operations.");
                nomes.Add(item[0].Token.Texto);
                if (k > 0) novo.Add(No.Simbolo(","));
                novo.AddRange(item.GetRange(2, item.Count - 2));
            }
            novo.AddRange(instr.GetRange(fim, instr.Count - fim));

            var resultado = Rodar(novo, false);
            // As in SQL Server, the last row read sets the variables, and no row leaves them.
            if (resultado == null || resultado.Linhas.Count == 0)
                return;
            var linha = resultado.Linhas[resultado.Linhas.Count - 1];
            for (int k = 0; k < nomes.Count; k++)
                Atribuir(nomes[k], linha[k]);
        }

        /// <summary>
        /// The schema is cut off, so 'dbo.p' and 'x.p' both reach procedure or function p, where
        /// SQL Server resolves the name in the schema given.
        /// </summary>
        private static string NomeSemEsquema(string nome)
        {
            int p = nome.LastIndexOf('.');
            return (p < 0 ? nome : nome.Substring(p + 1)).Trim('[', ']');
        }

        private void Exec(List<No> instr)
        {
            int j = 1;
            string retorno = null;
            if (instr.Count > 3 && instr[1].EhVariavel && instr[2].EhSimbolo("="))
            {
                retorno = instr[1].Token.Texto;
                j = 3;
            }
            if (j >= instr.Count || !instr[j].EhIdentificador)
                throw new SqlException("Incorrect syntax near 'EXEC'.");

            string nome = instr[j].Token.Texto;
            j++;
            while (j + 1 < instr.Count && instr[j].EhSimbolo(".") && instr[j + 1].EhIdentificador)
            {
                nome = instr[j + 1].Token.Texto;
                j += 2;
            }

            var argumentos = new List<object>();
            if (j < instr.Count)
            {
                foreach (var arg in Tradutor.Dividir(instr, j))
                {
                    var expr = arg;
                    // The '@name =' of a named argument is dropped, so arguments reach the
                    // procedure by position only, whereas SQL Server binds them by name.
                    if (expr.Count > 2 && expr[0].EhVariavel && expr[1].EhSimbolo("="))
                        expr = expr.GetRange(2, expr.Count - 2);
                    // OUTPUT only passes the variable's current value in; what the procedure does
                    // never flows back into the variable as it would in SQL Server.
                    if (expr.Count > 1 && expr[expr.Count - 1].EhPalavra("OUTPUT", "OUT"))
                        expr = expr.GetRange(0, expr.Count - 1);
                    argumentos.Add(Avaliar(expr));
                }
            }

            var valor = ChamarProcedimento(nome, argumentos.ToArray());
            if (retorno != null)
                Atribuir(retorno, valor);
        }

        private object ChamarProcedimento(string nome, object[] argumentos)
        {
            if (!ErpProcedimentos.Procedimentos.TryGetValue(nome, out var procedimento))
                throw new SqlException($"Could not find stored procedure '{nome}'.");

            var ctx = new ContextoErp(_conexao);
            var valor = procedimento(ctx, argumentos);
            Resultados.AddRange(ctx.Resultados);
            // A procedure that returns nothing returns 0, as in SQL Server.
            return valor ?? 0;
        }

        #endregion

        #region Running one statement

        private SqliteCommand NovoComando(string texto)
        {
            var cmd = _conexao.Sqlite.CreateCommand();
            cmd.Transaction = _conexao.TransacaoSqlite;
            cmd.CommandText = texto;
            if (_conexao.TempoLimite > 0)
                cmd.CommandTimeout = _conexao.TempoLimite;
            return cmd;
        }

        private static void ColetarVariaveis(List<No> nos, HashSet<string> nomes)
        {
            foreach (var no in nos)
            {
                if (no.EhVariavel && !no.Token.Texto.StartsWith("@@"))
                    nomes.Add(no.Token.Texto);
                else if (no.Filhos != null)
                    ColetarVariaveis(no.Filhos, nomes);
            }
        }

        /// <summary>Translates and runs one statement; returns its result set, if any.</summary>
        private ResultadoSql Rodar(List<No> instr, bool publicar)
        {
            var tradutor = new Tradutor(this);
            var texto = tradutor.Traduzir(instr, out var dicas);

            using var cmd = NovoComando(texto);
            var nomes = new HashSet<string>(StringComparer.Ordinal);
            ColetarVariaveis(instr, nomes);
            foreach (var nome in nomes)
                cmd.Parameters.AddWithValue(nome, ValorDoNome(nome));

            bool ddl = instr[0].EhPalavra("CREATE", "DROP", "ALTER");
            ResultadoSql resultado = null;
            using (var leitor = cmd.ExecuteReader())
            {
                if (leitor.FieldCount > 0)
                {
                    resultado = Materializar(leitor, dicas);
                    if (publicar)
                        Resultados.Add(resultado);
                }
                else if (publicar && leitor.RecordsAffected >= 0 && !ddl)
                    Afetados = (Afetados < 0 ? 0 : Afetados) + leitor.RecordsAffected;
            }

            if (ddl)
                _conexao.LimparEsquema();
            return resultado;
        }

        private object ValorDoNome(string nome)
        {
            if (_variaveis.TryGetValue(nome, out var variavel))
                return variavel.Valor;
            if (_parametros.TryGetValue(nome.TrimStart('@'), out var valor))
                return TiposSql.ParaSqlite(valor);
            throw new SqlException($"Must declare the scalar variable \"{nome}\".");
        }

        private ResultadoSql Materializar(SqliteDataReader leitor, List<DicaColuna> dicas)
        {
            int n = leitor.FieldCount;
            var resultado = new ResultadoSql { Nomes = new string[n], Tipos = new Type[n], NomesTipo = new string[n] };
            var declarados = new TipoSql[n];
            if (dicas != null && dicas.Count != n)
                dicas = null;

            DataTable esquema = null;
            try { esquema = leitor.GetSchemaTable(); } catch (Exception) { }

            for (int i = 0; i < n; i++)
            {
                resultado.Nomes[i] = leitor.GetName(i);
                string tabela = null, coluna = null;
                if (esquema != null && i < esquema.Rows.Count)
                {
                    tabela = esquema.Rows[i]["BaseTableName"] as string;
                    coluna = esquema.Rows[i]["BaseColumnName"] as string;
                }

                if (!string.IsNullOrEmpty(tabela) && !string.IsNullOrEmpty(coluna))
                {
                    var colunas = Colunas(tabela);
                    string declarado = null;
                    if (colunas == null || !colunas.TryGetValue(coluna, out declarado))
                        declarado = leitor.GetDataTypeName(i);
                    declarados[i] = TipoSql.Ler(declarado);
                }
                else if (dicas != null)
                {
                    declarados[i] = dicas[i].Tipo;
                    // SQL Server gives no name to an expression selected without an alias.
                    if (!dicas[i].TemNome)
                        resultado.Nomes[i] = "";
                }
                resultado.Tipos[i] = TiposSql.TipoClr(declarados[i]);
            }

            var brutas = new List<object[]>();
            while (leitor.Read())
            {
                var linha = new object[n];
                leitor.GetValues(linha);
                brutas.Add(linha);
            }

            for (int i = 0; i < n; i++)
            {
                if (resultado.Tipos[i] != null)
                {
                    resultado.NomesTipo[i] = declarados[i].Nome;
                    continue;
                }

                // An expression of unknown type: the values decide (integers -> int, reals ->
                // decimal, as SQL Server types numeric expressions).
                bool temInteiro = false, temReal = false, temTexto = false, temBytes = false, cabeInt = true;
                foreach (var linha in brutas)
                {
                    switch (linha[i])
                    {
                        case long l:
                            temInteiro = true;
                            if (l < int.MinValue || l > int.MaxValue) cabeInt = false;
                            break;
                        case double _: temReal = true; break;
                        case string _: temTexto = true; break;
                        case byte[] _: temBytes = true; break;
                    }
                }
                string nome = temTexto ? "varchar" : temBytes ? "varbinary" : temReal ? "numeric" : temInteiro ? (cabeInt ? "int" : "bigint") : null;
                declarados[i] = TipoSql.Ler(nome);
                resultado.Tipos[i] = TiposSql.TipoClr(declarados[i]) ?? typeof(object);
                resultado.NomesTipo[i] = nome ?? "sql_variant";
            }

            foreach (var bruta in brutas)
            {
                var linha = new object[n];
                for (int i = 0; i < n; i++)
                    linha[i] = TiposSql.ParaClr(bruta[i], resultado.Tipos[i], declarados[i]);
                resultado.Linhas.Add(linha);
            }

            return resultado;
        }

        #endregion

        #region IContextoTraducao

        public Dictionary<string, string> Colunas(string tabela) => _conexao.Colunas(tabela);

        public TipoSql TipoVariavel(string nome)
        {
            if (_variaveis.TryGetValue(nome, out var variavel))
                return variavel.Tipo;
            if (_parametros.TryGetValue(nome.TrimStart('@'), out var valor))
                return TipoSql.Ler(TiposSql.TipoDeValorClr(valor));
            return null;
        }

        public string TabelaDaVariavel(string nome) =>
            _tabelasVariaveis.TryGetValue(nome, out var tabela) ? tabela : null;

        public string TipoFuncaoEscalar(string nome) =>
            ErpProcedimentos.FuncoesEscalares.TryGetValue(NomeSemEsquema(nome), out var funcao) ? funcao.TipoRetorno : null;

        public string ExecutarFuncaoTabela(string nome, List<List<No>> argumentos)
        {
            if (!ErpProcedimentos.FuncoesTabela.TryGetValue(NomeSemEsquema(nome), out var funcao))
                return null;

            var valores = argumentos.Where(a => a.Count > 0).Select(Avaliar).ToArray();
            var resultado = funcao(new ContextoErp(_conexao), valores);

            var tabela = $"__tf{_conexao.ProximoNumero()}_{NomeSemEsquema(nome)}";
            var colunas = string.Join(", ", resultado.Nomes.Select((c, i) => $"\"{c}\" {resultado.NomesTipo[i]}"));
            using (var criar = NovoComando($"CREATE TEMP TABLE \"{tabela}\" ({colunas})"))
                criar.ExecuteNonQuery();
            _temporarias.Add(tabela);
            _conexao.LimparEsquema();

            var marcadores = string.Join(", ", resultado.Nomes.Select((c, i) => "@p" + i));
            foreach (var linha in resultado.Linhas)
            {
                using var inserir = NovoComando($"INSERT INTO temp.\"{tabela}\" VALUES ({marcadores})");
                for (int i = 0; i < linha.Length; i++)
                    inserir.Parameters.AddWithValue("@p" + i, TiposSql.ParaSqlite(linha[i]));
                inserir.ExecuteNonQuery();
            }
            return tabela;
        }

        #endregion
    }
}
