// Stand-in for SQL Server (part of stubs/SqlServer): the SQL Server data types as SqlClient hands
// them to .NET (int -> Int32, numeric -> Decimal, bit -> Boolean, datetime -> DateTime, ...), how
// values are kept in SQLite (integers, reals, text 'yyyy-MM-dd HH:mm:ss.fff' for dates) and the
// CAST/CONVERT rules between them.
using System.Globalization;
using System.Text;

namespace System.Data.SqlClient
{
    /// <summary>A declared SQL Server type: its base name and the numbers in parentheses.</summary>
    internal sealed class TipoSql
    {
        public string Nome;       // lower case: int, numeric, varchar, datetime, ...
        public int? Tamanho;      // length, or precision for numeric
        public int? Escala;       // scale for numeric
        public bool Max;

        public static TipoSql Ler(string declarado)
        {
            if (string.IsNullOrWhiteSpace(declarado))
                return null;

            var texto = declarado.Trim();
            var tipo = new TipoSql();
            int p = texto.IndexOf('(');
            string nome = p < 0 ? texto : texto.Substring(0, p);
            tipo.Nome = string.Join(" ", nome.ToLowerInvariant().Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries));

            if (p >= 0)
            {
                var dentro = texto.Substring(p + 1).TrimEnd(')', ' ');
                var partes = dentro.Split(',');
                if (partes[0].Trim().Equals("max", StringComparison.OrdinalIgnoreCase))
                    tipo.Max = true;
                else if (int.TryParse(partes[0].Trim(), out int t))
                    tipo.Tamanho = t;
                if (partes.Length > 1 && int.TryParse(partes[1].Trim(), out int e))
                    tipo.Escala = e;
            }

            // numeric(p) has scale 0, as in SQL Server.
            if (EhDecimal(tipo.Nome) && tipo.Tamanho != null && tipo.Escala == null)
                tipo.Escala = 0;
            if (tipo.Nome == "money" || tipo.Nome == "smallmoney")
                tipo.Escala = 4;

            return tipo;
        }

        public override string ToString()
        {
            if (Max) return Nome + "(max)";
            if (Tamanho == null) return Nome;
            return Escala == null ? $"{Nome}({Tamanho})" : $"{Nome}({Tamanho},{Escala})";
        }

        public static bool EhDecimal(string nome) => nome == "numeric" || nome == "decimal" || nome == "money" || nome == "smallmoney";

        public bool EhTexto => TiposSql.TipoClr(this) == typeof(string);
    }

    internal static class TiposSql
    {
        public const string FormatoDataHora = "yyyy-MM-dd HH:mm:ss.fff";
        public const string FormatoData = "yyyy-MM-dd";

        /// <summary>
        /// The .NET type that SqlClient gives for a declared type; null when the name is none of
        /// SQL Server's (then the value decides).
        /// </summary>
        public static Type TipoClr(TipoSql tipo)
        {
            if (tipo == null) return null;

            switch (tipo.Nome)
            {
                case "int":
                case "integer":
                    return typeof(int);
                case "smallint":
                    return typeof(short);
                case "tinyint":
                    return typeof(byte);
                case "bigint":
                    return typeof(long);
                case "bit":
                case "boolean":
                    return typeof(bool);
                case "numeric":
                case "decimal":
                case "money":
                case "smallmoney":
                    return typeof(decimal);
                // In SQL Server, float(n) with n from 1 to 24 is a 4-byte real that reaches .NET
                // as Single. Here every float gives Double, because the length is never looked at.
                case "float":
                case "double":
                case "double precision":
                    return typeof(double);
                case "real":
                    return typeof(float);
                case "datetime":
                case "datetime2":
                case "smalldatetime":
                case "date":
                    return typeof(DateTime);
                case "datetimeoffset":
                    return typeof(DateTimeOffset);
                case "time":
                    return typeof(TimeSpan);
                case "char":
                case "varchar":
                case "nchar":
                case "nvarchar":
                case "text":
                case "ntext":
                case "sysname":
                case "xml":
                case "character":
                case "character varying":
                    return typeof(string);
                case "uniqueidentifier":
                    return typeof(Guid);
                case "binary":
                case "varbinary":
                case "image":
                case "blob":
                case "timestamp":
                case "rowversion":
                    return typeof(byte[]);
                default:
                    return null;
            }
        }

        /// <summary>The SQL Server type of a .NET parameter value, for typing expressions.</summary>
        public static string TipoDeValorClr(object valor)
        {
            switch (valor)
            {
                case null: return null;
                case DBNull _: return null;
                case string _: return "nvarchar";
                case char _: return "nchar(1)";
                case int _: return "int";
                case long _: return "bigint";
                case short _: return "smallint";
                case byte _: return "tinyint";
                case bool _: return "bit";
                case decimal _: return "numeric";
                case double _: return "float";
                case float _: return "real";
                case DateTime _: return "datetime";
                case DateTimeOffset _: return "datetimeoffset";
                case TimeSpan _: return "time";
                case Guid _: return "uniqueidentifier";
                case byte[] _: return "varbinary";
                default: return valor.GetType().IsEnum ? "int" : null;
            }
        }

        /// <summary>A .NET parameter value as SQLite keeps it.</summary>
        public static object ParaSqlite(object valor)
        {
            switch (valor)
            {
                case null: return DBNull.Value;
                case DBNull _: return DBNull.Value;
                case string s: return s;
                case bool b: return b ? 1L : 0L;
                case int i: return (long)i;
                case long l: return l;
                case short s: return (long)s;
                case byte b: return (long)b;
                case sbyte b: return (long)b;
                case ushort u: return (long)u;
                case uint u: return (long)u;
                case ulong u: return (long)u;
                // decimal is kept as a double, so digits beyond about 15 significant places are
                // lost, unlike SQL Server's exact numeric. For example, 12345678901234567.89 read
                // back through ParaClr gives 12345678901234600.
                case decimal d: return (double)d;
                case double d: return d;
                case float f: return (double)f;
                // Milliseconds are cut by fff. SQL Server's datetime instead rounds to steps of
                // .000, .003 and .007 seconds, and datetime2 keeps up to seven fractional digits.
                // So a time ending in .001 stays .001 here, where datetime would store .000.
                case DateTime dt: return dt.ToString(FormatoDataHora, CultureInfo.InvariantCulture);
                // The offset is dropped and only the clock time is kept, unlike SQL Server's
                // datetimeoffset. Reading the value back in ParaClr builds the DateTimeOffset with
                // the machine's local offset.
                case DateTimeOffset dto: return dto.DateTime.ToString(FormatoDataHora, CultureInfo.InvariantCulture);
                case TimeSpan ts: return ts.ToString("c", CultureInfo.InvariantCulture);
                case char c: return c.ToString();
                case Guid g: return g.ToString().ToUpperInvariant();
                case byte[] bytes: return bytes;
                default:
                    if (valor.GetType().IsEnum)
                        return Convert.ToInt64(valor, CultureInfo.InvariantCulture);
                    return Convert.ToString(valor, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>A SQLite value (long, double, string, byte[]) as the .NET type of the column.</summary>
        public static object ParaClr(object valor, Type tipo, TipoSql declarado)
        {
            if (valor == null || valor is DBNull)
                return DBNull.Value;
            if (tipo == null || tipo == typeof(object))
                return valor;

            try
            {
                if (tipo == typeof(string))
                {
                    string s = valor is string str ? str
                             : valor is double d ? d.ToString("R", CultureInfo.InvariantCulture)
                             : valor is byte[] b ? Encoding.UTF8.GetString(b)
                             : Convert.ToString(valor, CultureInfo.InvariantCulture);
                    // char(n) and nchar(n) come back padded to their length, as SQL Server keeps them.
                    if (declarado != null && (declarado.Nome == "char" || declarado.Nome == "nchar") && declarado.Tamanho != null && s.Length < declarado.Tamanho)
                        s = s.PadRight(declarado.Tamanho.Value);
                    return s;
                }
                if (tipo == typeof(int)) return Convert.ToInt32(Inteiro(valor), CultureInfo.InvariantCulture);
                if (tipo == typeof(long)) return Inteiro(valor);
                if (tipo == typeof(short)) return Convert.ToInt16(Inteiro(valor), CultureInfo.InvariantCulture);
                if (tipo == typeof(byte)) return Convert.ToByte(Inteiro(valor), CultureInfo.InvariantCulture);
                if (tipo == typeof(bool)) return Booleano(valor);
                if (tipo == typeof(decimal))
                {
                    decimal d = Decimal(valor);
                    if (declarado?.Escala != null)
                        d = ComEscala(d, declarado.Escala.Value);
                    return d;
                }
                if (tipo == typeof(double)) return Real(valor);
                if (tipo == typeof(float)) return (float)Real(valor);
                if (tipo == typeof(DateTime))
                {
                    var dt = DataHora(valor);
                    return declarado?.Nome == "date" ? dt.Date : dt;
                }
                if (tipo == typeof(DateTimeOffset)) return new DateTimeOffset(DataHora(valor));
                if (tipo == typeof(TimeSpan)) return TimeSpan.Parse(Convert.ToString(valor, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
                if (tipo == typeof(Guid)) return Guid.Parse(Convert.ToString(valor, CultureInfo.InvariantCulture));
                if (tipo == typeof(byte[])) return valor is byte[] bytes ? bytes : Encoding.UTF8.GetBytes(Convert.ToString(valor, CultureInfo.InvariantCulture));
            }
            catch (Exception ex) when (!(ex is SqlException))
            {
                throw new SqlException($"Conversion failed when converting the value '{valor}' to data type {declarado?.ToString() ?? tipo.Name}.");
            }

            return valor;
        }

        public static decimal ComEscala(decimal d, int escala)
        {
            d = Math.Round(d, escala, MidpointRounding.AwayFromZero);
            // Adding a zero of the same scale fixes the number of decimals that ToString shows.
            return d + new decimal(0, 0, 0, false, (byte)Math.Min(escala, 28));
        }

        public static long Inteiro(object valor)
        {
            switch (valor)
            {
                case long l: return l;
                case int i: return i;
                case double d: return (long)Math.Truncate(d);
                case decimal m: return (long)Math.Truncate(m);
                case bool b: return b ? 1 : 0;
                case string s:
                    s = s.Trim();
                    if (long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out long r)) return r;
                    throw new FormatException();
                default:
                    return Convert.ToInt64(valor, CultureInfo.InvariantCulture);
            }
        }

        public static double Real(object valor)
        {
            switch (valor)
            {
                case double d: return d;
                case long l: return l;
                case string s: return double.Parse(s.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture);
                default: return Convert.ToDouble(valor, CultureInfo.InvariantCulture);
            }
        }

        public static decimal Decimal(object valor)
        {
            switch (valor)
            {
                case long l: return l;
                case double d: return Convert.ToDecimal(d);
                case string s: return decimal.Parse(s.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture);
                default: return Convert.ToDecimal(valor, CultureInfo.InvariantCulture);
            }
        }

        public static bool Booleano(object valor)
        {
            switch (valor)
            {
                case long l: return l != 0;
                case double d: return d != 0;
                case string s:
                    s = s.Trim();
                    if (s.Equals("true", StringComparison.OrdinalIgnoreCase)) return true;
                    if (s.Equals("false", StringComparison.OrdinalIgnoreCase)) return false;
                    return double.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture) != 0;
                default: return Convert.ToBoolean(valor, CultureInfo.InvariantCulture);
            }
        }

        private static readonly string[] FormatosData =
        {
            "yyyy-MM-dd HH:mm:ss.FFFFFFF", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm", "yyyy-MM-dd",
            "yyyy-MM-ddTHH:mm:ss.FFFFFFF", "yyyy-MM-ddTHH:mm:ss", "yyyy-MM-ddTHH:mm", "yyyyMMdd", "yyyyMMdd HH:mm:ss"
        };

        public static DateTime DataHora(object valor, int? estilo = null)
        {
            switch (valor)
            {
                case DateTime dt: return dt;
                case string s:
                    s = s.Trim();
                    if (estilo != null)
                    {
                        string formato = FormatoDoEstilo(estilo.Value);
                        if (formato != null && DateTime.TryParseExact(s, formato, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out var porEstilo))
                            return porEstilo;
                        if (estilo == 103 || estilo == 3 || estilo == 104 || estilo == 105)
                        {
                            if (DateTime.TryParse(s, CultureInfo.GetCultureInfo("pt-BR"), DateTimeStyles.AllowWhiteSpaces, out var br))
                                return br;
                        }
                    }
                    if (DateTime.TryParseExact(s, FormatosData, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out var exato))
                        return exato;
                    // Ambiguous text with slashes is read month first here, whatever SET
                    // DATEFORMAT or SET LANGUAGE would say, unlike SQL Server, where the session
                    // setting decides.
                    if (DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out var livre))
                        return livre;
                    throw new SqlException("Conversion failed when converting date and/or time from character string.");
                case long l:
                    // SQL Server counts days from 1900-01-01.
                    return new DateTime(1900, 1, 1).AddDays(l);
                case double d:
                    return new DateTime(1900, 1, 1).AddDays(d);
                default:
                    return Convert.ToDateTime(valor, CultureInfo.InvariantCulture);
            }
        }

        private static string FormatoDoEstilo(int estilo)
        {
            switch (estilo)
            {
                case 1: return "MM/dd/yy";
                case 101: return "MM/dd/yyyy";
                case 3: return "dd/MM/yy";
                case 103: return "dd/MM/yyyy";
                case 4: return "dd.MM.yy";
                case 104: return "dd.MM.yyyy";
                case 5: return "dd-MM-yy";
                case 105: return "dd-MM-yyyy";
                case 8:
                case 108: return "HH:mm:ss";
                case 10: return "MM-dd-yy";
                case 110: return "MM-dd-yyyy";
                case 11: return "yy/MM/dd";
                case 111: return "yyyy/MM/dd";
                case 12: return "yyMMdd";
                case 112: return "yyyyMMdd";
                case 20:
                case 120: return "yyyy-MM-dd HH:mm:ss";
                case 21:
                case 121: return "yyyy-MM-dd HH:mm:ss.fff";
                case 23: return "yyyy-MM-dd";
                case 126: return "yyyy-MM-ddTHH:mm:ss.fff";
                case 127: return "yyyy-MM-ddTHH:mm:ss.fff";
                default: return null;
            }
        }

        /// <summary>
        /// CAST(valor AS tipo) and CONVERT(tipo, valor, estilo) over SQLite values; the result is
        /// kept as SQLite keeps that type.
        /// </summary>
        public static object Converter(string tipoDeclarado, object valor, int? estilo, bool paraVariavel = false)
        {
            if (valor == null || valor is DBNull)
                return null;

            var tipo = TipoSql.Ler(tipoDeclarado);
            var clr = TipoClr(tipo);

            try
            {
                if (clr == typeof(string))
                {
                    string s;
                    if (valor is string str)
                    {
                        // Without a style, a date kept as text comes out as 'yyyy-MM-dd
                        // HH:mm:ss.fff'. This differs from CONVERT(varchar, datetime) in SQL
                        // Server, whose default style writes the month by name followed by the
                        // day, the year and an AM/PM time.
                        s = str;
                        // A date kept as text is written in the asked style.
                        if (estilo != null && FormatoDoEstilo(estilo.Value) != null && PareceData(str))
                            s = DataHora(str).ToString(FormatoDoEstilo(estilo.Value), CultureInfo.InvariantCulture);
                    }
                    else if (valor is double d)
                        s = d.ToString("0.############", CultureInfo.InvariantCulture);
                    else
                        s = Convert.ToString(valor, CultureInfo.InvariantCulture);

                    if (tipo.Tamanho != null && s.Length > tipo.Tamanho)
                        s = s.Substring(0, tipo.Tamanho.Value);
                    else if (!paraVariavel && tipo.Tamanho == null && !tipo.Max && (tipo.Nome == "varchar" || tipo.Nome == "nvarchar" || tipo.Nome == "char" || tipo.Nome == "nchar") && s.Length > 30)
                        s = s.Substring(0, 30);
                    // Variables keep no padding: SQLite compares 'AB' and 'AB   ' as different.
                    if (!paraVariavel && (tipo.Nome == "char" || tipo.Nome == "nchar") && tipo.Tamanho != null)
                        s = s.PadRight(tipo.Tamanho.Value);
                    return s;
                }
                if (clr == typeof(int) || clr == typeof(long) || clr == typeof(short) || clr == typeof(byte))
                {
                    if (valor is string s && s.Contains('.'))
                        throw new FormatException();
                    // No range check follows: CAST(300 AS tinyint) gives 300 here, where SQL
                    // Server raises an arithmetic overflow error.
                    return Inteiro(valor);
                }
                if (clr == typeof(bool))
                    return Booleano(valor) ? 1L : 0L;
                if (clr == typeof(decimal))
                {
                    // The result stays a double, so numeric keeps only about 15 significant digits
                    // here, while SQL Server keeps up to 38.
                    double d = Real(valor);
                    if (tipo.Escala != null)
                        d = (double)Math.Round((decimal)d, tipo.Escala.Value, MidpointRounding.AwayFromZero);
                    return d;
                }
                if (clr == typeof(double) || clr == typeof(float))
                    return Real(valor);
                if (clr == typeof(DateTime))
                {
                    var dt = DataHora(valor, estilo);
                    return tipo.Nome == "date"
                        ? dt.ToString(FormatoData, CultureInfo.InvariantCulture)
                        : dt.ToString(FormatoDataHora, CultureInfo.InvariantCulture);
                }
                // uniqueidentifier, time, the binary types and type names SQL Server does not know
                // all pass through unchanged. SQL Server instead rejects a string that is not a
                // valid uniqueidentifier, as well as an unknown type name.
                return valor;
            }
            catch (Exception ex) when (!(ex is SqlException))
            {
                throw new SqlException($"Conversion failed when converting the value '{valor}' to data type {tipo}.");
            }
        }

        private static bool PareceData(string s) =>
            s.Length >= 10 && char.IsDigit(s[0]) && s[4] == '-' && s[7] == '-';

        /// <summary>Keeps a value as the declared type of a variable would hold it.</summary>
        public static object ParaVariavel(TipoSql tipo, object valor)
        {
            if (valor == null || valor is DBNull)
                return DBNull.Value;
            if (tipo == null || tipo.Nome == "table")
                return valor;
            return Converter(tipo.ToString(), valor, null, true) ?? (object)DBNull.Value;
        }
    }
}
