/*
 * Product access for the store link: layouts, mapping a store id to an ERP id, and updating
 * listing and sync state.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Portal.TrayEcommerce.Models.ErpWeb;

namespace Portal.TrayEcommerce.Repository.ErpWeb
{
    public interface IProdutoRepository
    {
        Task<List<Produto>> GetLayoutProdutos();
        Produto GetLayoutProduto(int idProduto);
        /// <summary>
        /// Nullable, so null means no ERP product is linked to that store id.
        /// </summary>
        int? GetIdProdutoByIdTray(string idTray);
        bool AtualizarProdutoAnuncio(Produto produtoIxvinia);
        bool AtualizarSincProduto(Produto produtoIxvinia);
    }
}
