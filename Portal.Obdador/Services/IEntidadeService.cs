/*
 * Two asynchronous sync runs, one for customers and one for suppliers, each returning a
 * ResultIntegracaoObdador.
 */
using IntegracaoB2B.Common.Models.PortalObdador;

namespace Portal.Obdador.Services
{
    public interface IEntidadeService
    {
        Task<ResultIntegracaoObdador> SincronizarClientes();
        Task<ResultIntegracaoObdador> SincronizarFornecedores();
    }
}
