/*
 * Holds the LanriZo settings contract: database, two API URLs, login and token, price choices,
 * stock companies, order defaults, Ixvinia API access and per-marketplace price settings.
 */
namespace IntegracaoB2B.Common.Models.PortalLanriZo
{
    public interface IConfigLanriZo
    {
        /// <summary>
        /// Pairs a marketplace IntegracaoId with the price selection used for it.
        /// </summary>
        public class MarketPlace
        {
            public int IntegracaoId { get; set; }
            public int PrecoSelecionado { get; set; }
        }

        string DbConnectionString { get; set; }
        int IdEmpresa { get; set; }
        int IdPlataforma { get; set; }
        string UrlApiLanriZo { get; set; }
        string UrlApiLanriZoV2 { get; set; }
        string Email { get; set; }
        string Senha { get; set; }
        string TokenApi { get; set; }
        int PrecoSelecionado { get; set; }
        /// <summary>
        /// A separate price choice from PrecoSelecionado, used for marketplaces.
        /// </summary>
        int PrecoMarketPlaces { get; set; }
        IEnumerable<int> ListaEmpresaEstoque { get; set; }
        bool IgnorarCodBarrasPrincipal { get; set; }
        string UrlImagens { get; set; }
        /// <summary>
        /// short here, while CodOperacao below is int.
        /// </summary>
        short CodCondPagtoPadrao { get; set; }
        int CodOperacao { get; set; }
        string UrlApiIntegracaoIxvinia { get; set; }
        string UsuarioApiIxvinia { get; set; }
        string SenhaApiIxvinia { get; set; }
        /// <summary>
        /// Nullable, so unset can be told apart from false.
        /// </summary>
        bool? ForcarAtualizacaoEntidade { get; set; }
        string TipoEntidade { get; set; }
        bool LancarFreteEmDespesas { get; set; }
        /// <summary>
        /// A sequence of MarketPlace entries, so each integration can carry its own price choice.
        /// </summary>
        IEnumerable<MarketPlace> MarketPlaces { get; set; }
    }
}
