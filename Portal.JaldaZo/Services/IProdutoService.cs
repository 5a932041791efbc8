/*
 * Sends one product, or its stock, to JaldaZo and returns the API result.
 */
using Portal.JaldaZo.Models.Ixvinia2003;

namespace Portal.JaldaZo.Services
{
    public interface IProdutoService
    {
        Task<RetornoApiJaldaZo> SincronizarProduto(Produto produto);
        Task<RetornoApiJaldaZo> SincronizarEstoque(Produto produto);
        Task<RetornoApiJaldaZo> TesteJson(string json);
    }
}
