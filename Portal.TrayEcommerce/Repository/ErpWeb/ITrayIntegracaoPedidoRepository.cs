/*
 * Order link records: find one by store order id, insert one and get an int back, and mark billing
 * from an invoice.
 */
using Portal.TrayEcommerce.Models.ErpWeb;

namespace Portal.TrayEcommerce.Repository.ErpWeb
{
    public interface ITrayIntegracaoPedidoRepository
    {
        Cli_TrayIntegracaoPedido GetIntegracaoPedidoTray(string idPedidoTray);
        int IncluirIntegracaoPedido(Cli_TrayIntegracaoPedido integracaoPedido);
        bool SetarFaturamento(NotaFiscalEletronica nota);
    }
}
