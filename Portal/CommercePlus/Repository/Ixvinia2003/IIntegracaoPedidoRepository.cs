/*
 * Looks up an integrated order by its origin order id, and saves one while returning an int.
 */
using Portal.CommercePlus.Models.IXVINIA2003;

namespace Portal.CommercePlus.Repository.Ixvinia2003
{
    public interface IIntegracaoPedidoRepository
    {
        IntegracaoPedido GetLayoutIntegracaoPedido(string idPedidoOrigem);
        int Salvar(IntegracaoPedido integracaoPedido);
    }
}
