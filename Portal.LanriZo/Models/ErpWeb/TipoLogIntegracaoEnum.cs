/*
 * Kinds of log entry, with Pedido as 0 and NotaFiscal as 1. SincNotaFiscalRepository casts Pedido
 * to int for its query.
 */
namespace Portal.LanriZo.Models.ErpWeb
{
    public enum TipoLogIntegracaoEnum
    {
        Pedido,
        NotaFiscal
    }
}
