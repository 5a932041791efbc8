/*
 * A product as read for the site: ERP code, listing code and site reference, descriptions, brand,
 * nullable weight and dimensions, categories, warranty, NCM, prices, stock, barcode, maker number,
 * creation date and image URLs. The nullable fields let a product lack those values, and
 * UrlsImagem has no initializer, so it is null unless set.
 */
namespace Portal.CommercePlus.Models.IXVINIA2003
{
    public class Produto
    {
        public int Codigo { get; set; }
        public int CodAnuncio { get; set; }
        public string RefProdutoSite { get; set; }
        public string Descricao { get; set; }
        public string NomeDaMarca { get; set; }
        public string DescricaoDetalhada { get; set; }
        public decimal? Peso { get; set; }
        public decimal? Altura { get; set; }
        public decimal? Comprimento { get; set; }
        public decimal? Largura { get; set; }
        public string Categorias { get; set; }
        public int? Garantia { get; set; }
        public string NCM { get; set; }
        public decimal? PrecoVenda { get; set; }
        public decimal? PrecoPromocao { get; set; }
        public int QuantEstoque { get; set; }
        public string CodigoBarras { get; set; }
        public string NumFabricante { get; set; }
        public DateTime? DataCriacao { get; set; }
        public List<string> UrlsImagem { get; set; }
    }
}
