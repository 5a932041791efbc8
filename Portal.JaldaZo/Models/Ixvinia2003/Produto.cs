/*
 * Carries one product between the ERP side and JaldaZo. It holds identity, catalog text, stock,
 * tax codes, dimensions, prices with an optional promotion window, images, and the sync flag and
 * timestamp.
 */
using System;
using System.Collections.Generic;

namespace Portal.JaldaZo.Models.Ixvinia2003
{
    public class Produto
    {
        public int IdProduto { get; set; }
        public int IdAnuncio { get; set; }
        public int IdPlataforma { get; set; }
        public string RefProdutoSite { get; set; }
        public string Descricao { get; set; }
        public string DescricaoCompleta { get; set; }
        public string PalavrasChaves { get; set; }
        public string NumFabricante { get; set; }
        public int Disponibilidade { get; set; }
        public int Garantia { get; set; }
        public string CodMarca { get; set; }
        /// <summary>
        /// A loaded Marca object sits alongside the raw CodMarca key.
        /// </summary>
        public Marca Marca { get; set; }
        /// <summary>
        /// Lists of strings; either one can be null when not filled.
        /// </summary>
        public List<string> Similares { get; set; }
        public int CodGrupo { get; set; }
        public decimal QuantEstoque { get; set; }
        public decimal EstoqueMinimo { get; set; }
        public string CodigoBarras { get; set; }
        public string CodigoNCM { get; set; }
        public decimal PesoBruto { get; set; }
        public decimal PrecoVenda { get; set; }
        public decimal PrecoPromocional { get; set; }
        /// <summary>
        /// The promotion window dates are nullable, so a product can have no promotion.
        /// </summary>
        public DateTime? DataInicioPromocao { get; set; }
        public DateTime? DataTerminoPromocao { get; set; }
        public decimal Altura { get; set; }
        public decimal Largura { get; set; }
        public decimal Comprimento { get; set; }
        public string CategoriasSite { get; set; }
        public List<string> Imagens { get; set; }
        public string Aplicacao { get; set; }
        /// <summary>
        /// A decimal adjustment, kept separate from PrecoVenda.
        /// </summary>
        public decimal AjustePreco { get; set; }
        /// <summary>
        /// Set after a send to mark success for the sync record.
        /// </summary>
        public bool Atualizado { get; set; }
        /// <summary>
        /// Nullable creation time of the pending record.
        /// </summary>
        public DateTime? DataCriacao { get; set; }
    }
}
