/*
 * ERP product as exchanged with Wix.
 */
namespace Portal.Wix.Models.ErpWeb
{
    public class Produto
    {
        public int IdProduto { get; set; }
        public int IdAnuncio { get; set; }
        public int IdPlataforma { get; set; }
        public string Titulo { get; set; }
        public string Descricao { get; set; }
        public decimal PesoBruto { get; set; }
        public decimal PrecoVenda { get; set; }
        public decimal CustoLiquido { get; set; }
        public string NomeMarca { get; set; }
        public decimal? QuantEstoque { get; set; }
        public string UnidadeVenda { get; set; }
        /// <summary>
        /// RefProdutoSite is written back by IProdutoRepository.SetRefProdutoSite.
        /// </summary>
        public string RefProdutoSite { get; set; }
        public string PalavrasChave { get; set; }
        /// <summary>
        /// Atualizado and DataCriacao are what AtualizaSincProduto receives. DataCriacao is the
        /// cutoff that limits which pending rows get marked.
        /// </summary>
        public bool Atualizado { get; set; }
        public DateTime? DataCriacao { get; set; }
        public string NumFabricante { get; set; }
        public string NumOriginal { get; set; }
        public string Complemento { get; set; }
    }
}
