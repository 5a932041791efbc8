/*
 * Carries one product to LanriZo: identity and ad, text, tax codes, prices with an optional
 * promotion, stock, dimensions, brand, group and line, images, variations and creation time.
 */
using System;
using System.Collections.Generic;

namespace Portal.LanriZo.Models.ErpWeb
{
    public class Produto
    {
        public int IdProduto { get; set; }
        public int IdAnuncio { get; set; }
        public int IdPlataforma { get; set; }
        public string RefProdutoSite { get; set; }
        public string Titulo { get; set; }
        public string Descricao { get; set; }
        public string DescricaoCurta { get; set; }
        public string NCM { get; set; }
        public string CEST { get; set; }
        public decimal PrecoVenda { get; set; }
        public decimal PrecoPromocao { get; set; }
        /// <summary>
        /// A marketplace price, kept apart from PrecoVenda.
        /// </summary>
        public decimal PrecoVendaMarketPlaces { get; set; }
        public DateTime? InicioPromocao { get; set; }
        public DateTime? FinalPromocao { get; set; }
        /// <summary>
        /// Stock is an int here, so it has no fractional quantities.
        /// </summary>
        public int QuantEstoque { get; set; }
        public string UrlVideo { get; set; }
        public string Garantia { get; set; }
        public decimal PrecoCusto { get; set; }
        public string NumFabricante { get; set; }
        public bool EhKit { get; set; }
        public string IdUniVenda { get; set; }
        public string CodBarras { get; set; }
        /// <summary>
        /// Product dimensions are ints, while the packaging dimensions below are decimals.
        /// </summary>
        public int Largura { get; set; }
        public int Comprimento { get; set; }
        public int Altura { get; set; }
        public decimal LarguraEmb { get; set; }
        public decimal ComprimentoEmb { get; set; }
        public decimal AlturaEmb { get; set; }
        public decimal PesoLiquido { get; set; }
        public string PalavrasChave { get; set; }
        public int IdMarca { get; set; }
        public string NomeMarca { get; set; }
        public int IdGrupo { get; set; }
        public string NomeGrupo { get; set; }
        /// <summary>
        /// The parent group is carried alongside the group itself.
        /// </summary>
        public int IdGrupoPai { get; set; }
        public string NomeGrupoPai { get; set; }
        public string IdLinha { get; set; }
        public string NomeLinha { get; set; }
        /// <summary>
        /// Image URLs and variations are sequences that may be null when not filled.
        /// </summary>
        public IEnumerable<string> UrlImagens { get; set; }
        public IEnumerable<Variacao> Variacoes { get; set; }
        /// <summary>
        /// Nullable creation time of the pending record.
        /// </summary>
        public DateTime? DataCriacao { get; set; }
    }
}
