/*
 * One order line as written with an order: stock company, product, movement dates, order codes,
 * ordered quantity, gross and total values and a sequence text. It also carries the price list,
 * the same four cost values and IPI fields as ItemPedidoDto, and per-lot splits. Pedido.ListaItens
 * holds these, and PostLayoutItensPedido returns a list of them.
 */
namespace Portal.CommercePlus.Models.IXVINIA2003
{
    public class MovEstoque
    {
        public int NumLancamento { get; set; }
        public int EmpresaEstoque { get; set; }
        public int CodProduto { get; set; }
        public DateTime DataMovimento { get; set; }
        public DateTime DataMovimentoEstoque { get; set; }
        public int CodPedido { get; set; }
        public string NumPedidoCliente { get; set; }
        public decimal QuantPedida { get; set; }
        public decimal ValorBruto { get; set; }
        public decimal ValorTotal { get; set; }
        public string NumSeqItem { get; set; }
        public int CodListaPreco { get; set; }
        public decimal ValorCustoFor { get; set; }
        public decimal ValorCustoMed { get; set; }
        public decimal ValorCustoUlt { get; set; }
        public decimal ValorCustoUltReal { get; set; }
        public decimal AliqIPI { get; set; }
        public bool IpiSobreVenda { get; set; }
        /// <summary>
        /// Unlike Pedido's item list, EstoqueAux has no initializer and stays null until assigned,
        /// so code reading it must check for null first.
        /// </summary>
        public List<MovEstoqueAux> EstoqueAux { get; set; }
    }
}
