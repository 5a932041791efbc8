/*
 * Converts loosely typed, usually dynamic, values into strings, integers, decimals, booleans and
 * dates, and pads or cuts text to fixed widths. In the numeric and date converters, null or empty
 * input yields null unless mustReturn asks for zero or the current time instead. Conversion
 * failures are rethrown as a plain Exception carrying only the original message, so the original
 * exception type is lost.
 */
using System;
using System.Globalization;
using System.Linq;
 
namespace Portal.TrayEcommerce.Helpers
{
    public static class DynamicUtil
    {
        /// <summary>
        /// Size counts every character including the point: size 8 with 2 decimals gives
        /// "00000.00", so 12.5 becomes "00012.50". Wider values are not cut, and size must exceed
        /// decimalPlaces or PadLeft throws.
        /// </summary>
        public static string ToFixedDecimal(decimal value, int size, int decimalPlaces)
        {
            string format = "";
            if (decimalPlaces > 0)
            {
                format = "0".PadLeft(size - decimalPlaces - 1, '0') + "." + "0".PadLeft(decimalPlaces, '0');
            }
            else
            {
                format = "0".PadLeft(size, '0');
            }
            return value.ToString(format, CultureInfo.CreateSpecificCulture("en-US"));
        }
        /// <summary>
        /// Pads on the right with appendChar or keeps the first length characters; null counts as
        /// empty, so null with length 3 gives three spaces.
        /// </summary>
        public static string ToFixedString(this string value, int length, char appendChar = ' ')
        {
            if (value == null)
            {
                value = string.Empty;
            }
            int diferenca = length == value.Length ? 0 : length - value.Length;
            
            if (diferenca > 0)
            {
                return (value + new string(appendChar, diferenca));
            }
            else if (diferenca == 0)
            {
                return value;
            }
            else
            {
                // Reverse, skip and reverse again keeps the leading characters: "ABCDE" to length
                // 3 becomes "EDCBA", Substring(2, 3) gives "CBA", and reversing gives "ABC".
                var invertido = new string(value.ToCharArray().Reverse().ToArray());
                diferenca = (diferenca * -1);
                return new string(invertido.Substring(diferenca, value.Length - diferenca).ToCharArray().Reverse().ToArray());
            }
        }
        public static string ToString(dynamic dynValue, bool mustReturn = false)
        {
            if (dynValue == null && mustReturn)
            {
                return string.Empty;
            }
            else if (dynValue != null)
            {
                // Only non-null values reach Utils.RemoveCaracteresEspeciais; null without
                // mustReturn falls through to null.
                return Utils.RemoveCaracteresEspeciais(Convert.ToString(dynValue));
            }
            return null;
        }
        public static int? ToInt(dynamic dynValue, bool mustReturn = false)
        {
            // Null becomes empty text so Convert.ToString has a value, and the check below then
            // returns 0 or null.
            dynamic value = (dynValue == null || (dynValue == null && !mustReturn)) ? string.Empty : dynValue;
#pragma warning disable CS8629 // Nullable value type may be null.
            string strValue = Convert.ToString(value);
#pragma warning restore CS8629 // Nullable value type may be null.
            if (string.IsNullOrEmpty(strValue) || dynValue == null)
            {
                return mustReturn ? 0 : null;
            }
            try
            {
                // Parsing goes through the text, so 12.7 fails instead of being rounded.
                return Convert.ToInt32(strValue);
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
        }
        public static long? ToLong(dynamic dynValue, bool mustReturn = false)
        {
            dynamic value = (dynValue == null || (dynValue == null && !mustReturn)) ? string.Empty : dynValue;
            if (dynValue == null)
            {
                dynValue = string.Empty;
            }
#pragma warning disable CS8629 // Nullable value type may be null.
            string strValue = Convert.ToString(value);
#pragma warning restore CS8629 // Nullable value type may be null.
            if (string.IsNullOrEmpty(strValue) || dynValue == null)
            {
                return mustReturn ? 0 : null;
            }
            try
            {
                return Convert.ToInt64(strValue);
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
        }
        public static decimal? ToDecimal(dynamic dynValue, bool mustReturn = false)
        {
            if (dynValue == null && !mustReturn)
            {
                return null;
            }
            if (dynValue == null)
            {
                dynValue = string.Empty;
            }
            if (string.IsNullOrEmpty(Convert.ToString(dynValue)) || dynValue == null)
            {
                return mustReturn ? decimal.Zero : null;
            }
            try
            {
                // Unlike ToInt, the value itself is converted, so a double 12.7 becomes 12.7m;
                // only strings are parsed, and text of spaces throws.
                return Convert.ToDecimal(dynValue);
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
        }

        public static bool ToBool(dynamic dynValue, bool mustReturn = false)
        {
            // Null or empty always gives false, whatever mustReturn is.
            if (dynValue == null || (dynValue == null && !mustReturn))
            {
                return false;
            }
            if (dynValue == null)
            {
                return false;
            }
            if (string.IsNullOrEmpty(Convert.ToString(dynValue)) || dynValue == null)
            {
                return false;
            }
            try
            {
                // Strings must read true or false, ignoring case, while numbers map nonzero to
                // true, so "1" throws but 1 gives true.
                return Convert.ToBoolean(dynValue);
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
        }
        public static DateTime? ToDateTime(dynamic dynValue, bool mustReturn = false)
        {
            dynamic value = (dynValue == null || (dynValue == null && !mustReturn)) ? string.Empty : dynValue;
            if (dynValue == null)
            {
                dynValue = string.Empty;
            }
#pragma warning disable CS8629 // Nullable value type may be null.
            string strValue = Convert.ToString(value);
#pragma warning restore CS8629 // Nullable value type may be null.
            if (string.IsNullOrEmpty(strValue) || dynValue == null)
            {
                // With mustReturn, missing input becomes the local time at the call.
                return mustReturn ? DateTime.Now : null;
            }
            try
            {
                // A DateTime comes back as it is, milliseconds included; its text would drop them.
                return value is DateTime data ? data : Convert.ToDateTime(strValue);
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
        }
    }
}
