/*
 * Holds the Tray e-commerce settings contract: ERP connection, API URLs and consumer credentials,
 * content and stock flags, and order defaults.
 */
namespace IntegracaoB2B.Common.Models.PortalTrayEcommerce
{
    public interface IConfigTrayEcommerce
    {
        /// <summary>
        /// This nested enum is a different type from IConfiguracaoApi.EnumModoFuncionamento, even
        /// though the names match. Its values are OrigemTray 0, OrigemWeb 1 and Acelerado 2.
        /// </summary>
        public enum EnumModoFuncionamento
        {
            OrigemTray,
            OrigemWeb,
            Acelerado
        }

        string ConnectionStringErpWeb { get; set; }
        EnumModoFuncionamento ModoFuncionamento { get; set; }
        int IdEmpresa { get; set; }
        int CodigoPlataforma { get; set; }
        /// <summary>
        /// Nullable, so no price choice is distinct from 0.
        /// </summary>
        int? PrecoVendaSelecionado { get; set; }
        string UrlApiTray { get; set; }
        string UrlApiIntegracaoIxvinia { get; set; }
        string UsuarioApiIxvinia { get; set; }
        string SenhaApiIxvinia { get; set; }
        bool NaoEnviarDescricaoDetalhada { get; set; }
        bool NaoEnviarImagens { get; set; }
        int CategoriaPrincipal { get; set; }
        string ConsumerKey { get; set; }
        string ConsumerSecret { get; set; }
        string ConsumerCode { get; set; }
        bool NumFabricanteComoModelo { get; set; }
        /// <summary>
        /// Kept as a single string, not a list.
        /// </summary>
        string StatusPedidosTray { get; set; }
        int CodVendInterno { get; set; }
        int CodVendExterno { get; set; }
        int CodCondPagtoPadrao { get; set; }
        int CodOperacao { get; set; }
        int StatusTrayPedidoIntegrado { get; set; }
        bool NaoEnviarEstoque { get; set; }
        bool SincronizarPedidos { get; set; }
        /// <summary>
        /// An int length setting, kept as configured.
        /// </summary>
        int TamanhoTitulo { get; set; }
    }
}
