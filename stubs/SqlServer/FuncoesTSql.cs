// Stand-in for SQL Server (part of stubs/SqlServer): SQL Server's built-in functions that SQLite
// lacks (LEN, CHARINDEX, ISNUMERIC, YEAR/MONTH/DAY, DATEADD/DATEDIFF/DATEPART, LEFT/RIGHT,
// CAST/CONVERT, REPLICATE, SPACE, NEWID, OBJECT_ID), registered on each SQLite connection, and
// the ERP's scalar functions of ErpProcedimentos.
using System.Globalization;
using Microsoft.Data.Sqlite;

namespace System.Data.SqlClient
{
    /// <summary>
    /// Teaches a SQLite connection SQL Server's built-ins as user functions that take and return
    /// SQLite values (long, double, text), and adds the ERP's scalar functions with DBNull turned
    /// into null; date parts go through Parte, which folds the T-SQL abbreviations into one name.
    /// </summary>
    internal static class FuncoesTSql
    {
        private static bool Nulo(object v) => v == null || v is DBNull;

        private static string Texto(object v) =>
            v is double d ? d.ToString("0.############", CultureInfo.InvariantCulture) : Convert.ToString(v, CultureInfo.InvariantCulture);

        private static int? EstiloDe(object v) => Nulo(v) ? (int?)null : (int)TiposSql.Inteiro(v);

        public static void Registrar(SqliteConnection c)
        {
            c.CreateFunction("tsql_converter", (object tipo, object valor, object estilo) =>
                TiposSql.Converter(Texto(tipo), Nulo(valor) ? null : valor, EstiloDe(estilo)), true);

            c.CreateFunction("len", (object s) => Nulo(s) ? (object)null : (long)Texto(s).TrimEnd(' ').Length, true);
            // For text this counts characters, whereas SQL Server's DATALENGTH counts bytes, two
            // per character for nvarchar.
            c.CreateFunction("datalength", (object s) => Nulo(s) ? (object)null : (long)(s is byte[] b ? b.Length : Texto(s).Length), true);

            c.CreateFunction("charindex", (object[] a) =>
            {
                if (a.Length < 2 || Nulo(a[0]) || Nulo(a[1])) return null;
                int inicio = a.Length > 2 && !Nulo(a[2]) ? Math.Max(1, (int)TiposSql.Inteiro(a[2])) : 1;
                var s = Texto(a[1]);
                if (inicio > s.Length) return 0L;
                // The search is always ordinal and case-insensitive, whereas SQL Server follows
                // the collation in force.
                return (object)(long)(s.IndexOf(Texto(a[0]), inicio - 1, StringComparison.OrdinalIgnoreCase) + 1);
            }, true);

            c.CreateFunction("isnumeric", (object v) =>
            {
                if (Nulo(v)) return 0L;
                if (v is long || v is double) return 1L;
                return double.TryParse(Texto(v).Trim(), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out _) ? 1L : 0L;
            }, true);

            c.CreateFunction("tsql_left", (object s, object n) =>
            {
                if (Nulo(s) || Nulo(n)) return null;
                var t = Texto(s);
                int k = (int)Math.Max(0, TiposSql.Inteiro(n));
                return k >= t.Length ? t : t.Substring(0, k);
            }, true);

            c.CreateFunction("tsql_right", (object s, object n) =>
            {
                if (Nulo(s) || Nulo(n)) return null;
                var t = Texto(s);
                int k = (int)Math.Max(0, TiposSql.Inteiro(n));
                return k >= t.Length ? t : t.Substring(t.Length - k);
            }, true);

            c.CreateFunction("replicate", (object s, object n) =>
                Nulo(s) || Nulo(n) ? null : string.Concat(Enumerable.Repeat(Texto(s), (int)Math.Max(0, TiposSql.Inteiro(n)))), true);

            c.CreateFunction("space", (object n) => Nulo(n) ? null : new string(' ', (int)Math.Max(0, TiposSql.Inteiro(n))), true);

            c.CreateFunction("newid", () => Guid.NewGuid().ToString().ToUpperInvariant(), false);

            c.CreateFunction("year", (object d) => Nulo(d) ? (object)null : (long)TiposSql.DataHora(d).Year, true);
            c.CreateFunction("month", (object d) => Nulo(d) ? (object)null : (long)TiposSql.DataHora(d).Month, true);
            c.CreateFunction("day", (object d) => Nulo(d) ? (object)null : (long)TiposSql.DataHora(d).Day, true);

            c.CreateFunction("tsql_dateadd", (object parte, object n, object d) =>
            {
                if (Nulo(n) || Nulo(d)) return null;
                var data = TiposSql.DataHora(d);
                var q = TiposSql.Inteiro(n);
                switch (Parte(parte))
                {
                    case "year": data = data.AddYears((int)q); break;
                    case "quarter": data = data.AddMonths((int)q * 3); break;
                    case "month": data = data.AddMonths((int)q); break;
                    case "week": data = data.AddDays(q * 7); break;
                    case "hour": data = data.AddHours(q); break;
                    case "minute": data = data.AddMinutes(q); break;
                    case "second": data = data.AddSeconds(q); break;
                    case "millisecond": data = data.AddMilliseconds(q); break;
                    default: data = data.AddDays(q); break;
                }
                return data.ToString(TiposSql.FormatoDataHora, CultureInfo.InvariantCulture);
            }, true);

            c.CreateFunction("tsql_datediff", (object parte, object a, object b) =>
            {
                if (Nulo(a) || Nulo(b)) return null;
                var x = TiposSql.DataHora(a);
                var y = TiposSql.DataHora(b);
                // SQL Server counts the boundaries crossed, not whole periods.
                switch (Parte(parte))
                {
                    case "year": return (object)(long)(y.Year - x.Year);
                    case "quarter": return (long)((y.Year - x.Year) * 4 + (y.Month - 1) / 3 - (x.Month - 1) / 3);
                    case "month": return (long)((y.Year - x.Year) * 12 + y.Month - x.Month);
                    case "week": return (long)Math.Floor(((y.Date - x.Date).Days + (int)x.DayOfWeek) / 7.0);
                    case "hour": return (long)Math.Floor((new DateTime(y.Year, y.Month, y.Day, y.Hour, 0, 0) - new DateTime(x.Year, x.Month, x.Day, x.Hour, 0, 0)).TotalHours);
                    case "minute": return (long)Math.Floor((Truncar(y, TimeSpan.TicksPerMinute) - Truncar(x, TimeSpan.TicksPerMinute)).TotalMinutes);
                    case "second": return (long)Math.Floor((Truncar(y, TimeSpan.TicksPerSecond) - Truncar(x, TimeSpan.TicksPerSecond)).TotalSeconds);
                    case "millisecond": return (long)Math.Floor((y - x).TotalMilliseconds);
                    default: return (long)(y.Date - x.Date).Days;
                }
            }, true);

            c.CreateFunction("tsql_datepart", (object parte, object d) =>
            {
                if (Nulo(d)) return null;
                var data = TiposSql.DataHora(d);
                switch (Parte(parte))
                {
                    case "year": return (object)(long)data.Year;
                    case "quarter": return (long)((data.Month - 1) / 3 + 1);
                    case "month": return (long)data.Month;
                    case "dayofyear": return (long)data.DayOfYear;
                    case "week": return (long)CultureInfo.InvariantCulture.Calendar.GetWeekOfYear(data, CalendarWeekRule.FirstDay, DayOfWeek.Sunday);
                    // Sunday is always 1 here, as in SQL Server only under the default DATEFIRST
                    // of 7.
                    case "weekday": return (long)data.DayOfWeek + 1;
                    case "hour": return (long)data.Hour;
                    case "minute": return (long)data.Minute;
                    case "second": return (long)data.Second;
                    case "millisecond": return (long)data.Millisecond;
                    default: return (long)data.Day;
                }
            }, true);

            c.CreateFunction("tsql_datename", (object parte, object d) =>
            {
                if (Nulo(d)) return null;
                var data = TiposSql.DataHora(d);
                switch (Parte(parte))
                {
                    case "month": return data.ToString("MMMM", CultureInfo.InvariantCulture);
                    case "weekday": return data.ToString("dddd", CultureInfo.InvariantCulture);
                    // Only month and weekday get names, in invariant English; any other part, year
                    // included, gives the day of the month, whereas SQL Server's DATENAME gives
                    // that part's value.
                    default: return Texto(data.Day);
                }
            }, true);

            c.CreateFunction("object_id", (object nome) =>
            {
                if (Nulo(nome)) return null;
                var n = Texto(nome);
                int p = n.LastIndexOf('.');
                n = (p < 0 ? n : n.Substring(p + 1)).Trim('[', ']');
                int id = IdObjeto(n);
                // Tables and views give null here, unlike SQL Server's OBJECT_ID, which has ids
                // for them too.
                return id == 0 ? null : (object)(long)id;
            }, true);

            foreach (var funcao in ErpProcedimentos.FuncoesEscalares)
            {
                var corpo = funcao.Value.Corpo;
                c.CreateFunction(funcao.Key, (object[] a) => corpo(a.Select(v => v is DBNull ? null : v).ToArray()), true);
            }
        }

        private static DateTime Truncar(DateTime d, long ticks) => new DateTime(d.Ticks - d.Ticks % ticks);

        private static string Parte(object parte)
        {
            switch (Texto(parte).Trim().ToLowerInvariant())
            {
                case "yy": case "yyyy": case "year": return "year";
                case "qq": case "q": case "quarter": return "quarter";
                case "mm": case "m": case "month": return "month";
                case "dy": case "y": case "dayofyear": return "dayofyear";
                case "wk": case "ww": case "week": return "week";
                case "dw": case "w": case "weekday": return "weekday";
                case "hh": case "hour": return "hour";
                case "mi": case "n": case "minute": return "minute";
                case "ss": case "s": case "second": return "second";
                case "ms": case "millisecond": return "millisecond";
                // Day, dd and d land here, but so does any unknown part, which SQL Server rejects
                // with an error.
                default: return "day";
            }
        }

        /// <summary>
        /// The id that OBJECT_ID and sys.objects give to an ERP procedure or function of
        /// ErpProcedimentos; 0 for anything else.
        /// </summary>
        public static int IdObjeto(string nome)
        {
            var nomes = Objetos().Select(o => o.Nome).ToList();
            int i = nomes.FindIndex(x => x.Equals(nome, StringComparison.OrdinalIgnoreCase));
            return i < 0 ? 0 : 1000 + i;
        }

        /// <summary>The procedures (P) and functions (FN scalar, TF table) that the stand-in runs.</summary>
        public static List<(string Nome, string Tipo)> Objetos()
        {
            var lista = new List<(string, string)>();
            lista.AddRange(ErpProcedimentos.Procedimentos.Keys.OrderBy(k => k, StringComparer.OrdinalIgnoreCase).Select(k => (k, "P")));
            lista.AddRange(ErpProcedimentos.FuncoesEscalares.Keys.OrderBy(k => k, StringComparer.OrdinalIgnoreCase).Select(k => (k, "FN")));
            lista.AddRange(ErpProcedimentos.FuncoesTabela.Keys.OrderBy(k => k, StringComparer.OrdinalIgnoreCase).Select(k => (k, "TF")));
            return lista;
        }
    }
}
