/*
 * Runs the product sync asynchronously and reads a product's stock synchronously as dynamic data.
 */
using IntegracaoB2B.Common.Models.PortalObdador;

namespace Portal.Obdador.Services
{
    public interface IProdutoService
    {
        Task<ResultIntegracaoObdador> SincronizarProdutos();
        dynamic ObterEstoqueProduto(int codProduto);
    }
}
