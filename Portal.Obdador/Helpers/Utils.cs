using System.Globalization;
using System.IO;
using System.Net;
using System.Text;

namespace IntegracaoB2B.Common.Helpers
{
    /// <summary>
    /// Tratamento de textos enviados à plataforma. Interna ao portal, para não colidir com
    /// outras classes Utils do mesmo namespace.
    /// </summary>
    internal static class Utils
    {
        /// <summary>
        /// Retira os caracteres que não são letra, dígito, espaço ou pontuação comum
        /// (. , - / ( ) : ;). Com removerAcentos, as letras acentuadas viram a letra sem acento
        /// (ç vira c). Nulo ou vazio volta como veio.
        /// </summary>
        public static string RemoverCaracteresEspeciais(string texto, bool removerAcentos)
        {
            if (string.IsNullOrEmpty(texto))
                return texto;

            if (removerAcentos)
            {
                var sbSemAcento = new StringBuilder();
                foreach (var c in texto.Normalize(NormalizationForm.FormD))
                {
                    if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
                        sbSemAcento.Append(c);
                }
                texto = sbSemAcento.ToString().Normalize(NormalizationForm.FormC);
            }

            var sbRetorno = new StringBuilder();
            foreach (var c in texto)
            {
                if (char.IsLetterOrDigit(c) || c == ' ' || ".,-/():;".IndexOf(c) >= 0)
                    sbRetorno.Append(c);
            }
            return sbRetorno.ToString();
        }

        /// <summary>
        /// Deixa só letras e dígitos, e.g. "8471.30.12" vira "84713012". Nulo volta nulo.
        /// </summary>
        public static string RemoverSeparadores(string texto)
        {
            if (string.IsNullOrEmpty(texto))
                return texto;

            var sbRetorno = new StringBuilder();
            foreach (var c in texto)
            {
                if (char.IsLetterOrDigit(c))
                    sbRetorno.Append(c);
            }
            return sbRetorno.ToString();
        }

        /// <summary>
        /// Troca cada quebra de linha (\r\n, \n ou \r) por um espaço. Nulo volta nulo.
        /// </summary>
        public static string RemoverQuebraDeLinha(string texto)
        {
            if (string.IsNullOrEmpty(texto))
                return texto;

            return texto.Replace("\r\n", " ").Replace("\n", " ").Replace("\r", " ");
        }

        /// <summary>
        /// Devolve o conteúdo da resposta de erro da requisição.
        /// </summary>
        public static string TratarWebException(WebException webException)
        {
            using var reader = new StreamReader(webException.Response.GetResponseStream());
            return reader.ReadToEnd();
        }
    }
}
