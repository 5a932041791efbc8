/*
 * Product data access: pending products, updating the listing and sync flags (one product or all),
 * stock lookup and item data for an operation.
 */
using Portal.Obdador.Models.IXVINIA2003;

namespace Portal.Obdador.Repository.IXVINIA2003
{
    public interface IProdutoRepository
    {
        Task<List<Produto>> GetProdutosPendentes();
        void AtualizarAnuncio(Produto produto);
        void AtualizarSincProduto(Produto produto);
        void AtualizarSincProdutoTodos();
        /// <summary>
        /// Returns dynamic, so the stock fields are resolved only at run time.
        /// </summary>
        Task<dynamic> GetEstoqueProduto(int codProduto);
        /// <summary>
        /// The result depends on the operation code as well as the product.
        /// </summary>
        ItemPedidoDto GetProduto(int codProduto, int codOperacao);
    }
}
