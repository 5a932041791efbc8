/*
 * Splits a line's served quantity by lot code and location.
 */
namespace Portal.CommercePlus.Models.IXVINIA2003
{
    public class MovEstoqueAux
    {
        public string CodLote { get; set; }
        public string Localizacao { get; set; }
        public decimal QuantAtendida { get; set; }
    }
}
