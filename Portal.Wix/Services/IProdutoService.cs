/*
 * Reads site products, updates a price and reports success, and adds a product, which returns the
 * product.
 */
using IntegracaoB2B.Common.Models.PortalWix;
using Portal.Wix.Models.ErpWeb;

namespace Portal.Wix.Services
{
    public interface IProdutoService
    {
        Task<ResultIntegracaoWix> GetProdutosSite();
        Task<bool> AtualizarPreco(Produto produto);
        Task<Produto> IncluirProduto(Produto produto);
    }
}
