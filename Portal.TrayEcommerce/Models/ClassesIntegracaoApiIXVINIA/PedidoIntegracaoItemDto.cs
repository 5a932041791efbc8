/*
 * One order item sent to the IXVINIA API.
 */
namespace Portal.TrayEcommerce.Models.ClassesIntegracaoApiIXVINIA
{
    public class PedidoIntegracaoItemDto
    {
        /// <summary>
        /// Nullable, so an item with no matching ERP product can still be represented.
        /// </summary>
        public int? IdProduto { get; set; }
        public decimal QuantPedida { get; set; }
        public decimal ValorBruto { get; set; }
        public decimal PercDesconto { get; set; }
    }
}
