/*
 * An order to be created in the ERP: header codes, discount and freight totals, source references
 * and items.
 */
using System.Collections.Generic;

namespace Portal.LanriZo.Models.ErpWeb
{
    public class PedidoDTO
    {
        public int IdEmpresa { get; set; }
        /// <summary>
        /// The entity is given both as an id string and as a full EntidadeDto.
        /// </summary>
        public string IdEntidade { get; set; }
        public EntidadeDto Entidade { get; set; }
        public short IdCondPagto { get; set; }
        public int IdOperacao { get; set; }
        public int TipoPedido { get; set; }
        public decimal ValorDescProdutos { get; set; }
        public decimal ValorDescServicos { get; set; }
        public decimal ValorFrete { get; set; }
        public decimal ValorSeguro { get; set; }
        public decimal ValorDespesas { get; set; }
        public decimal ValorOutrasDespesas { get; set; }
        public string NumPedCliente { get; set; }
        /// <summary>
        /// The source order code, kept as text.
        /// </summary>
        public string CodOrigem { get; set; }
        public string Observacoes { get; set; }
        /// <summary>
        /// A list of PedidoItemDto lines.
        /// </summary>
        public List<PedidoItemDto> Itens { get; set; }
    }
}
