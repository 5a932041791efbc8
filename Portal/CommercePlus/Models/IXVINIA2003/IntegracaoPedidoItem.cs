/*
 * One item of an integrated order, linking the site's product id, a string, to the ERP's integer
 * product id, with quantity, unit value and total value.
 */
namespace Portal.CommercePlus.Models.IXVINIA2003
{
    public class IntegracaoPedidoItem
    {
        public int IdRegistroItem { get; set; }
        public int IdRegistroPedido { get; set; }
        public int IdProdutoIxvinia { get; set; }
        public string IdProdutoSite { get; set; }
        public decimal Quantidade { get; set; }
        public decimal ValorUnitario { get; set; }
        public decimal ValorTotal { get; set; }
    }
}
