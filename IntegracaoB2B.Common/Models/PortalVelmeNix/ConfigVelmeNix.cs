/*
 * Settings section built directly by ConfiguracaoConverter, holding a connection string, a login,
 * company and platform ids, an optional price choice and WharehouseId.
 */
namespace IntegracaoB2B.Common.Models.PortalVelmeNix
{
    public class ConfigVelmeNix : IConfigVelmeNix
    {

        public string DbConnectionString { get; set; }
        public string LoginUserName { get; set; }
        public string LoginPassword { get; set; }
        public int IdEmpresa { get; set; }
        public int? PrecoVendaSelecionado { get; set; }
        public int CodigoPlataforma { get; set; }
        public string UrlApiVelmeNix { get; set; }
        public int WharehouseId { get; set; }
    }

}
