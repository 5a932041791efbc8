/*
 * Product operations for the platform. Stock can be sent from an integration id with a prepared
 * body or from a Produto; integration, category and marketplace steps return nothing.
 */
using System.Threading.Tasks;
using Portal.LanriZo.Models.ErpWeb;

namespace Portal.LanriZo.Services
{
    public interface IProdutoService
    {
        Task<RetornoApiLanriZo> SincronizarEstoque(int integracaoId, string postString);
        Task<RetornoApiLanriZo> SincronizarEstoque(Produto produto);
        Task<RetornoApiLanriZo> SincronizarProduto(Produto produto);
        void GetIntegracoes();
        void GetCategorias();
        void ProcessarMarketPlaces(Produto produto);
    }
}
