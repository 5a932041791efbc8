/*
 * Lists invoices that are pending sync and records each one's sync flag.
 */
using System.Collections.Generic;
using Portal.TrayEcommerce.Models.ErpWeb;

namespace Portal.TrayEcommerce.Repository.ErpWeb
{
    public interface INotaFiscalEletronicaRepository
    {
        List<NotaFiscalEletronica> GetNotasPendentesSincronizacao();
        /// <summary>
        /// The flag is passed in, so the same call can mark a note as synced or as not synced.
        /// </summary>
        bool AtualizaSincNotaFiscal(NotaFiscalEletronica nota, bool flagAtualizado);
    }
}
