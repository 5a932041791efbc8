/*
 * Settings section built by JsonInterfaceConverter when ConfiguracaoApi is read, holding a
 * connection string, two API addresses, credentials, price and stock choices, order defaults and a
 * marketplace list.
 */
namespace IntegracaoB2B.Common.Models.PortalLanriZo
{
    public class ConfigLanriZo : IConfigLanriZo
    {
        public string DbConnectionString { get; set; }
        public int IdEmpresa { get; set; }
        public int IdPlataforma { get; set; }
        public string UrlApiLanriZo { get; set; }
        public string UrlApiLanriZoV2 { get; set; }
        public string Email { get; set; }
        public string Senha { get; set; }
        public string TokenApi { get; set; }
        public int PrecoSelecionado { get; set; }
        public int PrecoMarketPlaces { get; set; }
        /// <summary>
        /// Json.NET fills an IEnumerable&lt;int&gt; with a List&lt;int&gt;; an absent list stays
        /// null, so check it before enumerating.
        /// </summary>
        public IEnumerable<int> ListaEmpresaEstoque { get; set; }
        public bool IgnorarCodBarrasPrincipal { get ; set; }
        public string UrlImagens { get; set; }
        /// <summary>
        /// A short, so the value must fit between -32768 and 32767 when read.
        /// </summary>
        public short CodCondPagtoPadrao { get; set; }
        public int CodOperacao { get; set; }
        public string UrlApiIntegracaoIxvinia { get; set; }
        public string UsuarioApiIxvinia { get; set; }
        public string SenhaApiIxvinia { get; set; }
        public bool? ForcarAtualizacaoEntidade { get; set; }
        public string TipoEntidade { get; set; }
        public bool LancarFreteEmDespesas { get; set; }
        public IEnumerable<IConfigLanriZo.MarketPlace> MarketPlaces { get; set; }
    }

}
