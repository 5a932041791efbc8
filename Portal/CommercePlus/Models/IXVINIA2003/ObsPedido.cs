/*
 * One order note: its sequence, text, origin code and the FlagImpNota and FlagImpPedido integers.
 */
namespace Portal.CommercePlus.Models.IXVINIA2003
{
    public class ObsPedido
    {
        public int Sequencia { get; set; }
        public string Observacoes { get; set; }
        public int Origem { get; set; }
        public int FlagImpNota { get; set; }
        public int FlagImpPedido { get; set; }
    }
}
