/*
 * Settings section read through JsonInterfaceConverter; PrecoVendaSelecionado is not nullable, so
 * it reads as 0 if absent.
 */
namespace IntegracaoB2B.Common.Models.PortalWix
{
    public class ConfigWix : IConfigWix
    {
        public string  DbConnectionString { get; set; }
        public int  IdEmpresa { get; set; }
        public int  IdPlataforma { get; set; }
        public string  UrlApiWix { get; set; }
        public string  TokenWix { get; set; }
        public string  IdSiteWix { get; set; }
        public int  PrecoVendaSelecionado { get; set; }
    }
}
