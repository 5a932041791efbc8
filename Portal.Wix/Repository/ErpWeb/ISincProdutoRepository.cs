/*
 * Marks a product's pending sync rows with a flag, up to a cutoff date.
 */
namespace Portal.Wix.Repository.ErpWeb
{
    public interface ISincProdutoRepository
    {
        bool AtualizaSincProduto(int idProduto, bool atualizado, DateTime? dataCriacao);
    }
}
