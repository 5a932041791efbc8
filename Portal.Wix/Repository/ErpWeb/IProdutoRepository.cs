/*
 * Lists products that need an update, and stores the product's site reference.
 */
using Portal.Wix.Models.ErpWeb;

namespace Portal.Wix.Repository.ErpWeb
{
    public interface IProdutoRepository
    {
        Task<List<Produto>> GetProdutosPendentesAtualizacao();
        bool SetRefProdutoSite(Produto produto);
    }
}
