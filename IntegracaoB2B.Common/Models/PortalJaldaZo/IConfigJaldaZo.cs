/*
 * Holds the JaldaZo settings contract: database, API URL and credentials, price and stock sources,
 * promotion list and image publishing options.
 */
namespace IntegracaoB2B.Common.Models.PortalJaldaZo
{
    public interface IConfigJaldaZo
    {
        string DbConnectionString { get; set; }
        int IdEmpresa { get; set; }
        int IdPlataforma { get; set; }
        string UrlApiJaldaZo { get; set; }
        string TokenJaldaZo { get; set; }
        string UserEmailJaldaZo { get; set; }
        int PrecoSelecionado { get; set; }
        bool IgnorarCodBarrasPrincipal { get; set; }
        IEnumerable<int> ListaEmpresaEstoque { get; set; }
        /// <summary>
        /// This is nullable, and it sits alongside IgnorarCodListaPromocao as a separate switch.
        /// </summary>
        int? CodListaPromocao { get; set; }
        bool IgnorarCodListaPromocao { get; set; }
        bool EnviarImagemProduto { get; set; }
        string UrlPublicaImagem { get; set; }
    }
}
