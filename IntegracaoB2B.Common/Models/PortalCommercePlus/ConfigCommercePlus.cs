/*
 * Holds the CommercePlus portal integration settings as plain settable properties, exposed through
 * IConfigCommercePlus. It has no logic, defaults or validation, so each value is whatever the
 * loader or caller assigns, and unset members keep the type's default.
 */
namespace IntegracaoB2B.Common.Models.PortalCommercePlus
{
    public class ConfigCommercePlus : IConfigCommercePlus
    {

        /// <summary>
        /// Newtonsoft reads this enum from either its name or its number.
        /// </summary>
        public IConfigCommercePlus.EnumTipoBancoDados TipoBancoDados { get; set; }
        public string DbConnectionString { get; set; }
        public string LoginUserName { get; set; }
        public string LoginPassword { get; set; }
        public int IdEmpresa { get; set; }
        public int CodigoPlataforma { get; set; }
        public string UrlApiCommercePlus { get; set; }
        /// <summary>
        /// Nullable, so an absent value stays null instead of 0.
        /// </summary>
        public int? PrecoVendaSelecionado { get; set; }
        public string UrlImagensProduto { get; set; }
        /// <summary>
        /// Has no initializer, so it stays null unless assigned, and enumerating it unset throws.
        /// </summary>
        public IEnumerable<int> ListaEmpresaEstoque { get; set; }
        public int CodOperacao { get; set; }
        public int CodStatusPedido { get; set; }
        public bool ExpandirProdutoComposto { get; set; }
        public bool GerarEmbalagens { get; set; }
        public string TipoEntidade { get; set; }
        public bool IgnorarCodigoBarrasPrincipal { get; set; }
        /// <summary>
        /// No range check is applied here; an absent value reads as 0.
        /// </summary>
        public decimal PercentualEnvioEstoque { get; set; }
        public int CodigoBanco { get; set; }

        /// <summary>
        /// Nullable, so an unset value stays distinct from false.
        /// </summary>
        public bool? ConsiderarEmpresasEstoqueProdutosPendentes { get; set; }
        public int CodigoSituacao { get; set; }
        /// <summary>
        /// Like ListaEmpresaEstoque, this stays null unless assigned.
        /// </summary>
        public IEnumerable<IConfigCommercePlus.Canal> CanalOrigem { get; set; }
        public int CodListaPreco { get; set; }
        public int CodListaPromocao { get; set; }
        public bool EnviarPrecoPromocional { get; set; }
        public bool IgnorarFlagPreco { get; set; }
        /// <summary>
        /// A decimal with no range check here, so an absent value reads as 0.
        /// </summary>
        public decimal EstoqueMinimoEnvio { get; set; }
        public bool GerarVenctoPedido { get; set; }
        public string TagNumPedidoCliente { get; set; }
        public bool AtualizarDadosEntidade { get; set; }
        /// <summary>
        /// This is a separate int from CodStatusPedido, and nothing here links the two.
        /// </summary>
        public int CodStatusNFe { get; set; }
        public string TipoPedido { get; set; }
    }
}
