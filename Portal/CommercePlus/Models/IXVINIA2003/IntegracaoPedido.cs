/*
 * Tracks one site order brought into the ERP: the platform and origin order number, the company
 * and code of the order generated from it, totals, payment and tracking codes, the raw JSON and
 * its items. GetLayoutIntegracaoPedido finds one by origin id, and TratarPedido treats any
 * non-null result as an order already imported.
 */
namespace Portal.CommercePlus.Models.IXVINIA2003
{
    public class IntegracaoPedido
    {
        public int IdRegistro { get; set; }
        public short CodPlataforma { get; set; }
        public string NumeroPedidoOrigem { get; set; }
        public DateTime? DataColeta { get; set; }
        public int EmpresaPedidoGerado { get; set; }
        public int CodPedidoGerado { get; set; }
        public decimal TotalProduto { get; set; }
        public decimal ValorFrete { get; set; }
        public decimal TotalPedido { get; set; }
        public string Observacoes { get; set; }
        public int NumeroItens { get; set; }
        public string JsonPedido { get; set; }
        public string CodCondPagto { get; set; }
        public int CodControle { get; set; }
        public string CodRastreio { get; set; }
        public decimal ValorDesconto { get; set; }
        public string ArquivoJson { get; set; }
        /// <summary>
        /// Starts as an empty list, so items can be added without a null check, unlike
        /// MovEstoque.EstoqueAux.
        /// </summary>
        public List<IntegracaoPedidoItem> ItensPedido { get; set; } = new List<IntegracaoPedidoItem>();
    }
}
