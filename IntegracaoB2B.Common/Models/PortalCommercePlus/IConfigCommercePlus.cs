/*
 * Holds the CommercePlus settings contract: database access, API login, price and stock sources,
 * order codes and per-channel defaults. The nested types describe the database kind and the origin
 * channels.
 */
namespace IntegracaoB2B.Common.Models.PortalCommercePlus
{
    public interface IConfigCommercePlus
    {
        /// <summary>
        /// SqlServer is 0 and Firebird is 1, because the enum has no explicit values.
        /// </summary>
        public enum EnumTipoBancoDados
        {
            SqlServer,
            Firebird
        }

        /// <summary>
        /// Holds one origin channel's defaults: a name plus the carrier, payment condition, sellers
        /// and bank to use.
        /// </summary>
        public class Canal
        {
            public string Nome { get; set; }
            public string Transportadora { get; set; }
            public string CondicaoPagamento { get; set; }
            /// <summary>
            /// These nullable ints let a channel leave the sellers and the bank unset, so unset can
            /// be told apart from zero.
            /// </summary>
            public int? VendedorInterno { get; set; }
            public int? VendedorExterno { get; set; }
            public int? CodigoBanco { get; set; }
        }

        EnumTipoBancoDados TipoBancoDados { get; set; }
        string DbConnectionString { get; set; }
        string LoginUserName { get; set; }
        string LoginPassword { get; set; }
        int IdEmpresa { get; set; }
        int CodigoPlataforma { get; set; }
        string UrlApiCommercePlus { get; set; }
        /// <summary>
        /// This is nullable, so "no price selected" is distinct from the value 0.
        /// </summary>
        int? PrecoVendaSelecionado { get; set; }
        string UrlImagensProduto { get; set; }
        /// <summary>
        /// A sequence of company ids, so stock can be taken from more than one company.
        /// </summary>
        IEnumerable<int> ListaEmpresaEstoque { get; set; }
        int CodOperacao { get; set; }
        int CodStatusPedido { get; set; }
        bool ExpandirProdutoComposto { get; set; }
        bool GerarEmbalagens { get; set; }
        string TipoEntidade { get; set; }
        bool IgnorarCodigoBarrasPrincipal { get; set; }
        decimal PercentualEnvioEstoque { get; set; }
        /// <summary>
        /// This is a non-nullable counterpart to Canal.CodigoBanco, which can be null for each
        /// channel.
        /// </summary>
        int CodigoBanco { get; set; }
        /// <summary>
        /// A nullable bool gives three states: true, false and unset.
        /// </summary>
        bool? ConsiderarEmpresasEstoqueProdutosPendentes { get; set; }
        int CodigoSituacao { get; set; }
        /// <summary>
        /// A sequence of Canal entries, one set of defaults for each origin channel.
        /// </summary>
        IEnumerable<Canal> CanalOrigem { get; set; }
        int CodListaPreco { get; set; }
        int CodListaPromocao { get; set; }
        bool EnviarPrecoPromocional { get; set; }
        bool IgnorarFlagPreco { get; set; }
        decimal EstoqueMinimoEnvio { get; set; }
        bool GerarVenctoPedido { get; set; }
        string TagNumPedidoCliente { get; set; }
        bool AtualizarDadosEntidade { get; set; }
        int CodStatusNFe { get; set; }
        string TipoPedido { get; set; }
    }
}
