/*
 * ERP product data used by the VelmeNix integration.
 */
using System;

namespace Portal.VelmeNix.Models.Ixvinia2003
{
    public class Produto
    {
        public int IdProduto { get; set; }
        public string CodAnuncio { get; set; }
        public string Descricao { get; set; }
        public string NumFabricante { get; set; }
        public string NomeMarca { get; set; }
        /// <summary>
        /// An int, so fractional stock quantities cannot be held here.
        /// </summary>
        public int? QuantEstoque { get; set; }
        public DateTime? DataCriacao { get; set; }
        public string NumOriginal { get; set; }
        /// <summary>
        /// IdSite and IdEstoque hold the remote ids as text; they are empty until the product has
        /// been sent.
        /// </summary>
        public string IdSite { get; set; }
        public string IdEstoque { get; set; }
        public decimal? PrecoVenda { get; set; }
        /// <summary>
        /// Atualizado and DataCriacao are the values passed to AtualizarSincProduto to mark a sync.
        /// </summary>
        public bool Atualizado { get; set; }
    }
}
