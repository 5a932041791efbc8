/*
 * Asynchronous store order sync, invoice sync and token retrieval, each returning an API result.
 */
using System.Threading.Tasks;

namespace Portal.TrayEcommerce.Services
{
    public interface IPedidoService
    {
        Task<RetornosApiIXVINIA> SincronizarPedidosTray();
        Task<RetornosApiIXVINIA> SincronizarNotas();
        Task<RetornosApiIXVINIA> GetToken();
    }
}
