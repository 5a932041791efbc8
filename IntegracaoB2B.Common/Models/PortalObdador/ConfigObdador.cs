/*
 * Settings section read through JsonInterfaceConverter, with a connection string, an API address
 * and login, company, branch and platform ids, four key strings and two optional numbers.
 */
namespace IntegracaoB2B.Common.Models.PortalObdador
{
    public class ConfigObdador : IConfigObdador
    {
        public string DbConnectionString { get; set; }
        public string UrlApiObdador { get; set; }
        public string LoginUserName { get; set; }
        public string LoginPassword { get; set; }
        public int CodigoPlataforma { get; set; }
        public int Unit { get; set; }
        public int IdEmpresa { get; set; }
        public int IdFilial { get; set; }
        public string ProductKey { get; set; }
        public string ClientKey { get; set; }
        public string ProviderKey { get; set; }
        public string OrderKey { get; set; }
        /// <summary>
        /// Both are nullable, so an absent value reads as null rather than 0.
        /// </summary>
        public int? PrecoVendaSelecionado { get; set; }
        public int? CodStatusPedidoLiberado { get; set; }
    }

}
