/*
 * Sends invoice data for orders to a remote order API and marks the orders as synchronized in the
 * local repository. AlterarStatusFaturadoExportaXmlNFe loads fiscal records and sorts each one
 * into one of two paths. Records that qualify are sent in a PUT carrying status "faturado" and the
 * NFe key, number, series and XML. They are marked synced only when the API reports success, and
 * each response is logged. Other records are marked synced directly, and RegistrarLog records any
 * failure in doing so.
 */
using Dapper;
using IntegracaoB2B.Common.Models.PortalCommercePlus;
using Newtonsoft.Json;
using Portal.CommercePlus.Models.IXVINIA2003;
using Portal.CommercePlus.Repository.Ixvinia2003;
using System;
using System.Dynamic;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace Portal.CommercePlus.Services
{
    public partial class PedidoService : IPedidoService
    {
        /// <summary>
        /// Overwrites DataHora and TipoIntegracao on the given log, so callers only fill the record
        /// identifiers and message.
        /// </summary>
        private void RegistrarLog(LogIntegracaoCommercePlus log, string tipoIntegracao)
        {
            log.DataHora = DateTime.Now;
            log.TipoIntegracao = tipoIntegracao;
            _logIntegracaoCommercePlusRepository.Salvar(log);
        }

        public async Task<ResultIntegracaoCommercePlus> AlterarStatusFaturadoExportaXmlNFe(int pagina)
        {
            ResultIntegracaoCommercePlus resultIntegracaoGarsaVio = new ResultIntegracaoCommercePlus
            {
                ExisteProximaPagina = false,
                QuantidadeRegistros = 0,
                TotalAtualizados = 0,
                Sucesso = false,
                MensagemRetorno = string.Empty
            };

            try
            {
                if (pagina == 0) { pagina = 1; }

                // Blocks on the repository task; the whole returned list is handled in this single
                // call.
                var responsePedidos = _pedidoRepository.GetListDadosFiscais().Result;

                // Because of the null-conditional, this behaves as a plain non-null check;
                // ExisteProximaPagina is true whenever at least one record came back.
                if (responsePedidos != null || responsePedidos?.Count > 0)
                {
                    resultIntegracaoGarsaVio.QuantidadeRegistros = responsePedidos.Count;
                    resultIntegracaoGarsaVio.ExisteProximaPagina = responsePedidos.Count > 0;
                }

                // One ExpandoObject is reused for every request; all five properties are
                // reassigned before each serialization, so no values leak between orders.
                dynamic pedidoSite = new ExpandoObject();

                foreach (var item in responsePedidos)
                {
                    // A record is pushed only if it has an origin order number, a nonzero
                    // CodControle and a NotaAutorizada equal to the configured status code.
                    if (!string.IsNullOrEmpty(item.NumeroPedidoOrigem) && item.CodControle != 0 && item.NotaAutorizada == _configCommercePlus.CodStatusNFe)
                    {
                        pedidoSite.situacao = "faturado";
                        pedidoSite.chavenfe = item.ChaveAcessoNFe;
                        pedidoSite.numnfe = item.NumDocumento;
                        pedidoSite.serienfe = item.Serie;
                        pedidoSite.xmlnfe = item.ArquivoXmlNFe;

                        var requestBody = JsonConvert.SerializeObject(pedidoSite);

                        // For example, a base URL ending in "/api" and order "123" give
                        // ".../api/pedidos/123".
                        string urlUtil = _configCommercePlus.UrlApiCommercePlus + "/pedidos/" + item.NumeroPedidoOrigem;

                        var responseApiGarsaVio = await _utilService.PutAsync(urlUtil, requestBody, "NotasFiscais");

                        var logIntegracaoGarsaVio = new LogIntegracaoCommercePlus
                        {
                            DataHora = DateTime.Now,
                            TipoIntegracao = "NotasFiscais",
                            IdRegistroCommercePlus = item.NumeroPedidoOrigem!,
                            IdRegistroIxvinia = item.CodControle.ToString()
                        };

                        // With a null response nothing is logged or counted, so the final Sucesso
                        // comes out false.
                        if (responseApiGarsaVio != null)
                        {
                            // Messages are joined with " - ", so "A" then "B" become "A - B".
                            foreach (var msg in responseApiGarsaVio.Mensagens)
                            {
                                if (string.IsNullOrEmpty(logIntegracaoGarsaVio.Mensagem))
                                {
                                    logIntegracaoGarsaVio.Mensagem = msg;
                                }
                                else
                                {
                                    logIntegracaoGarsaVio.Mensagem = string.Format("{0} - {1}", logIntegracaoGarsaVio.Mensagem, msg);
                                }
                            }

                            if (responseApiGarsaVio.Sucesso)
                            {
                                _pedidoRepository.AtualizarSincPedido(item.CodPedido, item.DataCriacao, true, item.Empresa);
                                resultIntegracaoGarsaVio.TotalAtualizados++;
                            }

                            // The log is saved whether or not the API accepted the update.
                            _logIntegracaoCommercePlusRepository.Salvar(logIntegracaoGarsaVio);
                        }
                    }
                    else
                    {
                        // Non-qualifying records are marked synced without calling the API; a
                        // failure here is logged under "Pedidos" keyed by CodPedido, and the loop
                        // goes on.
                        try
                        {
                            _pedidoRepository.AtualizarSincPedido(item.CodPedido, item.DataCriacao, true, item.Empresa);
                            resultIntegracaoGarsaVio.TotalAtualizados++;
                        }
                        catch (Exception ex)
                        {
                            LogIntegracaoCommercePlus log = new LogIntegracaoCommercePlus
                            {
                                IdRegistroCommercePlus = "",
                                IdRegistroIxvinia = item.CodPedido.ToString(),
                                Mensagem = ex.Message,
                            };

                            RegistrarLog(log, "Pedidos");
                        }
                    }
                }

                // Success means every loaded record was counted: 5 loaded and 4 updated gives
                // false, and an empty list gives true.
                resultIntegracaoGarsaVio.Sucesso = resultIntegracaoGarsaVio.QuantidadeRegistros == resultIntegracaoGarsaVio.TotalAtualizados;

                return resultIntegracaoGarsaVio;
            }
            catch (Exception ex)
            {
                // An exception outside the inner try ends the run; counts made so far are returned
                // and Sucesso stays false.
                resultIntegracaoGarsaVio.MensagemRetorno = ex.Message;
                return resultIntegracaoGarsaVio;
            }
        }
    }
}
