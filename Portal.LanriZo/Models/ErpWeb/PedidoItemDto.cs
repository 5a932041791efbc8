/*
 * One order line: product, quantity, gross value and discount percent.
 */
namespace Portal.LanriZo.Models.ErpWeb
{
    public class PedidoItemDto
    {
        public int IdProduto { get; set; }
        public decimal QuantPedida { get; set; }
        public decimal ValorBruto { get; set; }
        public decimal PercDesconto { get; set; }
    }
}
