/*
 * Holds the VelmeNix settings contract: database, API login and URL, company, price choice,
 * platform code and WharehouseId.
 */
namespace IntegracaoB2B.Common.Models.PortalVelmeNix
{
    public interface IConfigVelmeNix
    {
        string DbConnectionString { get; set; }
        string LoginUserName { get; set; }
        string LoginPassword { get; set; }
        int IdEmpresa { get; set; }
        /// <summary>
        /// Nullable, so the price choice can be left unset.
        /// </summary>
        int? PrecoVendaSelecionado { get; set; }
        int CodigoPlataforma { get; set; }
        string UrlApiVelmeNix { get; set; }
        int WharehouseId { get; set; }
    }
}
