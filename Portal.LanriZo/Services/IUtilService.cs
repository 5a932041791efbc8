/*
 * HTTP helpers and lookups that the LanriZo services call. Most calls wrap the reply in
 * RetornoApiLanriZo. Token and new-order calls use RetornosApiIXVINIA instead, and integrations
 * come back as a typed list.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Portal.LanriZo.Models.LanriZo;

namespace Portal.LanriZo.Services
{
    public interface IUtilService
    {
        Task<RetornoApiLanriZo> GetAsync(string url);
        Task<RetornosApiIXVINIA> GetToken(string url);
        /// <summary>
        /// The flag controls whether authorization is sent with the POST.
        /// </summary>
        Task<RetornoApiLanriZo> PostAsync(string url, string postString, bool envia_autorizacao);
        /// <summary>
        /// This overload takes no authorization flag and returns a plain string rather than a
        /// RetornoApiLanriZo.
        /// </summary>
        Task<string> PostAsync(string url, string postString);
        Task<RetornoApiLanriZo> PostAsyncBody(string url, string postString);
        Task<RetornosApiIXVINIA> PostPedidoNovo(string url, string postString, string tabela, string token);
        Task<RetornoApiLanriZo> PutAsync(string url, string postString);
        Task<List<IntegracaoDTO>> GetIntegracoes();
        Task<RetornoApiLanriZo> GetCategorias(int integracao_id, int plataforma_id);
        Task<RetornoApiLanriZo> PostMarketPlaces(string url, string postString);
    }
}
