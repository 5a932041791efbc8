/*
 * Company data, including the stock company that the sync update filters by.
 */
namespace Portal.Wix.Models.ErpWeb
{
    public class Empresa
    {
        public int IdEmpresa { get; set; }
        public string Nome { get; set; }
        public string ChaveIdentificacao { get; set; }
        /// <summary>
        /// Nullable. SincProdutoRepository reads this column through a subquery, and when it is
        /// null no stock rows match.
        /// </summary>
        public int? IdEmpresaEstoque { get; set; }
    }
}
