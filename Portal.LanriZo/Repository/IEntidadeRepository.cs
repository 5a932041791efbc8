/*
 * Looks up an entity by CNPJ and lists the orders still pending sync.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Portal.LanriZo.Models.ErpWeb;

namespace Portal.LanriZo.Repository
{
    public interface IEntidadeRepository
    {
        /// <summary>
        /// Returns a string, not an EntidadeDto.
        /// </summary>
        string GetEntidadeDtoPorCnpj(string numCnpj);
        Task<List<PedidosPendentesDTO>> GetPedidosPendentesSincronizacao();
    }
}
