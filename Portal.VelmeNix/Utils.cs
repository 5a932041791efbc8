using System;
using System.IO;
using System.Net;
using Portal.VelmeNix.Services;

namespace Portal.VelmeNix
{
    public static class Utils
    {
        /// <summary>
        /// Token em uso por todas as chamadas à API VelmeNix.
        /// </summary>
        public static ChaveAcessoWebApi ChaveAcessoAtual { get; set; }

        /// <summary>
        /// Obtém um novo token quando não há nenhum ou quando o atual já expirou.
        /// </summary>
        public static void ChecarValidadeChaveAcesso(IChaveAcessoService chaveAcessoService)
        {
            if (ChaveAcessoAtual == null
                || string.IsNullOrEmpty(ChaveAcessoAtual.Access_Token)
                || ChaveAcessoAtual.Date_Expiration_Access_Token <= DateTime.Now)
            {
                ChaveAcessoAtual = chaveAcessoService.GerarChaveAcessoApi();
            }
        }

        /// <summary>
        /// Devolve o texto da resposta que acompanha a WebException.
        /// </summary>
        public static string TratarWebException(WebException webEx)
        {
            using (var reader = new StreamReader(webEx.Response.GetResponseStream()))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
