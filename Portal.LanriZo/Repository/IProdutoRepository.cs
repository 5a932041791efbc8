/*
 * Lists products and stock pending sync and records the ad result.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Portal.LanriZo.Models.ErpWeb;

namespace Portal.LanriZo.Repository
{
    public interface IProdutoRepository
    {
        Task<List<Produto>> GetProdutosEstoquePendentesSincronizacao();
        Task<List<Produto>> GetProdutosPendentesSincronizacao();
        void AtualizarAnuncio(Produto produto);
    }
}
