/*
 * One entry of an order's ListaVenctos: order code, bank, Parcela number, Vencimento date and
 * Valor.
 */
namespace Portal.CommercePlus.Models.IXVINIA2003
{
    public class VencPedido
    {
        public int CodPedido { get; set; }
        public int CodBanco { get; set; }
        public int Parcela { get; set; }
        public DateTime Vencimento { get; set; }
        public decimal Valor { get; set; }
    }
}
