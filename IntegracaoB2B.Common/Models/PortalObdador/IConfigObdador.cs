/*
 * Holds the Obdador settings contract: database, API login, company and branch ids, four key
 * strings and optional price and order-status codes.
 */
namespace IntegracaoB2B.Common.Models.PortalObdador
{
    public interface IConfigObdador
    {
        string DbConnectionString { get; set; }
        string UrlApiObdador { get; set; }
        string LoginUserName { get; set; }
        string LoginPassword { get; set; }
        int CodigoPlataforma { get; set; }
        int Unit { get; set; }
        int IdEmpresa { get; set; }
        int IdFilial { get; set; }
        string ProductKey { get; set; }
        string ClientKey { get; set; }
        string ProviderKey { get; set; }
        string OrderKey { get; set; }
        /// <summary>
        /// Both of these are nullable, so each can be left unset instead of set to zero.
        /// </summary>
        int? PrecoVendaSelecionado { get; set; }
        int? CodStatusPedidoLiberado { get; set; }
    }
}
