/*
 * HTTP helpers for the store API. Each one takes the table name, used for logging, and returns an
 * API result. The class also has a CEP address lookup and a token call.
 */
using System.Threading.Tasks;
using Portal.TrayEcommerce.Models.ErpWeb;

namespace Portal.TrayEcommerce.Services
{
    public interface IUtilService
    {
        Task<RetornosApiIXVINIA> PutAsync(string url, string postString, string tabela);
        Task<RetornosApiIXVINIA> PostAsync(string url, string postString, string tabela);
        Task<RetornosApiIXVINIA> PostPedidoNovo(string url, string postString, string tabela, string token);
        Task<RetornosApiIXVINIA> GetAsync(string url, string tabela);
        /// <summary>
        /// Returns a typed address object instead of the general API result.
        /// </summary>
        Task<EnderecoCepCorreios> GetEnderecoAsync(string cep);
        Task<RetornosApiIXVINIA> GetToken(string url);
    }
}
