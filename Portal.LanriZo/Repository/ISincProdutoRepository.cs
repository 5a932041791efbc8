/*
 * Records product and stock sync results.
 */
using Portal.LanriZo.Models.ErpWeb;

namespace Portal.LanriZo.Repository
{
    public interface ISincProdutoRepository
    {
        void AtualizarSincProduto(SincProduto sincProduto);
        void AtualizarSincEstoque(SincProduto sincProduto);
    }
}
