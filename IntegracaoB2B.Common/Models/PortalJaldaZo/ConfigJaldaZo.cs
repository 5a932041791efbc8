/*
 * Settings section built by JsonInterfaceConverter when ConfiguracaoApi is read; unset numbers
 * read as 0 and unset flags as false.
 */
namespace IntegracaoB2B.Common.Models.PortalJaldaZo
{
    public class ConfigJaldaZo : IConfigJaldaZo
    {
        public string  DbConnectionString { get; set; }
        public int  IdEmpresa { get; set; }
        public int  IdPlataforma { get; set; }
        public string  UrlApiJaldaZo { get; set; }
        public string  TokenJaldaZo { get; set; }
        public string  UserEmailJaldaZo { get; set; }
        public int  PrecoSelecionado { get; set; }
        public bool  IgnorarCodBarrasPrincipal { get; set; }
        public IEnumerable<int>  ListaEmpresaEstoque { get; set; }
        /// <summary>
        /// Nullable, so an absent code reads as null rather than 0; IgnorarCodListaPromocao is a
        /// separate flag.
        /// </summary>
        public int?  CodListaPromocao { get; set; }
        public bool  IgnorarCodListaPromocao { get; set; }
        public bool  EnviarImagemProduto { get; set; }
        public string  UrlPublicaImagem { get; set; }
    }
}
