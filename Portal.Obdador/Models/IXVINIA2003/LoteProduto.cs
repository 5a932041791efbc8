/*
 * Describes one stock lot of a product and its quantities.
 */
using System;

namespace Portal.Obdador.Models.IXVINIA2003
{
    /// <summary>
    /// Lote do produto com a quantidade disponível para venda.
    /// </summary>
    public class LoteProduto
    {
        public string CodLote { get; set; }
        public string Localizacao { get; set; }
        /// <summary>
        /// This is the only quantity that is not nullable, so it reads as zero when never set; the
        /// other quantities stay null.
        /// </summary>
        public decimal QuantDisponivel { get; set; }
        public decimal? QuantEstoque { get; set; }
        public decimal? QuantReservada { get; set; }
        public decimal? QuantReservadoEnt { get; set; }
        public decimal? QuantBloqueada { get; set; }
        public DateTime? DataValidade { get; set; }
        public string Observacao { get; set; }
        public decimal? QuantMinima { get; set; }
        public int? Prioridade { get; set; }
        public int? TipoLote { get; set; }
        public int? FlagLoteUnitario { get; set; }
        public int? FlagBloqVenda { get; set; }
    }
}
