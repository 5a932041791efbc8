/*
 * Fetches each pending order's data from the LanriZo API and uses its status to skip it, record it
 * as cancelled, accept it as awaiting payment or pass it to GerarPedido. The outcomes are summed
 * into one ResultLanriZo. Fetch failures and exceptions are saved through the LanriZo log
 * repository. Per-order state is read from and written to the integration log, keyed by order id
 * and integration id. Messages collect in MensagensRetorno, which this method only appends to, and
 * become the returned text.
 */
using Dapper;
using Newtonsoft.Json;
using Portal.LanriZo.Models.ErpWeb;
using Portal.LanriZo.Repository;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Dynamic;
using IntegracaoB2B.Common.Models.PortalLanriZo;

namespace Portal.LanriZo.Services
{
    public partial class PedidoService : IPedidoService
    {
        /// <summary>
        /// QuantidadeRegistros starts at the list size and drops by one for each order already
        /// integrated. Sucesso is true only when each remaining order was counted in
        /// TotalAtualizados. An empty list gives 0 == 0, so Sucesso is true.
        /// </summary>
        private ResultLanriZo ProcessarPedidos(List<PedidosPendentesPorIntegracao> listaPedidos)
        {
            var result = new ResultLanriZo
            {
                ExisteProximaPagina = false,
                MensagemRetorno = string.Empty,
                QuantidadeRegistros = listaPedidos.Count,
                Sucesso = false,
                TotalAtualizados = 0
            };
            dynamic result_obj;
            LogIntegracao log = null;
            // One instance is reused for every fetch failure and for the catch block, and each use
            // overwrites its fields before Salvar.
            var logIntLanriZo = new Models.ErpWeb.Cli_LogIntegracaoLanriZo
            {
                Id = 0,
                TipoIntegracao = TipoIntegracaoEnum.Pedido
            };
            var json_recebido = string.Empty;
            try
            {
                foreach (var itemPed in listaPedidos)
                {
                    var url = $"{configLanriZo.UrlApiLanriZoV2}/pedidos/{itemPed.PedidoId}/integracao/{itemPed.IntegracaoId}/dados";
                    // .Result blocks until the request completes, so orders are fetched one at a
                    // time in list order.
                    RetornoApiLanriZo retornoPlanilhaPedido = utilService.GetAsync(url).Result;
                    if (!retornoPlanilhaPedido.Sucesso)
                    {
                        logIntLanriZo.Sucesso = false;
                        logIntLanriZo.DataLog = DateTime.Now;
                        logIntLanriZo.JsonEnviado = string.Empty;
                        logIntLanriZo.JsonRecebido = retornoPlanilhaPedido.JsonRetorno;
                        logIntLanriZo.IdRegistroGerado = string.Empty;
                        logIntLanriZo.IdRegistroEnviado = itemPed.PedidoId;
                        logIntLanriZo.MensagemErro = string.Empty;
                        // A comma follows each message, so messages "a" and "b" give "a,b,".
                        foreach (var m in retornoPlanilhaPedido.Mensagens)
                            logIntLanriZo.MensagemErro += m + ",";
                        logIntegracaoLanriZoRepository.Salvar(logIntLanriZo);
                        MensagensRetorno.Add(logIntLanriZo.MensagemErro);
                        continue;
                    }
                    // Only the first element of registros is read, and its pedido_id,
                    // integracao_id and status drive the rest of the iteration.
                    result_obj = ((dynamic)JsonConvert.DeserializeObject<ExpandoObject>(retornoPlanilhaPedido.JsonRetorno)).registros[0];
                    log = logIntegracaoRepository.GetLogIntegracao((int)TipoLogIntegracaoEnum.Pedido, (result_obj.pedido_id).ToString(), itemPed.IntegracaoId);
                    // A log with FlagSucesso true marks an order handled earlier, so it leaves the
                    // expected count and cannot make Sucesso false.
                    if (log?.FlagSucesso == true)
                    {
                        result.QuantidadeRegistros--;
                        continue;
                    }
                    // Contains matches any status that includes the word, while the next branch
                    // needs an exact match.
                    if (result_obj.status.Contains("Cancelado"))
                    {
                        // An existing log, whose FlagSucesso is not true here, is left unchanged,
                        // and its own MensagemErro is the one added below.
                        if (log == null)
                        {
                            log = new LogIntegracao()
                            {
                                IdUsuario = 0,
                                DataIntegracao = DateTime.Now,
                                TipoIntegracao = TipoLogIntegracaoEnum.Pedido,
                                MensagemErro = $"Pedido {result_obj.pedido_id} não será processado porque foi cancelado!",
                                DadosEntrada = retornoPlanilhaPedido.JsonRetorno,
                                IdRegistroGerado = 0,
                                CodOrigem = $"{result_obj.pedido_id}|{result_obj.integracao_id}",
                                FlagSucesso = true,
                            };

                            logIntegracaoRepository.AddLogIntegracao(log);
                        }

                        // A cancelled order still adds a message and counts as updated.
                        MensagensRetorno.Add(log.MensagemErro);
                        result.TotalAtualizados++;
                    }
                    else if (result_obj.status == "Aguardando Pagamento")
                        result.TotalAtualizados++;
                    else
                    {
                        // The earlier log, or null, is passed on with the raw JSON. The returned
                        // messages are added whether or not it succeeded.
                        RetornoApiLanriZo retorno = GerarPedido(result_obj, retornoPlanilhaPedido.JsonRetorno, log);
                        if (retorno.Sucesso) result.TotalAtualizados++;
                        MensagensRetorno.AddRange(retorno.Mensagens);
                    }
                }
                // Example: 5 orders, 1 already integrated, gives 4 expected, so all 4 must be
                // counted as updated. The messages collected are returned either way.
                result.Sucesso = result.QuantidadeRegistros == result.TotalAtualizados;
                // Collected messages are joined with ", ", and the summary sentence is written
                // only when there are none.
                if (MensagensRetorno.Count > 0)
                {
                    foreach (string s in MensagensRetorno)
                        result.MensagemRetorno += s + ", ";
                }
                else
                {
                    result.MensagemRetorno += "Processo concluído com " + (result.Sucesso ? "sucesso" : "erros.");
                }

                // Reached only when the loop finished without an exception.
                result.ExisteProximaPagina = true;
            }
            catch (Exception ex)
            {
                // An exception stops the loop and leaves Sucesso and ExisteProximaPagina false. It
                // also replaces any message text with the exception message.
                result.MensagemRetorno = ex.Message;
                logIntLanriZo.DataLog = DateTime.Now;
                logIntLanriZo.MensagemErro = ex.Message;
                logIntLanriZo.Sucesso = false;
                logIntLanriZo.IdRegistroEnviado = string.Empty;
                logIntLanriZo.IdRegistroGerado = string.Empty;
                logIntLanriZo.JsonEnviado = string.Empty;
                logIntLanriZo.JsonRecebido = json_recebido;
                logIntegracaoLanriZoRepository.Salvar(logIntLanriZo);
            }
            return result;
        }
    }
}
