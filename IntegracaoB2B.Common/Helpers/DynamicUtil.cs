/*
 * Converts loosely typed values, such as database fields that may come back null, into nullable or
 * defaulted primitives, and pads numbers and strings to fixed widths for fixed-layout text. Each
 * converter follows the same pattern: null gives null unless mustReturn is set, in which case it
 * gives a type default. Non-empty input is otherwise handed to System.Convert, and conversion
 * errors are rethrown as a plain Exception that keeps only the message.
 */
using System;
using System.Linq;

namespace IntegracaoB2B.Common.Helpers
{
    public static class DynamicUtil
    {
        /// <summary>
        /// Essa function foi feita para retornar o valor de um decimal do VB formatado
        /// </summary>
        public static string ToFixedDecimal(decimal value, int size, int decimalPlaces)
        {
            // Builds a custom numeric format with en-US culture, so the decimal separator is
            // always a dot. For example, size 8 with 2 decimal places gives wholePlaces 5, the
            // format "00000.00", and 12.5 becomes "00012.50".
            string format;
            if (decimalPlaces > 0)
            {
                // the 0 before the decimal point is to allow "small" numbers
                // and -1 is for the decimal point
                var wholePlaces = size - decimalPlaces - 1;
                // The size counts the dot, so whole digits plus dot plus decimals equal size.
                // Longer values are not cut: extra integer digits and a minus sign make the result
                // wider than size.
                format = "0".PadLeft(wholePlaces, '0') + "." + "0".PadLeft(decimalPlaces, '0');
            }
            else
            {
                // the 0 before the decimal point is to allow "small" numbers
                format = "0".PadLeft(size, '0');
            }

            return value.ToString(format, System.Globalization.CultureInfo.CreateSpecificCulture("en-US"));
        }
        /// <summary>
        /// Returns exactly length characters, padding on the right with appendChar or cutting from
        /// the end.
        /// </summary>
        public static string ToFixedString(this string value, int length, char appendChar = ' ')
        {
            if (value == null)
            {
                // esse tratamento eh feito porque quando é retornado dbnull o valor retornado eh null, entao quando vem null retornamos um string com length esperado
                value = string.Empty;
            }

            var currentLength = value.Length;
            // A positive value is the number of pad characters, and a negative value is how many
            // trailing characters to drop.
            var appendLength = (length == currentLength) ? 0 : length - currentLength;

            if (appendLength > 0)
            {
                return value + new string(appendChar, appendLength);
            }

            if (appendLength < 0)
            {
                // Reversing, skipping the first characters and reversing back keeps the leading
                // characters. For example, "ABCDEF" with length 4 becomes "FEDCBA", then "DCBA",
                // then "ABCD".
                var inverted = new string((value.ToCharArray()).Reverse().ToArray());
                var removeFirstXChars = appendLength * -1;
                return new string(inverted.Substring(removeFirstXChars, value.Length - removeFirstXChars).ToCharArray().Reverse().ToArray());
            }

            return value;
        }

        /// <summary>
        /// With mustReturn, null becomes an empty string instead of null, so callers can
        /// concatenate without checks.
        /// </summary>
        public static string ToString( dynamic dynValue, bool mustReturn = false )
        {
            if ( dynValue == null && mustReturn )
                return string.Empty;

            if ( dynValue == null )
                return null;

            return System.Convert.ToString( dynValue );
        }

        /// <summary>
        /// With mustReturn, a null or empty-text input yields 0 instead of null. Parsing goes
        /// through the text form under the current culture, so "12.5" throws.
        /// </summary>
        public static int? ToInt( dynamic dynValue, bool mustReturn = false )
        {
            if ( dynValue == null && ! mustReturn )
                return null;

            if ( dynValue == null )
                dynValue = string.Empty;

            string str_Result = System.Convert.ToString( dynValue );
            if ( string.IsNullOrEmpty( str_Result ) || dynValue == null )
                return ! mustReturn ? (int?)null : 0;

            try
            {
                return System.Convert.ToInt32( str_Result );
            }
            catch ( Exception ex )
            {
                // Only the message survives: the original exception type, such as FormatException
                // or OverflowException, is replaced by Exception.
                throw new Exception( ex.Message );
            }
        }

        /// <summary>
        /// Same flow as ToInt, but uses a 64-bit range and 0L as the default.
        /// </summary>
        public static long? ToLong( dynamic dynValue, bool mustReturn = false )
        {
            if ( dynValue == null && ! mustReturn )
                return null;

            if ( dynValue == null )
                dynValue = string.Empty;

            string str_Result = System.Convert.ToString( dynValue );
            if ( string.IsNullOrEmpty( str_Result ) || dynValue == null )
                return ! mustReturn ? (long?)null : 0L;

            try
            {
                return System.Convert.ToInt64( str_Result );
            }
            catch ( Exception ex )
            {
                throw new Exception( ex.Message );
            }
        }

        public static decimal? ToDecimal( dynamic dynValue, bool mustReturn = false )
        {
            if ( dynValue == null && ! mustReturn )
                return null;

            if ( dynValue == null )
                dynValue = string.Empty;

            string str_Result = System.Convert.ToString( dynValue );
            if ( string.IsNullOrEmpty( str_Result ) || dynValue == null )
                return ! mustReturn ? (decimal?)null : decimal.Zero;

            try
            {
                // The original value is converted rather than its text, so a decimal or double
                // passes through without a string parse.
                return System.Convert.ToDecimal( dynValue );
            }
            catch ( Exception ex )
            {
                throw new Exception( ex.Message );
            }
        }

        /// <summary>
        /// Null and empty text both give false whatever mustReturn is, so the flag has no effect
        /// here.
        /// </summary>
        public static bool ToBool( dynamic dynValue, bool mustReturn = false )
        {
            if ( dynValue == null && ! mustReturn )
                return false;

            if ( dynValue == null )
                return false;

            string str_Result = System.Convert.ToString( dynValue );
            if ( string.IsNullOrEmpty( str_Result ) || dynValue == null )
                return false;

            try
            {
                // Strings must read "True" or "False", ignoring case; numeric inputs are true when
                // non-zero.
                return System.Convert.ToBoolean( dynValue );
            }
            catch ( Exception ex )
            {
                throw new Exception( ex.Message );
            }
        }

        public static DateTime? ToDateTime( dynamic dynValue, bool mustReturn = false )
        {
            if ( dynValue == null && ! mustReturn )
                return null;

            if ( dynValue == null )
                dynValue = string.Empty;

            string str_Result = System.Convert.ToString( dynValue );
            if ( string.IsNullOrEmpty( str_Result ) || dynValue == null )
                return ! mustReturn ? (DateTime?)null : DateTime.Now;

            try
            {
                return System.Convert.ToDateTime( str_Result );
            }
            catch ( Exception ex )
            {
                throw new Exception( ex.Message );
            }
        }

        /// <summary>
        /// Same flow as ToInt, limited to the 16-bit range.
        /// </summary>
        public static short? ToShort( dynamic dynValue, bool mustReturn = false )
        {
            if ( dynValue == null && ! mustReturn )
                return null;

            if ( dynValue == null )
                dynValue = string.Empty;

            string str_Result = System.Convert.ToString( dynValue );
            if ( string.IsNullOrEmpty( str_Result ) || dynValue == null )
                return ! mustReturn ? (short?)null : (short)0;

            try
            {
                return System.Convert.ToInt16( str_Result );
            }
            catch ( Exception ex )
            {
                throw new Exception( ex.Message );
            }
        }

        public static char? ToChar( dynamic dynValue, bool mustReturn = false )
        {
            // With mustReturn, null yields the '\0' character. A string input must be exactly one
            // character long, or Convert.ToChar throws.
            if ( dynValue == null & mustReturn )
                return default( char );

            if ( dynValue == null )
                return null;

            return System.Convert.ToChar( dynValue );
        }
    }
}
