/*
 * Reads invoices pending sync and maps dynamic rows to NotaFiscalDTO.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Portal.LanriZo.Models.ErpWeb;

namespace Portal.LanriZo.Repository
{
    public interface INotaFiscalRepository
    {
        Task<List<NotaFiscalDTO>> GetNotasFiscaisPendentesSincronizacao();
        /// <summary>
        /// Maps dynamic query rows into NotaFiscalDTO objects.
        /// </summary>
        List<NotaFiscalDTO> GerarLayout(IEnumerable<dynamic> lista);
    }
}
