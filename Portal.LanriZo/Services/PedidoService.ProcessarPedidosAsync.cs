/*
 * Collects pending orders from the LanriZo V2 API across every integration and passes them to
 * ProcessarPedidos. It first obtains a token. It then requests the order list for each integration
 * over a window from midnight three days ago to 23:59:59 today. The records are merged into one
 * list with no repeated integration/order pair. A token failure, an empty list or an exception
 * each ends the run with its own result, and exceptions are also written to the integration log as
 * an order entry.
 */
using Dapper;
using Newtonsoft.Json;
using Portal.LanriZo.Models;
using Portal.LanriZo.Services;
using IntegracaoB2B.Common.Helpers;
using IntegracaoB2B.Common.Models.PortalLanriZo;
using IntegracaoB2B.Common.Services;
using Newtonsoft.Json.Linq;
using Portal.LanriZo.Models.ErpWeb;
using Portal.LanriZo.Models.LanriZo;
using System.Dynamic;


namespace Portal.LanriZo.Services
{
    public partial class PedidoService : IPedidoService
    {      
        public async Task<ResultLanriZo> ProcessarPedidosAsync()
        {
            // Example: run on the 10th, the window is the 7th 00:00:00 through the 10th 23:59:59.
            DateTime dataIni = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0).AddDays(-3);
            DateTime dataFin = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 23, 59, 59);

            ResultLanriZo resultReceb = new ResultLanriZo()
            {
                ExisteProximaPagina = false,
                MensagemRetorno = string.Empty,
                QuantidadeRegistros = 0,
                Sucesso = false,
                TotalAtualizados = 0
            };

            var integracoes = await utilService.GetIntegracoes();
            // Only null is handled here; an empty list skips the loop and ends in the "no orders
            // found" result.
            if (integracoes == null)
            {
                resultReceb.Sucesso = false;
                resultReceb.MensagemRetorno = "Nenhuma plataforma de integração encontrada!";
                return resultReceb;
            }

            List<PedidosPendentesPorIntegracao> PedidosPendentes = new List<PedidosPendentesPorIntegracao>();
            
            string jsonRetorno = string.Empty;

            var logIntegracaoLanriZo = new Cli_LogIntegracaoLanriZo { Id = 0, TipoIntegracao = Models.ErpWeb.TipoIntegracaoEnum.Pedido };
                        
            try
            {
                var retornoToken = await GetToken();
                if (!retornoToken.Sucesso)
                {
                    // Messages are joined with a trailing ", ", and Sucesso stays false from the
                    // initializer.
                    foreach (var item in retornoToken.Mensagens)
                        resultReceb.MensagemRetorno += item + ", ";

                    return resultReceb;
                }
                // The token taken from IdSite and the cleared MensagensRetorno are class state,
                // set before any API call in this run.
                _accessTokenApiIxvinia = retornoToken.IdSite;
                MensagensRetorno = new List<string>();

                string di = dataIni.ToString("yyyy-MM-dd HH:mm:ss");
                string df = dataFin.ToString("yyyy-MM-dd HH:mm:ss");
                string url = $"{configLanriZo.UrlApiLanriZoV2 }/pedidos/lista?dataIni={di}&dataFim={df}";

                foreach (var integracao in integracoes)
                {
                    // Each integration reuses the same date window and adds only its own id as a
                    // query parameter.
                    var urlIntegracao = url + $"&integracao={integracao.integracao_id}";
                    var retornoApiLanriZo = await utilService.GetAsync(urlIntegracao);
                    // A failed call for one integration is skipped and the loop goes on to the
                    // next.
                    if (retornoApiLanriZo.Sucesso)
                    {
                        var result = JsonConvert.DeserializeObject<ExpandoObject>(retornoApiLanriZo.JsonRetorno);
                        // If the JSON lacks quantidade or registros, the dynamic access throws and
                        // the catch below handles it.
                        if((result as dynamic).quantidade > 0)
                        {
                            for (int i = 0; i < (result as dynamic).registros.Count; i++)
                            {
                                // An order already listed under the same integration id is not
                                // added twice.
                                if (PedidosPendentes.FindIndex(m => m.IntegracaoId == (result as dynamic).registros[i].integracao_id && m.PedidoId == (result as dynamic).registros[i].pedido_id) == -1)
                                {
                                    // The integration id is cast to int because Newtonsoft reads
                                    // JSON integers into an ExpandoObject as long.
                                    PedidosPendentes.Add(new PedidosPendentesPorIntegracao() { IntegracaoId = (int)(result as dynamic).registros[i].integracao_id, PedidoId = (result as dynamic).registros[i].pedido_id });
                                }
                            }
                        }
                    }
                }

                
                if (PedidosPendentes == null || PedidosPendentes.Count == 0)
                {
                    resultReceb.MensagemRetorno = "Nenhum pedido encontrado para processamento";
                    resultReceb.Sucesso = true;
                    return resultReceb;
                }

                // ProcessarPedidos is called synchronously and its result is returned as this
                // method's result.
                return ProcessarPedidos(PedidosPendentes);

            }
            catch (Exception ex)
            {
                resultReceb.MensagemRetorno = ex.Message;
                resultReceb.Sucesso = false;
                // The log entry has no sent or generated ids, only the error message and the
                // received JSON.
                logIntegracaoLanriZo.DataLog = DateTime.Now;
                logIntegracaoLanriZo.MensagemErro = ex.Message;
                logIntegracaoLanriZo.Sucesso = false;
                logIntegracaoLanriZo.IdRegistroEnviado = string.Empty;
                logIntegracaoLanriZo.IdRegistroGerado = string.Empty;
                logIntegracaoLanriZo.JsonEnviado = string.Empty;
                logIntegracaoLanriZo.JsonRecebido = jsonRetorno;
                logIntegracaoLanriZoRepository.Salvar(logIntegracaoLanriZo);
                return resultReceb;
            }
        }
    }
}
