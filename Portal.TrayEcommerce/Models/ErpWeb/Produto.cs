/*
 * Product record with stock, prices, costs, weights, images and dimensions. IdProduto is a decimal
 * here, while other models use int for product ids, so values must be converted when moving
 * between them. Stock, prices, weights and costs are nullable and may be absent, but Altura,
 * Largura and Comprimento are plain decimals that read 0 when not set. UrlImagem and UrlImagem2
 * hold up to two image addresses.
 */
using System;

namespace Portal.TrayEcommerce.Models.ErpWeb
{
    public class Produto
    {
        public int IdProdutoAnuncio { get; set; }
        public decimal IdProduto { get; set; }
        public string Descricao { get; set; }
        public string NumFabricante { get; set; }
        public string NomeMarca { get; set; }
        public string CodigoNCM { get; set; }
        public string IdUnidadeVenda { get; set; }
        public decimal? PesoLiquido { get; set; }
        public decimal? PesoBruto { get; set; }
        public string CodigoBarras { get; set; }
        public int? QuantEstoque { get; set; }
        public decimal? PrecoVendaAtualizado { get; set; }
        public bool FlagPromocao { get; set; }
        public string DescricaoDetalhada { get; set; }
        public string UrlImagem { get; set; }
        public string UrlImagem2 { get; set; }
        public decimal? CustoLiquido { get; set; }
        public decimal? CustoMedio { get; set; }
        public decimal? CustoUltCompra { get; set; }
        public string RefSiteIntegracao { get; set; }
        public DateTime? DataCriacao { get; set; }
        public string Aplicacao { get; set; }
        public string Complemento { get; set; }
        public string NumOriginal { get; set; }
        public decimal Altura { get; set; }
        public decimal Largura { get; set; }
        public decimal Comprimento { get; set; }
    }
}
