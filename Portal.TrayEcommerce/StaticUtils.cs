using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using Portal.TrayEcommerce.Models.ClassesTray;
using Portal.TrayEcommerce.Services;

namespace Portal.TrayEcommerce.Helpers
{
    public static class Utils
    {
        /// <summary>
        /// Store access key shared by every request of the process.
        /// </summary>
        public static ChaveAcessoWebApi ChaveAcessoAtual { get; set; }

        /// <summary>
        /// Gets a key when there is none and renews it when it has expired. Returns a new list whose
        /// first element is the access key query pair; callers add their own filters to it.
        /// </summary>
        public static List<string> ChecarValidadeChaveAcesso(IChaveAcessoService chaveAcessoService)
        {
            if (ChaveAcessoAtual == null || string.IsNullOrEmpty(ChaveAcessoAtual.Access_Token))
                ChaveAcessoAtual = chaveAcessoService.GerarChaveAcessoApi();
            else if (ChaveAcessoAtual.Date_Expiration_Access_Token <= DateTime.Now)
                AtualizarChaveAcesso(chaveAcessoService);

            return new List<string>() { "access_token=" + HttpUtility.UrlEncode(ChaveAcessoAtual.Access_Token) };
        }

        /// <summary>
        /// Renews the key with its refresh token, or gets a new one when there is no key yet.
        /// </summary>
        public static void AtualizarChaveAcesso(IChaveAcessoService chaveAcessoService)
        {
            if (ChaveAcessoAtual == null || string.IsNullOrEmpty(ChaveAcessoAtual.Refresh_Token))
                ChaveAcessoAtual = chaveAcessoService.GerarChaveAcessoApi();
            else
                ChaveAcessoAtual = chaveAcessoService.AtualizarChaveAcessoApi();
        }

        /// <summary>
        /// The exception message followed by the body of the response that came with it.
        /// </summary>
        public static string TratarWebException(WebException webException)
        {
            if (webException.Response == null)
                return webException.Message;

            using (var reader = new StreamReader(webException.Response.GetResponseStream()))
            {
                return webException.Message + " - " + reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Takes the accents off the letters ("São João" gives "Sao Joao") and keeps every other
        /// character. Null stays null.
        /// </summary>
        public static string RemoveCaracteresEspeciais(string texto)
        {
            if (string.IsNullOrEmpty(texto))
                return texto;

            var sb = new StringBuilder();
            foreach (var c in texto.Normalize(NormalizationForm.FormD))
            {
                if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
                    sb.Append(c);
            }

            return sb.ToString().Normalize(NormalizationForm.FormC);
        }

        public static string RemoverAspas(string texto)
        {
            return (texto ?? string.Empty).Replace("\"", "");
        }

        public static string RemoverQuebraDeLinha(string texto)
        {
            return (texto ?? string.Empty).Replace("\r\n", " ").Replace("\n", " ").Replace("\r", " ");
        }

        public static string RemoverBarraInvertida(string texto)
        {
            return (texto ?? string.Empty).Replace("\\", "");
        }

        /// <summary>
        /// Unwraps each listing entry to its product.
        /// </summary>
        public static List<ProductObj> ObterListaProdutosTray(ProductResponse[] produtos)
        {
            return produtos.Select(p => p.Product).ToList();
        }

        /// <summary>
        /// Each element must be a Dictionary&lt;string, object&gt; whose first value is itself a
        /// Dictionary&lt;string, object&gt;. Only that inner dictionary is mapped to T. A
        /// non-dictionary element or an empty outer dictionary throws.
        /// </summary>
        public static List<T> ToListObject<T>(object[] source) where T : class, new()
        {
            List<T> lista = new List<T>();
            foreach (var item in source)
            {
                var valores = (item as Dictionary<string, object>).Values;
                Dictionary<string, object> dicionario = (Dictionary<string, object>)valores.ToList()[0];

                lista.Add(ToObject<T>(dicionario));
            }

            return lista;
        }

        /// <summary>
        /// Keys must match public property names exactly (case-sensitive). Unknown keys and values
        /// not assignable to the property type, such as a long for an int property, are skipped
        /// silently.
        /// </summary>
        private static T ToObject<T>(this IDictionary<string, object> source) where T : class, new()
        {
            var someObject = new T();
            var someObjectType = someObject.GetType();

            foreach (var item in source)
            {
                try
                {
                    someObjectType.GetProperty(item.Key).SetValue(someObject, item.Value, null);
                }
                catch (Exception)
                {
                    continue;
                }
            }

            return someObject;
        }
    }
}
