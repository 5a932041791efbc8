using System.Collections.Generic;

namespace Portal.TrayEcommerce.Models.ClassesIntegracaoApiIXVINIA
{
    /// <summary>
    /// Order posted to the ERP web API (v1/faturamento/pedido/add), serialized with Json.NET as it
    /// is. Entidade goes along only when the customer is not yet in the ERP.
    /// </summary>
    public class PedidoIntegracaoDto
    {
        public int IdEmpresa { get; set; }
        public string IdEntidade { get; set; }
        public short IdCondPagto { get; set; }
        public int IdOperacao { get; set; }
        public int TipoPedido { get; set; }
        public decimal? ValorDescProdutos { get; set; }
        public decimal? ValorDescServicos { get; set; }
        public decimal? ValorFrete { get; set; }
        public decimal? ValorSeguro { get; set; }
        public decimal? ValorDespesas { get; set; }
        public decimal? ValorOutrasDespesas { get; set; }
        public string NumPedCliente { get; set; }
        public int? IdVendedorExterno { get; set; }
        public int? IdVendedorInterno { get; set; }
        public string CodOrigem { get; set; }
        public string Observacoes { get; set; }
        public List<PedidoIntegracaoItemDto> Itens { get; set; }
        public EntidadeIntegracaoDto Entidade { get; set; }
    }
}
