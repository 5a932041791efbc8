using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace IntegracaoB2B.Common.Helpers
{
    internal static class Utils
    {
        /// <summary>
        /// Devolve o status e o corpo da resposta de uma WebException.
        /// </summary>
        public static string TratarWebException(WebException ex)
        {
            using var reader = new StreamReader(ex.Response.GetResponseStream());
            var httpResponse = ex.Response as HttpWebResponse;
            return $"HttpStatus: {(httpResponse != null ? (int)httpResponse.StatusCode : 0)} - {reader.ReadToEnd()}";
        }

        /// <summary>
        /// Tira os acentos (quando pedido) e os caracteres que não são letras, números, espaços ou
        /// pontuação simples. Nulo ou vazio volta como veio.
        /// </summary>
        public static string RemoverCaracteresEspeciais(string texto, bool removerAcentos)
        {
            if (string.IsNullOrEmpty(texto))
            {
                return texto;
            }

            if (removerAcentos)
            {
                var semAcentos = new StringBuilder();
                foreach (char c in texto.Normalize(NormalizationForm.FormD))
                {
                    if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
                    {
                        semAcentos.Append(c);
                    }
                }
                texto = semAcentos.ToString().Normalize(NormalizationForm.FormC);
            }

            return Regex.Replace(texto, @"[^\p{L}\p{N}\s\.,:;\-/()]", string.Empty);
        }
    }
}
