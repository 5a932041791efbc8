/*
 * Asynchronous order operations. Getting a token returns the API result shape; the sync and
 * processing steps each report a ResultLanriZo.
 */
using System.Threading.Tasks;
using IntegracaoB2B.Common.Models.PortalLanriZo;

namespace Portal.LanriZo.Services
{
    public interface IPedidoService
    {
        Task<RetornosApiIXVINIA> GetToken();
        Task<ResultLanriZo> SincronizarNotas();
        Task<ResultLanriZo> SincronizarPedidos();
        Task<ResultLanriZo> ProcessarPedidosAsync();
    }
}
