/*
 * Marks invoices in the invoice sync table as updated.
 */
using System;

namespace Portal.LanriZo.Repository
{
    public interface ISincNotaFiscalRepository
    {
        void AtualizarSincNotaFiscal(int idNotaFiscal, DateTime dataCriacao, bool flagAtualizado);
        void AtualizarSincNotaFiscalNaoVinculada();
    }
}
