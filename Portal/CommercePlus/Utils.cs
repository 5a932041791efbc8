using System.Globalization;
using System.IO;
using System.Net;
using System.Text;

namespace Portal.CommercePlus
{
    public static class Utils
    {
        /// <summary>
        /// Retira as barras invertidas do texto, como as que escapam as barras de uma data ("01\/02\/2025").
        /// </summary>
        public static string RemoverBarraInvertida(string texto)
        {
            if (string.IsNullOrEmpty(texto))
                return texto;

            return texto.Replace("\\", string.Empty);
        }

        /// <summary>
        /// Deixa somente os dígitos e as letras do texto, sem pontos, traços, barras e espaços ("123.456.789-00" vira "12345678900").
        /// </summary>
        public static string RemoverSeparadores(string texto)
        {
            if (string.IsNullOrEmpty(texto))
                return string.Empty;

            var retorno = new StringBuilder();
            foreach (var c in texto)
            {
                if (char.IsLetterOrDigit(c))
                    retorno.Append(c);
            }

            return retorno.ToString();
        }

        /// <summary>
        /// Troca as letras acentuadas pelas sem acento e retira os demais caracteres que não são letras, dígitos ou espaços.
        /// Com removerEspacos os espaços também são retirados.
        /// </summary>
        public static string RemoverCaracteresEspeciais(string texto, bool removerEspacos)
        {
            if (string.IsNullOrEmpty(texto))
                return string.Empty;

            var retorno = new StringBuilder();
            foreach (var c in texto.Normalize(NormalizationForm.FormD))
            {
                if (CharUnicodeInfo.GetUnicodeCategory(c) == UnicodeCategory.NonSpacingMark)
                    continue;

                if (char.IsLetterOrDigit(c) || (c == ' ' && !removerEspacos))
                    retorno.Append(c);
            }

            return retorno.ToString().Normalize(NormalizationForm.FormC);
        }

        /// <summary>
        /// Devolve o conteúdo da resposta de erro da requisição
        /// </summary>
        public static string TratarWebException(WebException webException)
        {
            using var reader = new StreamReader(webException.Response.GetResponseStream());
            return reader.ReadToEnd();
        }
    }
}
