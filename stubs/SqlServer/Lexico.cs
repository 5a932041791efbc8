// Stand-in for SQL Server (part of stubs/SqlServer): reads the T-SQL text that the portals send
// into tokens and a tree of nodes (parenthesised groups and CASE ... END blocks), which the
// translator rewrites for SQLite and writes back as text.
using System.Text;

namespace System.Data.SqlClient
{
    internal enum TipoToken { Palavra, Variavel, Texto, Numero, Simbolo }

    internal sealed class Token
    {
        public TipoToken Tipo;
        public string Texto;
        // [name] or "name": an identifier that is never taken for a keyword.
        public bool Delimitado;

        public Token(TipoToken tipo, string texto, bool delimitado = false)
        {
            Tipo = tipo;
            Texto = texto;
            Delimitado = delimitado;
        }

        public bool EhPalavra(string palavra) =>
            Tipo == TipoToken.Palavra && !Delimitado && string.Equals(Texto, palavra, StringComparison.OrdinalIgnoreCase);

        public bool EhSimbolo(string simbolo) => Tipo == TipoToken.Simbolo && Texto == simbolo;

        public override string ToString() => Escrever();

        public string Escrever()
        {
            switch (Tipo)
            {
                case TipoToken.Palavra:
                    return Delimitado ? "\"" + Texto.Replace("\"", "\"\"") + "\"" : Texto;
                case TipoToken.Texto:
                    return "'" + Texto.Replace("'", "''") + "'";
                default:
                    return Texto;
            }
        }
    }

    internal enum TipoNo { Token, Grupo, Caso }

    /// <summary>
    /// A leaf (one token), a parenthesised group, or a CASE ... END block (its children are what
    /// stands between CASE and END).
    /// </summary>
    internal sealed class No
    {
        public TipoNo Tipo;
        public Token Token;
        public List<No> Filhos;

        public static No DeToken(Token t) => new No { Tipo = TipoNo.Token, Token = t };
        public static No Palavra(string texto, bool delimitado = false) => DeToken(new Token(TipoToken.Palavra, texto, delimitado));
        public static No Simbolo(string texto) => DeToken(new Token(TipoToken.Simbolo, texto));
        public static No Texto(string texto) => DeToken(new Token(TipoToken.Texto, texto));
        public static No Numero(string texto) => DeToken(new Token(TipoToken.Numero, texto));
        public static No Grupo(List<No> filhos) => new No { Tipo = TipoNo.Grupo, Filhos = filhos };

        public bool EhPalavra(string p) => Tipo == TipoNo.Token && Token.EhPalavra(p);
        public bool EhPalavra(params string[] ps) => Tipo == TipoNo.Token && ps.Any(p => Token.EhPalavra(p));
        public bool EhSimbolo(string s) => Tipo == TipoNo.Token && Token.EhSimbolo(s);
        public bool EhIdentificador => Tipo == TipoNo.Token && Token.Tipo == TipoToken.Palavra;
        public bool EhVariavel => Tipo == TipoNo.Token && Token.Tipo == TipoToken.Variavel;
        public bool EhTexto => Tipo == TipoNo.Token && Token.Tipo == TipoToken.Texto;
        public bool EhNumero => Tipo == TipoNo.Token && Token.Tipo == TipoToken.Numero;

        public override string ToString() => Lexico.Escrever(new List<No> { this });
    }

    internal static class Lexico
    {
        public static List<Token> Tokens(string sql)
        {
            var lista = new List<Token>();
            int i = 0, n = sql.Length;

            while (i < n)
            {
                char c = sql[i];

                if (char.IsWhiteSpace(c)) { i++; continue; }

                if (c == '-' && i + 1 < n && sql[i + 1] == '-')
                {
                    while (i < n && sql[i] != '\n') i++;
                    continue;
                }

                if (c == '/' && i + 1 < n && sql[i + 1] == '*')
                {
                    int fim = sql.IndexOf("*/", i + 2, StringComparison.Ordinal);
                    i = fim < 0 ? n : fim + 2;
                    continue;
                }

                if (c == '\'' || ((c == 'N' || c == 'n') && i + 1 < n && sql[i + 1] == '\''))
                {
                    // N'...' and '...' give the same text token and are written back without the
                    // N, so the varchar/nvarchar difference that SQL Server makes between them is
                    // lost.
                    if (c != '\'') i++;
                    var sb = new StringBuilder();
                    i++;
                    // A literal with no closing quote keeps everything up to the end of the text
                    // as its value, where SQL Server rejects it as an unclosed quotation mark.
                    while (i < n)
                    {
                        if (sql[i] == '\'')
                        {
                            if (i + 1 < n && sql[i + 1] == '\'') { sb.Append('\''); i += 2; continue; }
                            i++;
                            break;
                        }
                        sb.Append(sql[i++]);
                    }
                    lista.Add(new Token(TipoToken.Texto, sb.ToString()));
                    continue;
                }

                if (c == '[' || c == '"')
                {
                    char fecha = c == '[' ? ']' : '"';
                    var sb = new StringBuilder();
                    i++;
                    while (i < n)
                    {
                        if (sql[i] == fecha)
                        {
                            if (i + 1 < n && sql[i + 1] == fecha) { sb.Append(fecha); i += 2; continue; }
                            i++;
                            break;
                        }
                        sb.Append(sql[i++]);
                    }
                    lista.Add(new Token(TipoToken.Palavra, sb.ToString(), true));
                    continue;
                }

                if (c == '@')
                {
                    int ini = i;
                    i++;
                    if (i < n && sql[i] == '@') i++;
                    while (i < n && (char.IsLetterOrDigit(sql[i]) || sql[i] == '_' || sql[i] == '#' || sql[i] == '$' || sql[i] == '@')) i++;
                    lista.Add(new Token(TipoToken.Variavel, sql.Substring(ini, i - ini)));
                    continue;
                }

                if (char.IsDigit(c) || (c == '.' && i + 1 < n && char.IsDigit(sql[i + 1])))
                {
                    int ini = i;
                    while (i < n && (char.IsDigit(sql[i]) || sql[i] == '.')) i++;
                    if (i < n && (sql[i] == 'e' || sql[i] == 'E') && i + 1 < n &&
                        (char.IsDigit(sql[i + 1]) || ((sql[i + 1] == '-' || sql[i + 1] == '+') && i + 2 < n && char.IsDigit(sql[i + 2]))))
                    {
                        i += 2;
                        while (i < n && char.IsDigit(sql[i])) i++;
                    }
                    lista.Add(new Token(TipoToken.Numero, sql.Substring(ini, i - ini)));
                    continue;
                }

                if (char.IsLetter(c) || c == '_' || c == '#')
                {
                    int ini = i;
                    while (i < n && (char.IsLetterOrDigit(sql[i]) || sql[i] == '_' || sql[i] == '#' || sql[i] == '$')) i++;
                    lista.Add(new Token(TipoToken.Palavra, sql.Substring(ini, i - ini)));
                    continue;
                }

                if (i + 1 < n)
                {
                    var dois = sql.Substring(i, 2);
                    if (dois == "<=" || dois == ">=" || dois == "<>" || dois == "!=" || dois == "!<" || dois == "!>" || dois == "||")
                    {
                        lista.Add(new Token(TipoToken.Simbolo, dois == "!<" ? ">=" : dois == "!>" ? "<=" : dois));
                        i += 2;
                        continue;
                    }
                }

                lista.Add(new Token(TipoToken.Simbolo, c.ToString()));
                i++;
            }

            return lista;
        }

        /// <summary>
        /// Builds the node tree: ( ... ) becomes a group and CASE ... END a CASE node.
        /// </summary>
        public static List<No> Arvore(string sql)
        {
            var tokens = Tokens(sql);
            int pos = 0;
            return Nivel(tokens, ref pos, null);
        }

        private static List<No> Nivel(List<Token> tokens, ref int pos, string fechamento)
        {
            var lista = new List<No>();

            while (pos < tokens.Count)
            {
                var t = tokens[pos];

                if (fechamento == ")" && t.EhSimbolo(")")) { pos++; return lista; }
                if (fechamento == "END" && t.EhPalavra("END")) { pos++; return lista; }

                pos++;
                if (t.EhSimbolo("("))
                    lista.Add(No.Grupo(Nivel(tokens, ref pos, ")")));
                else if (t.EhPalavra("CASE"))
                    lista.Add(new No { Tipo = TipoNo.Caso, Filhos = Nivel(tokens, ref pos, "END") });
                else
                    lista.Add(No.DeToken(t));
            }

            if (fechamento != null)
                throw new SqlException(fechamento == ")" ? "Incorrect syntax: missing ')'." : "Incorrect syntax: CASE without END.");

            return lista;
        }

        public static string Escrever(List<No> nos)
        {
            var sb = new StringBuilder();
            Escrever(nos, sb);
            return sb.ToString();
        }

        private static void Escrever(List<No> nos, StringBuilder sb)
        {
            No anterior = null;
            foreach (var no in nos)
            {
                bool juntar = anterior == null
                              || anterior.EhSimbolo(".")
                              || no.EhSimbolo(".") || no.EhSimbolo(",")
                              || (no.Tipo == TipoNo.Grupo && anterior.EhIdentificador && !anterior.Token.Delimitado && !EhPalavraChave(anterior.Token.Texto));
                if (!juntar) sb.Append(' ');

                switch (no.Tipo)
                {
                    case TipoNo.Token:
                        sb.Append(no.Token.Escrever());
                        break;
                    case TipoNo.Grupo:
                        sb.Append('(');
                        Escrever(no.Filhos, sb);
                        sb.Append(')');
                        break;
                    case TipoNo.Caso:
                        sb.Append("CASE ");
                        Escrever(no.Filhos, sb);
                        sb.Append(" END");
                        break;
                }
                anterior = no;
            }
        }

        private static readonly HashSet<string> PalavrasChave = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "SELECT", "FROM", "WHERE", "AND", "OR", "NOT", "ON", "WHEN", "THEN", "ELSE", "END", "CASE", "AS", "SET",
            "BY", "HAVING", "IS", "IN", "LIKE", "BETWEEN", "VALUES", "INTO", "JOIN", "LEFT", "RIGHT", "INNER", "OUTER",
            "CROSS", "FULL", "GROUP", "ORDER", "UNION", "ALL", "DISTINCT", "TOP", "EXISTS", "ASC", "DESC", "UPDATE",
            "INSERT", "DELETE", "DECLARE", "EXEC", "EXECUTE", "RETURN", "WITH", "ESCAPE", "COLLATE", "LIMIT", "TABLE",
            "CREATE", "VIEW", "INDEX", "PRIMARY", "KEY", "DEFAULT", "NULL", "CONSTRAINT", "REFERENCES", "CHECK",
            "UNIQUE", "EXCEPT", "INTERSECT", "OUTPUT", "OUT", "PERCENT", "TIES", "OFFSET", "FETCH", "FOR", "IF", "BEGIN",
            "WHILE", "DROP", "ALTER", "TRUNCATE", "USING", "OVER", "PARTITION"
        };

        public static bool EhPalavraChave(string palavra) => PalavrasChave.Contains(palavra);
    }
}
