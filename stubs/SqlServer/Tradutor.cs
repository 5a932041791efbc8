// Stand-in for SQL Server (part of stubs/SqlServer): rewrites one T-SQL statement into SQLite's
// dialect (TOP, WITH(NOLOCK), ISNULL, GETDATE(), CAST/CONVERT, DATEADD/DATEDIFF, LEFT/RIGHT,
// dbo., [names], table variables, UPDATE/DELETE ... FROM ... JOIN, SCOPE_IDENTITY(), '+' between
// texts, CREATE TABLE with IDENTITY) and works out the SQL Server type of each selected
// expression, so that values come back typed as SqlClient would give them.
namespace System.Data.SqlClient
{
    /// <summary>What the translator needs from the batch that runs the statement.</summary>
    internal interface IContextoTraducao
    {
        /// <summary>Column name -> declared type of a table or view; null when there is none.</summary>
        Dictionary<string, string> Colunas(string tabela);

        /// <summary>Declared type of a variable, or the type of a parameter's value.</summary>
        TipoSql TipoVariavel(string nome);

        /// <summary>The temporary table that holds a table variable, or null.</summary>
        string TabelaDaVariavel(string nome);

        /// <summary>
        /// Runs a table-valued ERP function into a temporary table and gives its name; null when
        /// the name is not such a function.
        /// </summary>
        string ExecutarFuncaoTabela(string nome, List<List<No>> argumentos);

        /// <summary>Return type of an ERP scalar function, or null.</summary>
        string TipoFuncaoEscalar(string nome);
    }

    /// <summary>Name and SQL Server type of one selected column.</summary>
    internal sealed class DicaColuna
    {
        public string Nome;
        public bool TemNome;
        public TipoSql Tipo;
    }

    internal sealed class Tradutor
    {
        private readonly IContextoTraducao _ctx;
        private Dictionary<string, object> _aliases = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        private readonly HashSet<List<No>> _derivadasEmCurso = new HashSet<List<No>>();

        public Tradutor(IContextoTraducao ctx)
        {
            _ctx = ctx;
        }

        /// <summary>
        /// Rewrites the statement in place and returns its SQLite text. dicas lists the selected
        /// columns of a SELECT (null for other statements, or when it selects '*').
        /// </summary>
        public string Traduzir(List<No> instrucao, out List<DicaColuna> dicas)
        {
            Percorrer(instrucao, RemoverDboENolock);
            Percorrer(instrucao, SubstituirVariaveisTabela);
            Percorrer(instrucao, SubstituirFuncoesTabela);

            _aliases = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            MapearAliases(instrucao);

            dicas = null;
            if (instrucao.Count > 0 && instrucao[0].EhPalavra("SELECT"))
                dicas = Dicas(instrucao, 0);

            Percorrer(instrucao, Concatenacao);
            Percorrer(instrucao, Funcoes);
            Percorrer(instrucao, Top);

            if (instrucao.Count > 0)
            {
                if (instrucao[0].EhPalavra("UPDATE")) UpdateFrom(instrucao);
                else if (instrucao[0].EhPalavra("DELETE")) DeleteFrom(instrucao);
                else if (instrucao[0].EhPalavra("INSERT") && instrucao.Count > 1 && !instrucao[1].EhPalavra("INTO")) instrucao.Insert(1, No.Palavra("INTO"));
                else if (instrucao[0].EhPalavra("CREATE")) Ddl(instrucao);
            }

            return Lexico.Escrever(instrucao);
        }

        /// <summary>Only the type rules: the SQL Server type of an expression.</summary>
        public TipoSql TipoDaExpressao(List<No> expressao)
        {
            if (_aliases.Count == 0) MapearAliases(expressao);
            return InferirExpressao(expressao);
        }

        public static void Percorrer(List<No> nivel, Action<List<No>> acao)
        {
            acao(nivel);
            foreach (var no in nivel.ToList())
                if (no.Filhos != null)
                    Percorrer(no.Filhos, acao);
        }

        public static List<List<No>> Dividir(List<No> nivel, int ini = 0, int fim = -1)
        {
            if (fim < 0) fim = nivel.Count;
            var partes = new List<List<No>>();
            var atual = new List<No>();
            for (int i = ini; i < fim; i++)
            {
                if (nivel[i].EhSimbolo(","))
                {
                    partes.Add(atual);
                    atual = new List<No>();
                }
                else
                    atual.Add(nivel[i]);
            }
            if (atual.Count > 0 || partes.Count > 0)
                partes.Add(atual);
            return partes;
        }

        public static int Indice(List<No> nivel, int ini, params string[] palavras)
        {
            for (int i = ini; i < nivel.Count; i++)
                if (nivel[i].EhPalavra(palavras))
                    return i;
            return -1;
        }

        #region dbo., WITH(NOLOCK), table variables, table functions

        private static readonly HashSet<string> Dicas_Tabela = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "nolock", "readuncommitted", "readcommitted", "rowlock", "updlock", "holdlock", "readpast", "tablock",
            "tablockx", "paglock", "nowait", "xlock", "serializable", "repeatableread"
        };

        private static bool EhGrupoDeDicas(No no) =>
            no.Tipo == TipoNo.Grupo && no.Filhos.Count > 0 &&
            no.Filhos.All(f => f.EhSimbolo(",") || (f.EhIdentificador && Dicas_Tabela.Contains(f.Token.Texto)));

        private static bool EhDbo(No no) =>
            no.EhIdentificador && string.Equals(no.Token.Texto, "dbo", StringComparison.OrdinalIgnoreCase);

        private void RemoverDboENolock(List<No> nivel)
        {
            for (int i = 0; i < nivel.Count; i++)
            {
                if (EhDbo(nivel[i]) && i + 1 < nivel.Count && nivel[i + 1].EhSimbolo("."))
                {
                    // database.dbo.name loses its database too.
                    if (i >= 2 && nivel[i - 1].EhSimbolo(".") && nivel[i - 2].EhIdentificador)
                    {
                        nivel.RemoveRange(i - 2, 4);
                        i -= 3;
                    }
                    else
                    {
                        nivel.RemoveRange(i, 2);
                        i--;
                    }
                    continue;
                }

                if (nivel[i].EhPalavra("WITH") && i + 1 < nivel.Count && EhGrupoDeDicas(nivel[i + 1]))
                {
                    nivel.RemoveRange(i, 2);
                    i--;
                    continue;
                }

                if (i > 0 && EhGrupoDeDicas(nivel[i]) && nivel[i - 1].EhIdentificador)
                {
                    nivel.RemoveAt(i);
                    i--;
                }
            }
        }

        private void SubstituirVariaveisTabela(List<No> nivel)
        {
            for (int i = 0; i < nivel.Count; i++)
            {
                if (!nivel[i].EhVariavel) continue;
                var tabela = _ctx.TabelaDaVariavel(nivel[i].Token.Texto);
                if (tabela != null)
                    nivel[i] = No.Palavra(tabela, true);
            }
        }

        private void SubstituirFuncoesTabela(List<No> nivel)
        {
            for (int i = 1; i + 1 < nivel.Count; i++)
            {
                if (!(nivel[i - 1].EhPalavra("FROM", "JOIN", "APPLY") || nivel[i - 1].EhSimbolo(","))) continue;
                if (!nivel[i].EhIdentificador || nivel[i + 1].Tipo != TipoNo.Grupo) continue;

                var tabela = _ctx.ExecutarFuncaoTabela(nivel[i].Token.Texto, Dividir(nivel[i + 1].Filhos));
                if (tabela == null) continue;

                nivel.RemoveAt(i + 1);
                nivel[i] = No.Palavra(tabela, true);
            }
        }

        #endregion

        #region Aliases and types

        private void MapearAliases(List<No> nivel)
        {
            for (int i = 0; i < nivel.Count; i++)
            {
                if (nivel[i].Filhos != null)
                    MapearAliases(nivel[i].Filhos);

                if (!nivel[i].EhPalavra("FROM", "JOIN", "UPDATE", "INTO") || i + 1 >= nivel.Count)
                    continue;

                int j = i + 1;
                object fonte;
                string nome;
                if (nivel[j].EhIdentificador)
                {
                    nome = nivel[j].Token.Texto;
                    j++;
                    while (j + 1 < nivel.Count && nivel[j].EhSimbolo(".") && nivel[j + 1].EhIdentificador)
                    {
                        nome = nivel[j + 1].Token.Texto;
                        j += 2;
                    }
                    fonte = nome;
                    if (!_aliases.ContainsKey(nome))
                        _aliases[nome] = nome;
                }
                else if (nivel[j].Tipo == TipoNo.Grupo)
                {
                    fonte = nivel[j].Filhos;
                    j++;
                }
                else
                    continue;

                if (j < nivel.Count && nivel[j].EhPalavra("AS")) j++;
                if (j < nivel.Count && nivel[j].EhIdentificador && (nivel[j].Token.Delimitado || !Lexico.EhPalavraChave(nivel[j].Token.Texto)))
                    _aliases[nivel[j].Token.Texto] = fonte;
            }
        }

        /// <summary>The select list of the SELECT at nivel[indice]: each item's nodes.</summary>
        public static List<List<No>> ItensSelect(List<No> nivel, int indice, out int ini, out int fim)
        {
            int j = indice + 1;
            if (j < nivel.Count && nivel[j].EhPalavra("DISTINCT", "ALL")) j++;
            if (j < nivel.Count && nivel[j].EhPalavra("TOP"))
            {
                j += 2;
                if (j < nivel.Count && nivel[j].EhPalavra("PERCENT")) j++;
                if (j + 1 < nivel.Count && nivel[j].EhPalavra("WITH") && nivel[j + 1].EhPalavra("TIES")) j += 2;
            }
            ini = j;
            fim = j;
            while (fim < nivel.Count && !nivel[fim].EhPalavra("FROM", "WHERE", "GROUP", "ORDER", "UNION", "EXCEPT", "INTERSECT", "INTO", "HAVING", "OPTION", "FOR", "LIMIT"))
                fim++;
            return Dividir(nivel, ini, fim);
        }

        /// <summary>Splits "expr AS name" or "expr name" into the expression and the name.</summary>
        public static List<No> ExpressaoDoItem(List<No> item, out string nome, out bool temNome)
        {
            int n = item.Count;
            temNome = false;
            nome = "";
            if (n >= 3 && item[n - 2].EhPalavra("AS") && (item[n - 1].EhIdentificador || item[n - 1].EhTexto))
            {
                nome = item[n - 1].Token.Texto;
                temNome = true;
                return item.GetRange(0, n - 2);
            }
            if (n >= 2 && item[n - 1].EhIdentificador && (item[n - 1].Token.Delimitado || !Lexico.EhPalavraChave(item[n - 1].Token.Texto))
                && !item[n - 2].EhSimbolo(".") && !(item[n - 2].Tipo == TipoNo.Token && item[n - 2].Token.Tipo == TipoToken.Simbolo))
            {
                nome = item[n - 1].Token.Texto;
                temNome = true;
                return item.GetRange(0, n - 1);
            }
            if (n >= 1 && item[n - 1].EhIdentificador && (n == 1 || item[n - 2].EhSimbolo(".")))
            {
                nome = item[n - 1].Token.Texto;
                temNome = true;
            }
            return item;
        }

        private List<DicaColuna> Dicas(List<No> nivel, int indice)
        {
            var itens = ItensSelect(nivel, indice, out _, out _);
            var dicas = new List<DicaColuna>();
            foreach (var item in itens)
            {
                if (item.Count > 0 && item[item.Count - 1].EhSimbolo("*"))
                    return null;
                var expr = ExpressaoDoItem(item, out var nome, out var temNome);
                dicas.Add(new DicaColuna { Nome = nome, TemNome = temNome, Tipo = InferirExpressao(expr) });
            }
            return dicas;
        }

        private TipoSql TipoColuna(string qualificador, string coluna)
        {
            if (qualificador != null)
            {
                if (!_aliases.TryGetValue(qualificador, out var fonte))
                    fonte = qualificador;
                return TipoNaFonte(fonte, coluna);
            }

            foreach (var fonte in _aliases.Values.Distinct())
            {
                var tipo = TipoNaFonte(fonte, coluna);
                if (tipo != null) return tipo;
            }
            return null;
        }

        private TipoSql TipoNaFonte(object fonte, string coluna)
        {
            if (fonte is string tabela)
            {
                var colunas = _ctx.Colunas(tabela);
                if (colunas != null && colunas.TryGetValue(coluna, out var declarado))
                    return TipoSql.Ler(declarado);
                return null;
            }

            // A derived table's unqualified column is looked up among all sources, itself too:
            // while one of its columns is being typed, it is skipped.
            if (fonte is List<No> derivada && _derivadasEmCurso.Add(derivada))
            {
                try
                {
                    int s = Indice(derivada, 0, "SELECT");
                    if (s < 0) return null;
                    foreach (var item in ItensSelect(derivada, s, out _, out _))
                    {
                        var expr = ExpressaoDoItem(item, out var nome, out _);
                        if (string.Equals(nome, coluna, StringComparison.OrdinalIgnoreCase))
                            return InferirExpressao(expr);
                    }
                }
                finally
                {
                    _derivadasEmCurso.Remove(derivada);
                }
            }
            return null;
        }

        private static readonly string[] Precedencia =
        {
            "datetimeoffset", "datetime2", "datetime", "smalldatetime", "date", "time", "float", "real", "decimal",
            "numeric", "money", "smallmoney", "bigint", "int", "integer", "smallint", "tinyint", "bit", "ntext", "text",
            "uniqueidentifier", "nvarchar", "nchar", "varchar", "char", "varbinary", "binary"
        };

        private static int Posicao(TipoSql t)
        {
            if (t == null) return int.MaxValue;
            int p = Array.IndexOf(Precedencia, t.Nome);
            return p < 0 ? int.MaxValue - 1 : p;
        }

        private static TipoSql Maior(TipoSql a, TipoSql b) => Posicao(b) < Posicao(a) ? b : a;

        private static bool EhOperadorAritmetico(No no) =>
            no.Tipo == TipoNo.Token && no.Token.Tipo == TipoToken.Simbolo &&
            (no.Token.Texto == "+" || no.Token.Texto == "-" || no.Token.Texto == "*" || no.Token.Texto == "/" || no.Token.Texto == "%" || no.Token.Texto == "||");

        /// <summary>End (exclusive) of the operand that starts at nivel[i], or -1.</summary>
        private static int LerOperando(List<No> nivel, int i, bool aceitaSinal)
        {
            if (i >= nivel.Count) return -1;
            var no = nivel[i];

            if (aceitaSinal && (no.EhSimbolo("-") || no.EhSimbolo("+") || no.EhSimbolo("~")))
                return LerOperando(nivel, i + 1, false);

            if (no.Tipo == TipoNo.Grupo || no.Tipo == TipoNo.Caso || no.EhTexto || no.EhNumero || no.EhVariavel)
                return i + 1;

            if (!no.EhIdentificador) return -1;

            bool chave = !no.Token.Delimitado && Lexico.EhPalavraChave(no.Token.Texto);
            if (chave)
            {
                if (no.EhPalavra("NULL")) return i + 1;
                if (no.EhPalavra("LEFT", "RIGHT") && i + 1 < nivel.Count && nivel[i + 1].Tipo == TipoNo.Grupo) return i + 2;
                return -1;
            }

            int j = i + 1;
            while (j + 1 < nivel.Count && nivel[j].EhSimbolo(".") && (nivel[j + 1].EhIdentificador || nivel[j + 1].EhSimbolo("*")))
                j += 2;
            if (j < nivel.Count && nivel[j].Tipo == TipoNo.Grupo)
                j++;
            return j;
        }

        /// <summary>
        /// The type of "a op b op c ...", from left to right. With marcar, each '+' whose sides
        /// are text becomes '||'.
        /// </summary>
        private TipoSql AnalisarCadeia(List<No> nivel, int ini, out int fim, bool marcar)
        {
            fim = LerOperando(nivel, ini, true);
            if (fim < 0) return null;
            var tipo = TipoOperando(nivel, ini, fim);

            while (fim + 1 < nivel.Count && EhOperadorAritmetico(nivel[fim]))
            {
                int opIndice = fim;
                int fimOperando = LerOperando(nivel, fim + 1, true);
                if (fimOperando < 0) break;
                var tipo2 = TipoOperando(nivel, fim + 1, fimOperando);
                var op = nivel[opIndice].Token.Texto;

                bool texto1 = tipo != null && tipo.EhTexto, texto2 = tipo2 != null && tipo2.EhTexto;
                if (op == "||" || (op == "+" && ((texto1 && (texto2 || tipo2 == null)) || (tipo == null && texto2))))
                {
                    if (marcar && op == "+")
                        nivel[opIndice] = No.Simbolo("||");
                    tipo = TipoSql.Ler("varchar");
                }
                else
                    tipo = tipo == null ? tipo2 : tipo2 == null ? tipo : Maior(tipo, tipo2);

                fim = fimOperando;
            }
            return tipo;
        }

        private TipoSql InferirExpressao(List<No> expr)
        {
            if (expr == null || expr.Count == 0) return null;
            var tipo = AnalisarCadeia(expr, 0, out int fim, false);
            // Anything else after the first chain (comparisons, AND/OR) is not a value type.
            return fim == expr.Count ? tipo : null;
        }

        private TipoSql TipoOperando(List<No> nivel, int ini, int fim)
        {
            var no = nivel[ini];
            if (no.EhSimbolo("-") || no.EhSimbolo("+") || no.EhSimbolo("~"))
                return TipoOperando(nivel, ini + 1, fim);

            switch (no.Tipo)
            {
                case TipoNo.Caso:
                    return TipoCaso(no.Filhos);
                case TipoNo.Grupo:
                    if (no.Filhos.Count > 0 && no.Filhos[0].EhPalavra("SELECT"))
                    {
                        var itens = ItensSelect(no.Filhos, 0, out _, out _);
                        return itens.Count > 0 ? InferirExpressao(ExpressaoDoItem(itens[0], out _, out _)) : null;
                    }
                    return InferirExpressao(no.Filhos);
            }

            var t = no.Token;
            switch (t.Tipo)
            {
                case TipoToken.Texto:
                    return TipoSql.Ler("varchar");
                case TipoToken.Numero:
                    // SQL Server types a literal in exponent form such as 1e5 as float, but here
                    // any literal with 'e' or 'E' is typed numeric, like 1.5. An integer literal
                    // above the int range is typed bigint here, whereas SQL Server types it as
                    // decimal.
                    if (t.Texto.Contains('.') || t.Texto.Contains('e') || t.Texto.Contains('E'))
                        return TipoSql.Ler("numeric");
                    return TipoSql.Ler(long.TryParse(t.Texto, out long v) && v <= int.MaxValue ? "int" : "bigint");
                case TipoToken.Variavel:
                    if (t.Texto.Equals("@@IDENTITY", StringComparison.OrdinalIgnoreCase)) return TipoSql.Ler("numeric(38,0)");
                    if (t.Texto.StartsWith("@@")) return TipoSql.Ler("int");
                    return _ctx.TipoVariavel(t.Texto);
            }

            if (no.EhPalavra("NULL")) return null;
            if (no.EhPalavra("CURRENT_TIMESTAMP")) return TipoSql.Ler("datetime");

            // name, qualifier.name or function(...)
            var partes = new List<string>();
            int j = ini;
            partes.Add(nivel[j].Token.Texto);
            j++;
            while (j + 1 < fim && nivel[j].EhSimbolo("."))
            {
                partes.Add(nivel[j + 1].Token.Texto);
                j += 2;
            }
            if (j < fim && nivel[j].Tipo == TipoNo.Grupo)
                return TipoFuncao(partes[partes.Count - 1], Dividir(nivel[j].Filhos));

            if (partes[partes.Count - 1] == "*") return null;
            return partes.Count == 1 ? TipoColuna(null, partes[0]) : TipoColuna(partes[partes.Count - 2], partes[partes.Count - 1]);
        }

        private TipoSql TipoCaso(List<No> filhos)
        {
            TipoSql tipo = null;
            bool primeiro = true;
            for (int i = 0; i < filhos.Count; i++)
            {
                if (!filhos[i].EhPalavra("THEN", "ELSE")) continue;
                int f = i + 1;
                while (f < filhos.Count && !filhos[f].EhPalavra("WHEN", "ELSE")) f++;
                var t = InferirExpressao(filhos.GetRange(i + 1, f - i - 1));
                if (t != null)
                {
                    tipo = primeiro || tipo == null ? t : Maior(tipo, t);
                    primeiro = false;
                }
            }
            return tipo;
        }

        private static string TextoDoTipo(List<No> nos) => Lexico.Escrever(nos).Replace(" ", "");

        private TipoSql TipoFuncao(string nome, List<List<No>> args)
        {
            TipoSql PrimeiroTipado(int de = 0)
            {
                for (int k = de; k < args.Count; k++)
                {
                    var t = InferirExpressao(args[k]);
                    if (t != null) return t;
                }
                return null;
            }

            switch (nome.ToLowerInvariant())
            {
                // SQL Server types COALESCE as the argument type with the highest precedence, and
                // ISNULL as the type of its first argument. Here all of these take the first
                // argument whose type can be inferred, so COALESCE(1, 2.5) gives int rather than
                // numeric, and ISNULL(NULL, x) takes the type of x.
                case "isnull":
                case "ifnull":
                case "coalesce":
                case "nullif":
                case "max":
                case "min":
                case "sum":
                case "avg":
                case "abs":
                case "round":
                case "ceiling":
                case "floor":
                case "sign":
                    return PrimeiroTipado();
                case "iif":
                {
                    TipoSql a = args.Count > 1 ? InferirExpressao(args[1]) : null, b = args.Count > 2 ? InferirExpressao(args[2]) : null;
                    return a == null ? b : b == null ? a : Maior(a, b);
                }
                case "cast":
                case "try_cast":
                {
                    if (args.Count == 0) return null;
                    int k = args[0].FindLastIndex(n => n.EhPalavra("AS"));
                    return k < 0 ? null : TipoSql.Ler(TextoDoTipo(args[0].GetRange(k + 1, args[0].Count - k - 1)));
                }
                case "convert":
                case "try_convert":
                    return args.Count == 0 ? null : TipoSql.Ler(TextoDoTipo(args[0]));
                // Unlike SQL Server, SYSDATETIME is typed datetime here, although SQL Server
                // returns datetime2. DATEADD is always typed datetime, whereas SQL Server gives it
                // the type of its date argument, such as date or datetime2.
                case "getdate":
                case "getutcdate":
                case "sysdatetime":
                case "dateadd":
                    return TipoSql.Ler("datetime");
                case "count":
                case "len":
                case "charindex":
                case "datediff":
                case "datepart":
                case "year":
                case "month":
                case "day":
                case "isnumeric":
                case "object_id":
                case "patindex":
                case "datalength":
                // Unlike SQL Server, ROW_NUMBER, RANK and DENSE_RANK are typed int here, although
                // SQL Server returns bigint for them.
                case "row_number":
                case "rank":
                case "dense_rank":
                    return TipoSql.Ler("int");
                case "count_big":
                    return TipoSql.Ler("bigint");
                case "upper":
                case "lower":
                case "ltrim":
                case "rtrim":
                case "trim":
                case "substring":
                case "replace":
                case "left":
                case "right":
                case "replicate":
                case "space":
                case "str":
                case "concat":
                case "format":
                case "datename":
                case "reverse":
                case "stuff":
                case "char":
                case "quotename":
                    return TipoSql.Ler("varchar");
                case "newid":
                    return TipoSql.Ler("uniqueidentifier");
                case "scope_identity":
                case "ident_current":
                    return TipoSql.Ler("numeric(38,0)");
                default:
                    return TipoSql.Ler(_ctx.TipoFuncaoEscalar(nome));
            }
        }

        #endregion

        #region Rewrites

        private void Concatenacao(List<No> nivel)
        {
            int i = 0;
            while (i < nivel.Count)
            {
                if (LerOperando(nivel, i, false) < 0)
                {
                    i++;
                    continue;
                }
                AnalisarCadeia(nivel, i, out int fim, true);
                i = Math.Max(fim, i + 1);
            }
        }

        private static No Chamada(string nome, params List<No>[] args)
        {
            var filhos = new List<No>();
            for (int k = 0; k < args.Length; k++)
            {
                if (k > 0) filhos.Add(No.Simbolo(","));
                filhos.AddRange(args[k]);
            }
            return No.Grupo(filhos);
        }

        private static List<No> Agora(bool utc)
        {
            var args = new List<No> { No.Texto("%Y-%m-%d %H:%M:%f"), No.Simbolo(","), No.Texto("now") };
            if (!utc)
            {
                args.Add(No.Simbolo(","));
                args.Add(No.Texto("localtime"));
            }
            return new List<No> { No.Palavra("strftime"), No.Grupo(args) };
        }

        private void Funcoes(List<No> nivel)
        {
            for (int i = 0; i < nivel.Count; i++)
            {
                var no = nivel[i];

                if (no.EhVariavel)
                {
                    if (no.Token.Texto.Equals("@@IDENTITY", StringComparison.OrdinalIgnoreCase))
                    {
                        nivel[i] = No.Palavra("last_insert_rowid");
                        nivel.Insert(i + 1, No.Grupo(new List<No>()));
                    }
                    else if (no.Token.Texto.Equals("@@ROWCOUNT", StringComparison.OrdinalIgnoreCase))
                    {
                        // changes() counts only the rows of the last INSERT, UPDATE or DELETE.
                        // Unlike @@ROWCOUNT in SQL Server, a SELECT does not set it.
                        nivel[i] = No.Palavra("changes");
                        nivel.Insert(i + 1, No.Grupo(new List<No>()));
                    }
                    continue;
                }

                if (!no.EhIdentificador || no.Token.Delimitado) continue;
                if (i > 0 && nivel[i - 1].EhSimbolo(".")) continue;

                if (no.EhPalavra("CURRENT_TIMESTAMP"))
                {
                    nivel.RemoveAt(i);
                    nivel.InsertRange(i, Agora(false));
                    i++;
                    continue;
                }

                if (i + 1 >= nivel.Count || nivel[i + 1].Tipo != TipoNo.Grupo) continue;
                var grupo = nivel[i + 1];
                var args = Dividir(grupo.Filhos);

                switch (no.Token.Texto.ToLowerInvariant())
                {
                    case "isnull":
                        nivel[i] = No.Palavra("ifnull");
                        break;
                    case "getdate":
                    case "sysdatetime":
                    case "getutcdate":
                    case "sysutcdatetime":
                    {
                        bool utc = no.Token.Texto.ToLowerInvariant().Contains("utc");
                        nivel.RemoveRange(i, 2);
                        nivel.InsertRange(i, Agora(utc));
                        i++;
                        break;
                    }
                    case "cast":
                    case "try_cast":
                    {
                        int k = grupo.Filhos.FindLastIndex(n => n.EhPalavra("AS"));
                        if (k < 0) break;
                        var expr = grupo.Filhos.GetRange(0, k);
                        var tipo = TextoDoTipo(grupo.Filhos.GetRange(k + 1, grupo.Filhos.Count - k - 1));
                        nivel[i] = No.Palavra("tsql_converter");
                        nivel[i + 1] = Chamada("tsql_converter", new List<No> { No.Texto(tipo) }, expr, new List<No> { No.Palavra("NULL") });
                        break;
                    }
                    case "convert":
                    case "try_convert":
                    {
                        if (args.Count < 2) break;
                        var tipo = TextoDoTipo(args[0]);
                        var estilo = args.Count > 2 ? args[2] : new List<No> { No.Palavra("NULL") };
                        nivel[i] = No.Palavra("tsql_converter");
                        nivel[i + 1] = Chamada("tsql_converter", new List<No> { No.Texto(tipo) }, args[1], estilo);
                        break;
                    }
                    case "dateadd":
                    case "datediff":
                    case "datepart":
                    case "datename":
                    {
                        if (args.Count > 0 && args[0].Count == 1 && args[0][0].EhIdentificador)
                            args[0] = new List<No> { No.Texto(args[0][0].Token.Texto) };
                        nivel[i] = No.Palavra("tsql_" + no.Token.Texto.ToLowerInvariant());
                        nivel[i + 1] = Chamada("", args.ToArray());
                        break;
                    }
                    case "left":
                    case "right":
                        nivel[i] = No.Palavra("tsql_" + no.Token.Texto.ToLowerInvariant());
                        break;
                    case "scope_identity":
                    case "ident_current":
                        // last_insert_rowid() gives the last rowid inserted on the whole
                        // connection. It ignores both the scope that SCOPE_IDENTITY keeps and the
                        // table named in IDENT_CURRENT's argument, which is dropped here.
                        nivel[i] = No.Palavra("last_insert_rowid");
                        nivel[i + 1] = No.Grupo(new List<No>());
                        break;
                }
            }
        }

        private void Top(List<No> nivel)
        {
            for (int i = 0; i < nivel.Count; i++)
            {
                if (!nivel[i].EhPalavra("SELECT")) continue;
                int j = i + 1;
                if (j < nivel.Count && nivel[j].EhPalavra("DISTINCT", "ALL")) j++;
                if (j + 1 >= nivel.Count || !nivel[j].EhPalavra("TOP")) continue;

                var limite = nivel[j + 1];
                int remover = 2;
                // PERCENT and WITH TIES are removed, and LIMIT keeps the bare count. TOP 10
                // PERCENT therefore returns 10 rows rather than a tenth of them, and rows tied
                // with the last one are not added as SQL Server would.
                if (j + 2 < nivel.Count && nivel[j + 2].EhPalavra("PERCENT")) remover++;
                if (j + remover + 1 < nivel.Count && nivel[j + remover].EhPalavra("WITH") && nivel[j + remover + 1].EhPalavra("TIES")) remover += 2;
                nivel.RemoveRange(j, remover);

                int fim = Indice(nivel, j, "UNION", "EXCEPT", "INTERSECT");
                // The last part of a compound select ends where the ORDER BY of the whole begins.
                if (fim < 0 && i > 0 && Indice(nivel.GetRange(0, i), 0, "UNION", "EXCEPT", "INTERSECT") >= 0)
                    fim = Indice(nivel, j, "ORDER") is int ordem && ordem >= 0 ? ordem : nivel.Count;
                if (fim < 0)
                {
                    nivel.Add(No.Palavra("LIMIT"));
                    nivel.Add(limite);
                }
                else
                {
                    // Only this part of the compound select is limited.
                    var parte = nivel.GetRange(i, fim - i);
                    parte.Add(No.Palavra("LIMIT"));
                    parte.Add(limite);
                    nivel.RemoveRange(i, fim - i);
                    nivel.InsertRange(i, new List<No> { No.Palavra("SELECT"), No.Simbolo("*"), No.Palavra("FROM"), No.Grupo(parte) });
                    i += 3;
                }
            }
        }

        private string TabelaDoAlias(string alias)
        {
            return _aliases.TryGetValue(alias, out var fonte) && fonte is string tabela ? tabela : alias;
        }

        /// <summary>
        /// UPDATE a SET ... FROM t a JOIN ... WHERE ... becomes SQLite's UPDATE t AS __alvo SET ...
        /// FROM t a JOIN ... WHERE __alvo.rowid = a.rowid AND (...).
        /// </summary>
        private void UpdateFrom(List<No> instr)
        {
            int set = Indice(instr, 1, "SET");
            if (set < 0) return;
            int from = Indice(instr, set + 1, "FROM");
            if (from < 0) return;
            int where = Indice(instr, from + 1, "WHERE");

            var alvo = instr[set - 1];
            if (!alvo.EhIdentificador) return;
            var alias = alvo.Token.Texto;
            var tabela = TabelaDoAlias(alias);

            var itens = Dividir(instr, set + 1, from);
            foreach (var item in itens)
            {
                if (item.Count > 3 && item[0].EhIdentificador && item[1].EhSimbolo(".") && item[2].EhIdentificador)
                    item.RemoveRange(0, 2);
            }

            var novo = new List<No> { No.Palavra("UPDATE"), No.Palavra(tabela, true), No.Palavra("AS"), No.Palavra("__alvo"), No.Palavra("SET") };
            for (int k = 0; k < itens.Count; k++)
            {
                if (k > 0) novo.Add(No.Simbolo(","));
                novo.AddRange(itens[k]);
            }
            novo.Add(No.Palavra("FROM"));
            novo.AddRange(instr.GetRange(from + 1, (where < 0 ? instr.Count : where) - from - 1));
            novo.Add(No.Palavra("WHERE"));
            novo.AddRange(new[] { No.Palavra("__alvo"), No.Simbolo("."), No.Palavra("rowid"), No.Simbolo("="), No.Palavra(alias, true), No.Simbolo("."), No.Palavra("rowid") });
            if (where >= 0)
            {
                novo.Add(No.Palavra("AND"));
                novo.Add(No.Grupo(instr.GetRange(where + 1, instr.Count - where - 1)));
            }

            instr.Clear();
            instr.AddRange(novo);
        }

        /// <summary>
        /// DELETE a FROM t a JOIN ... WHERE ... becomes DELETE FROM t WHERE rowid IN (SELECT
        /// a.rowid FROM t a JOIN ... WHERE ...).
        /// </summary>
        private void DeleteFrom(List<No> instr)
        {
            int alvoIndice = instr.Count > 1 && instr[1].EhPalavra("FROM") ? 2 : 1;
            if (alvoIndice >= instr.Count) return;
            if (alvoIndice == 1) instr.Insert(1, No.Palavra("FROM"));
            alvoIndice = 2;

            int from = Indice(instr, alvoIndice + 1, "FROM");
            if (from < 0 || !instr[alvoIndice].EhIdentificador) return;

            var alias = instr[alvoIndice].Token.Texto;
            var tabela = TabelaDoAlias(alias);
            var sub = new List<No> { No.Palavra("SELECT"), No.Palavra(alias, true), No.Simbolo("."), No.Palavra("rowid"), No.Palavra("FROM") };
            sub.AddRange(instr.GetRange(from + 1, instr.Count - from - 1));

            instr.Clear();
            instr.AddRange(new[] { No.Palavra("DELETE"), No.Palavra("FROM"), No.Palavra(tabela, true), No.Palavra("WHERE"), No.Palavra("rowid"), No.Palavra("IN"), No.Grupo(sub) });
        }

        private static readonly HashSet<string> TiposTexto = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "char", "varchar", "nchar", "nvarchar", "text", "ntext", "sysname"
        };

        /// <summary>CREATE TABLE / CREATE INDEX in SQL Server's words, as SQLite takes them.</summary>
        private void Ddl(List<No> instr)
        {
            instr.RemoveAll(n => n.EhPalavra("CLUSTERED", "NONCLUSTERED"));

            int tabela = Indice(instr, 1, "TABLE");
            if (tabela < 0 || (Indice(instr, 1, "VIEW") >= 0 && Indice(instr, 1, "VIEW") < tabela)) return;

            int g = instr.FindIndex(tabela, n => n.Tipo == TipoNo.Grupo);
            if (g < 0) return;
            // ON [PRIMARY] and the like after the column list.
            if (g + 1 < instr.Count) instr.RemoveRange(g + 1, instr.Count - g - 1);

            var defs = Dividir(instr[g].Filhos);
            foreach (var def in defs)
            {
                def.RemoveAll(n => n.EhPalavra("CLUSTERED", "NONCLUSTERED"));
                if (def.Count == 0 || def[0].EhPalavra("CONSTRAINT", "PRIMARY", "UNIQUE", "FOREIGN", "CHECK", "INDEX")) continue;
                if (def.Count < 2) continue;

                // name type[(n[,s])] constraints...
                int fimTipo = 2;
                if (fimTipo < def.Count && def[fimTipo].Tipo == TipoNo.Grupo)
                {
                    if (def[fimTipo].Filhos.Count == 1 && def[fimTipo].Filhos[0].EhPalavra("max"))
                        def.RemoveAt(fimTipo);
                    else
                        fimTipo++;
                }

                int identidade = Indice(def, fimTipo, "IDENTITY");
                if (identidade >= 0)
                {
                    int quantos = identidade + 1 < def.Count && def[identidade + 1].Tipo == TipoNo.Grupo ? 2 : 1;
                    def.RemoveRange(identidade, quantos);
                    def.RemoveRange(1, fimTipo - 1);
                    def.Insert(1, No.Palavra("INTEGER"));
                    fimTipo = 2;
                    int chave = Indice(def, fimTipo, "PRIMARY");
                    if (chave >= 0)
                        def.Insert(chave + 2, No.Palavra("AUTOINCREMENT"));
                    else
                        def.AddRange(new[] { No.Palavra("PRIMARY"), No.Palavra("KEY"), No.Palavra("AUTOINCREMENT") });
                }
                else if (def[1].EhIdentificador && TiposTexto.Contains(def[1].Token.Texto) && Indice(def, fimTipo, "COLLATE") < 0)
                {
                    // SQL Server's usual collation ignores case.
                    def.InsertRange(fimTipo, new[] { No.Palavra("COLLATE"), No.Palavra("NOCASE") });
                }

                int padrao = Indice(def, fimTipo, "DEFAULT");
                if (padrao >= 0 && padrao + 1 < def.Count)
                {
                    var valor = def[padrao + 1];
                    if (!(valor.EhTexto || valor.EhNumero || valor.EhPalavra("NULL") || valor.Tipo == TipoNo.Grupo || valor.EhSimbolo("-")))
                    {
                        int fim = LerOperando(def, padrao + 1, false);
                        if (fim > padrao + 1)
                        {
                            var expr = def.GetRange(padrao + 1, fim - padrao - 1);
                            def.RemoveRange(padrao + 1, fim - padrao - 1);
                            def.Insert(padrao + 1, No.Grupo(expr));
                        }
                    }
                }
            }

            var filhos = new List<No>();
            for (int k = 0; k < defs.Count; k++)
            {
                if (k > 0) filhos.Add(No.Simbolo(","));
                filhos.AddRange(defs[k]);
            }
            instr[g] = No.Grupo(filhos);
        }

        #endregion
    }
}
