/*
 * Price and cost data for one product line, returned by GetLayoutItemPedidoDto for a product, a
 * sold quantity and a price list. It holds the sale value, four cost values, the IPI rate and
 * whether IPI applies on the sale, and kit and lot settings.
 */
namespace Portal.CommercePlus.Models.IXVINIA2003
{
    public class ItemPedidoDto
    {
        public int CodProduto { get; set; }
        public decimal Quantidade { get; set; }
        public decimal ValorVenda { get; set; }
        public int CodListaPreco { get; set; }
        public decimal ValorCustoFor { get; set; }
        public decimal ValorCustoMed { get; set; }
        public decimal ValorCustoUlt { get; set; }
        public decimal ValorCustoUltReal { get; set; }
        public decimal AliqIPI { get; set; }
        public bool IpiSobreVenda { get; set; }
        public bool EhKit { get; set; }
        public int TipoLote { get; set; }
        public bool FlagValidadeLote { get; set; }
    }
}
