/*
 * Product and stock sync entry points, each returning a ResultIntegracaoCommercePlus
 * asynchronously.
 */
using IntegracaoB2B.Common.Models.PortalCommercePlus;

namespace Portal.CommercePlus.Services
{
    public interface IProdutoService
    {
        Task<ResultIntegracaoCommercePlus> SincronizarProdutos();
        Task<ResultIntegracaoCommercePlus> SincronizarEstoque();
    }
}
