/*
 * Runs the PRITAVIK integration and calculates taxes from a dynamic request.
 */
using IntegracaoB2B.Common.Models.PortalVelmeNix;
using System.Threading.Tasks;

namespace Portal.VelmeNix.Services
{
    public interface IProdutoService
    {
        Task<ResultIntegracaoPRITAVIK> ProcessarIntegracaoPRITAVIK();
        /// <summary>
        /// Synchronous and untyped on both sides, so request field names are checked only at run
        /// time.
        /// </summary>
        object CalcularImpostos(dynamic objRequest);
    }
}
