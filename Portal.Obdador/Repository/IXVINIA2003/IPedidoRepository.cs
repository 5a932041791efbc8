/*
 * Stores an order and returns an int, and lists the lots of a product.
 */
using Portal.Obdador.Models.IXVINIA2003;

namespace Portal.Obdador.Repository.IXVINIA2003
{
    public interface IPedidoRepository
    {
        int GravarPedido(Pedido pedido);
        /// <summary>
        /// The return type is nullable, so callers must handle null as well as an empty list.
        /// </summary>
        List<LoteProduto>? GetLotesProduto(ItemPedidoDto produto);
    }
}
