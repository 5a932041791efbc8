/*
 * Plain data holder for a product row, with numeric codes, text fields, cost and sale prices, and
 * two optional dates.
 */
using System;

namespace Portal.Obdador.Models.IXVINIA2003
{
    /// <summary>
    /// Produto pendente de sincronização com o seu anúncio na plataforma.
    /// </summary>
    public class Produto
    {
        public int Codigo { get; set; }
        public int CodAnuncio { get; set; }
        public string Descricao { get; set; }
        public string CodNCM { get; set; }
        public string Observacoes { get; set; }
        public decimal Custo { get; set; }
        public decimal PrecoVenda { get; set; }
        /// <summary>
        /// Both dates are nullable, so a row without a value maps to null rather than to a default
        /// date.
        /// </summary>
        public DateTime? DataCadastro { get; set; }
        public string RefProdutoSite { get; set; }
        public DateTime? DataCriacao { get; set; }
    }
}
