/*
 * Settings section read through JsonInterfaceConverter. It covers the ERP connection string,
 * credentials for two APIs, flags that skip parts of the product data, and the ids and codes used
 * by default for imported orders.
 */
namespace IntegracaoB2B.Common.Models.PortalTrayEcommerce
{
    public class ConfigTrayEcommerce : IConfigTrayEcommerce
    {
        public string ConnectionStringErpWeb { get; set; }
        /// <summary>
        /// An enum nested in IConfigTrayEcommerce, distinct from the one in IConfiguracaoApi;
        /// Json.NET accepts its number or its member name when reading and writes the number by
        /// default.
        /// </summary>
        public IConfigTrayEcommerce.EnumModoFuncionamento ModoFuncionamento { get; set; }
        public int IdEmpresa { get; set; }
        public int CodigoPlataforma { get; set; }
        /// <summary>
        /// Nullable, so an absent price choice reads as null rather than 0.
        /// </summary>
        public int? PrecoVendaSelecionado { get; set; }
        public string UrlApiTray { get; set; }
        public string UrlApiIntegracaoIxvinia { get; set; }
        public string UsuarioApiIxvinia { get; set; }
        public string SenhaApiIxvinia { get; set; }
        public bool NaoEnviarDescricaoDetalhada { get; set; }
        public bool NaoEnviarImagens { get; set; }
        public int CategoriaPrincipal { get; set; }
        public string ConsumerKey { get; set; }
        public string ConsumerSecret { get; set; }
        public string ConsumerCode { get; set; }
        public bool NumFabricanteComoModelo { get; set; }
        public string StatusPedidosTray { get; set; }
        public int CodVendInterno { get; set; }
        public int CodVendExterno { get; set; }
        public int CodCondPagtoPadrao { get; set; }
        public int CodOperacao { get; set; }
        public int StatusTrayPedidoIntegrado { get; set; }
        public bool NaoEnviarEstoque { get; set; }
        public bool SincronizarPedidos { get; set; }
        public int TamanhoTitulo { get; set; }

    }
}
