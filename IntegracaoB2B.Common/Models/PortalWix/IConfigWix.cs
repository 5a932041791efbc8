/*
 * Holds the Wix settings contract: database, company and platform ids, API URL, token, site id and
 * price choice.
 */
namespace IntegracaoB2B.Common.Models.PortalWix
{
    public interface IConfigWix
    {
        string DbConnectionString { get; set; }
        int IdEmpresa { get; set; }
        int IdPlataforma { get; set; }
        string UrlApiWix { get; set; }
        string TokenWix { get; set; }
        string IdSiteWix { get; set; }
        int PrecoVendaSelecionado { get; set; }
    }
}
