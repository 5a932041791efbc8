/*
 * An order as written to the ERP: header codes for company, entity, operation, carrier, payment
 * terms, sellers, bank and department, money values for freight, discount and expenses, and three
 * child lists for stock lines, due dates and notes. TipoPedido has a private setter, so it reads
 * as the enum's default member, Pedido, until SetTipoPedido is called; Cotacao or Pendencia can
 * only come from that call.
 */
namespace Portal.CommercePlus.Models.IXVINIA2003
{
    public class Pedido
    {
        public enum TipoPedidoEnum
        {
            Pedido,
            Cotacao,
            Pendencia
        }

        public int Empresa { get; set; }
        public int CodPedido { get; set; }
        public TipoPedidoEnum TipoPedido { get; private set; }
        public DateTime DataMovimento { get; set; }
        public int CodEntidade { get; set; }
        public int CodOperacao { get; set; }
        public string CodTransp { get; set; }
        public string CodCondPagto { get; set; }
        public int CodVendedorInterno { get; set; }
        public int CodVendedorExterno { get; set; }
        public int CodStatusPed { get; set; }
        public int TipoModFrete { get; set; }
        public string NumPedidoCliente { get; set; }
        public int CodBanco { get; set; }
        public string Observacoes { get; set; }
        public decimal ValorFrete { get; set; }
        public decimal ValorDesconto { get; set; }
        public decimal ValorDespesas { get; set; }
        public decimal ValorFreteTransp { get; set; }
        public string CodDepartamento { get; set; }
        public bool FlagBloMargem { get; set; }
        public int IndDestinoOperacao { get; set; }
        public int IndPresenca { get; set; }
        public List<MovEstoque> ListaItens { get; set; } = new List<MovEstoque>();
        public List<VencPedido> ListaVenctos { get; set; } = new List<VencPedido>();
        /// <summary>
        /// Unlike ListaItens and ListaVenctos, ListaObservacoes is not initialized and stays null
        /// until something assigns it, so adding a note needs a list assigned first.
        /// </summary>
        public List<ObsPedido> ListaObservacoes { get; set; }

        public void SetTipoPedido(TipoPedidoEnum tipoPedido)
        {
            TipoPedido = tipoPedido;
        }
    }
}
