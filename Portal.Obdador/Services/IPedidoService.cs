/*
 * Builds an order in the ERP from a dynamic JSON payload and returns a dynamic result.
 */
namespace Portal.Obdador.Services
{
    public interface IPedidoService
    {
        Task<dynamic> GerarPedidoIxvinia(dynamic jsonPedido);
    }
}
