using System.IO;
using System.Net;

namespace Portal.Wix
{
    public static class Utils
    {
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
