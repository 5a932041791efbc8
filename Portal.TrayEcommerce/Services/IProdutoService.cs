/*
 * Product flow between the store and the ERP. It reads store products page by page and the ERP's
 * pending products. It then processes a product and its images, and checks store-side changes.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Portal.TrayEcommerce.Models.ClassesTray;
using Portal.TrayEcommerce.Models.ErpWeb;

namespace Portal.TrayEcommerce.Services
{
    public interface IProdutoService
    {
        /// <summary>
        /// The caller supplies the page number and loops until a page comes back empty.
        /// </summary>
        Task<List<ProductObj>> GetListaProdutos(int pagina);
        Task<List<Produto>> GetListaProdutosIxvinia();
        Task<RetornosApiIXVINIA> ChecarAtualizacaoOrigemTray(ProductObj produtoTray);
        Task<RetornosApiIXVINIA> ProcessarProdutoIxvinia(Produto produtoIxvinia);
        Task<RetornosApiIXVINIA> ProcessarImagensProduto(Produto produtoIxvinia);
        /// <summary>
        /// Synchronous, unlike the other members, and reports success as a bool.
        /// </summary>
        bool SetarIdSiteProduto(Produto produtoIxvinia);
    }
}
