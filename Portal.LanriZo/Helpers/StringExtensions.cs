/*
 * String helpers for numeric checks, int conversion with a fallback, and a JSON shape test.
 */
using Newtonsoft.Json.Linq;

namespace IntegracaoB2B.Common.Extensions
{
    internal static class StringExtensions
    {
        public static bool IsNumeric(this string valor)
        {
            // Example: " 42 " is true after trimming, while "4.2", "" and null are false. Any
            // value inside the long range counts.
            return !string.IsNullOrWhiteSpace(valor) && long.TryParse(valor.Trim(), out _);
        }

        public static int ConvertToInt(this string valor)
        {
            // Null, text that is not a number, and values beyond the int range all return 0.
            return int.TryParse(valor?.Trim(), out int numero) ? numero : 0;
        }

        public static bool IsJson(this string valor)
        {
            if (string.IsNullOrWhiteSpace(valor))
            {
                return false;
            }

            valor = valor.Trim();
            // Only text starting with { or [ is accepted. This keeps plain scalars such as "123",
            // which JToken.Parse would accept, from counting as JSON.
            if (!(valor.StartsWith("{") || valor.StartsWith("[")))
            {
                return false;
            }

            try
            {
                // Any parse failure is caught and reported as false.
                JToken.Parse(valor);
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
