/*
 * One component of a product, as listed by GetListaComponentes: the component's product code, its
 * quantity and its cost value.
 */
namespace Portal.CommercePlus.Models.IXVINIA2003
{
    public class ComposicaoProduto
    {
        public int CodProdutoComposicao { get; set; }
        public decimal QuantComposicao { get; set; }
        public decimal ValorCustoComposicao { get; set; }
    }
}
