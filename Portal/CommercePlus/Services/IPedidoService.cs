/*
 * Order sync entry points: SincronizarNotas and SincronizarPedidos by page, orders read from
 * files, and a paged status change that exports NFe XML. Each returns a
 * ResultIntegracaoCommercePlus.
 */
using IntegracaoB2B.Common.Models.PortalCommercePlus;

namespace Portal.CommercePlus.Services
{
    public interface IPedidoService
    {
        Task<ResultIntegracaoCommercePlus> SincronizarNotas(int pagina);
        Task<ResultIntegracaoCommercePlus> SincronizarPedidos(int pagina);
        ResultIntegracaoCommercePlus SincronizarPedidosDeArquivos();
        Task<ResultIntegracaoCommercePlus> AlterarStatusFaturadoExportaXmlNFe(int pagina);
    }
}
