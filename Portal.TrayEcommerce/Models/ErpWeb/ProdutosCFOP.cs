/*
 * Pairs an ERP product id and its site id with an IdCFOP code.
 */
namespace Portal.TrayEcommerce.Models.ErpWeb
{
    public class ProdutosCFOP
    {
        public int IdProduto { get; set; }
        public string IdProdutoSite { get; set; }
        public string IdCFOP { get; set; }
    }
}
