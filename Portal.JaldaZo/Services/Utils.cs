using System.IO;
using System.Net;

namespace Portal.JaldaZo.Services
{
    public static class Utils
    {
        /// <summary>
        /// Devolve o texto da resposta que acompanha a WebException.
        /// </summary>
        public static string TratarWebException(WebException wEx)
        {
            using (var reader = new StreamReader(wEx.Response.GetResponseStream()))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
