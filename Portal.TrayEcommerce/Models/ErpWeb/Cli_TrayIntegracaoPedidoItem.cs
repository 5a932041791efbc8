namespace Portal.TrayEcommerce.Models.ErpWeb
{
    /// <summary>
    /// IdRegistroPedido points to Cli_TrayIntegracaoPedido.IdRegistro. IdProduto is saved in the
    /// column IdProdutoIXVINIA.
    /// </summary>
    public class Cli_TrayIntegracaoPedidoItem
    {
        public int IdRegistroItem { get; set; }
        public int IdRegistroPedido { get; set; }
        public int IdProduto { get; set; }
        public string IdProdutoSite { get; set; }
        /// <summary>
        /// Quantity is decimal, so fractional amounts are kept.
        /// </summary>
        public decimal Quantidade { get; set; }
        public decimal ValorUnitario { get; set; }
        public decimal ValorTotal { get; set; }
    }
}
