/*
 * Fetches one page of approved orders from the CommercePlus API that are waiting and not yet
 * integrated into the ERP. Each record is handled in one of two ways. SincronizarNotas treats each
 * record as invoice data and stores it through the order repository. SincronizarPedidos passes
 * each record to TratarPedido. Both build the same filtered query, write one log entry per call
 * and report success only when every received record was counted as processed.
 */
using Dapper;
using IntegracaoB2B.Common;
using IntegracaoB2B.Common.Models.PortalCommercePlus;
using Newtonsoft.Json;
using Portal.CommercePlus.Models.IXVINIA2003;
using Portal.CommercePlus.Repository.Ixvinia2003;
using System.Collections.Specialized;
using System.Data.SqlClient;
using System.Text.Json;
using System.Web;

namespace Portal.CommercePlus.Services
{
    public partial class PedidoService : IPedidoService
    {
        /// <summary>
        /// Supplies UrlApiCommercePlus, the base address that both sync methods append "/pedidos"
        /// and the query string to.
        /// </summary>
        private readonly IConfigCommercePlus _configCommercePlus;
        private readonly IPedidoRepository _pedidoRepository;
        private readonly IProdutoRepository _produtoRepository;
        private readonly IIntegracaoPedidoRepository _integracaoPedidoRepository;
        private readonly ILogIntegracaoCommercePlusRepository _logIntegracaoCommercePlusRepository;
        private readonly IEntidadeRepository _entidadeRepository;
        private readonly IUtilService _utilService;

        public PedidoService(IConfigCommercePlus configCommercePlus,
            IPedidoRepository pedidoRepository,
            IIntegracaoPedidoRepository integracaoPedidoRepository,
            IUtilService utilService,
            ILogIntegracaoCommercePlusRepository logIntegracaoCommercePlusRepository,
            IEntidadeRepository entidadeRepository,
            IProdutoRepository produtoRepository)
        {
            _configCommercePlus = configCommercePlus;
            _pedidoRepository = pedidoRepository;
            _integracaoPedidoRepository = integracaoPedidoRepository;
            _logIntegracaoCommercePlusRepository = logIntegracaoCommercePlusRepository;
            _utilService = utilService;
            _entidadeRepository = entidadeRepository;
            _produtoRepository = produtoRepository;
        }

        /// <summary>
        /// Builds the filtered URL and reads the API payload from retornoApi.IdSite. For each
        /// record it inserts a temporary note and, when an activation exists, finalizes validation
        /// for that order. A failure in one record is swallowed, so the loop continues and that
        /// record is simply not counted.
        /// </summary>
        public async Task<ResultIntegracaoCommercePlus> SincronizarNotas(int pagina)
        {
            ResultIntegracaoCommercePlus result = new ResultIntegracaoCommercePlus();

            try
            {
                // A page of 0 is treated as the first page; any other value, negative included, is
                // sent as given.
                if (pagina == 0)
                {
                    pagina = 1;
                }

                // Read once before the loop, so every note on this page follows the same decision
                // about calling FinalizarValidacao.
                var ativacao = await _entidadeRepository.BuscarAtivacao();

                // The URL ends in "&" so the joined filter parameters can be appended directly,
                // giving for example ".../pedidos?pagina=2&dtinicial=...".
                string urlIntegracaoPedido = $"{_configCommercePlus.UrlApiCommercePlus}/pedidos?pagina={pagina}&";

                // An empty parsed collection serves as a key/value store for the filters; its
                // string form is not used and the URL is assembled by hand below.
                NameValueCollection queryString = HttpUtility.ParseQueryString(string.Empty);

                // The start date is yesterday, formatted day-month-year, so each run only asks for
                // orders from the previous day onwards.
                DateTime ontem = DateTime.Today.AddDays(-1);

                queryString["dtinicial"] = ontem.ToString("dd-MM-yyyy");
                // An end date far in the future leaves the window open at the top.
                queryString["dtfinal"] = "31-12-9999";
                queryString["status"] = "aprovado";
                queryString["integradoerp"] = "0";
                queryString["situacao"] = "aguardando";

                var parametrosUrl = new List<string>();
                // Only values are URL-encoded; keys are written as they stand, e.g.
                // "status=aprovado".
                foreach (string key in queryString)
                {
                    parametrosUrl.Add(key + "=" + HttpUtility.UrlEncode(queryString[key]));
                }
                var queryStringFinal = string.Join("&", parametrosUrl.ToArray());

                urlIntegracaoPedido += queryStringFinal;

                // The reply carries the response body in IdSite and any error texts in Mensagens.
                var retornoApi = await _utilService.GetAsync(urlIntegracaoPedido);

                // Created before the outcome is known and filled in by whichever branch runs, then
                // saved once after the branches.
                LogIntegracaoCommercePlus log = new LogIntegracaoCommercePlus
                {
                    DataHora = DateTime.Now,
                    TipoIntegracao = "Notas Fiscais",
                    IdRegistroCommercePlus = "",
                    IdRegistroIxvinia = ""
                };

                if (retornoApi != null)
                {
                    result.Sucesso = false;

                    if (retornoApi.Sucesso && retornoApi.IdSite != null)
                    {
                        // Deserialized as dynamic, so Count and element access are resolved at
                        // runtime against whatever JSON the API returned.
                        dynamic notas = JsonConvert.DeserializeObject<dynamic>(retornoApi.IdSite);

                        if (notas is null || notas.Count == 0)
                        {
                            result.MensagemRetorno = "Nenhuma nota encontrada";
                            result.Sucesso = true;
                            return result;
                        }

                        // Set whenever this page had records; an empty page returns early and
                        // leaves it unset.
                        result.ExisteProximaPagina = true;
                        result.QuantidadeRegistros = notas.Count;

                        foreach (var nota in notas)
                        {
                            {
                                try
                                {
                                    #region [ PROCESSAMENTO DA NOTA ]

                                    // Each element is turned back into a JSON string because
                                    // NotfEletService is built from text.
                                    var json = JsonConvert.SerializeObject(nota);

                                    NotfEletService notfEletService = new NotfEletService(json);

                                    if (notfEletService != null)
                                    {                                        
                                        // The note is inserted before validation is finalized. If
                                        // the order id conversion below throws, the note is
                                        // already stored but not counted.
                                        await _pedidoRepository.InserirNotaTemp(notfEletService);

                                        if (ativacao != null)
                                        {
                                            // The returned value is not used. A non-numeric
                                            // idpedido makes Convert.ToInt32 throw, which the
                                            // catch swallows.
                                            int validadeEfetivada = await _pedidoRepository.FinalizarValidacao(Convert.ToInt32(notfEletService.idpedido));
                                        }
                                        
                                        // Counted only after both repository calls complete
                                        // without an exception.
                                        result.TotalAtualizados++;
                                    }
                                    
                                    #endregion
                                }
                                catch (Exception e)
                                {

                                }                                
                            }
                        }

                        // Errors are reported only when nothing was counted. A page with some
                        // failures gets the success text, and only Sucesso below distinguishes a
                        // partial result from a full one.
                        if (result.TotalAtualizados == 0)
                        {
                            result.MensagemRetorno = "Processamento realizado com erros";
                        }
                        else
                        {
                            result.MensagemRetorno = "Todas as notas processadas sem problemas!";
                        }
                    }
                    else
                    {
                        // API messages are joined with " - ", so ["a", "b"] becomes "a - b".
                        foreach (var msg in retornoApi.Mensagens)
                        {
                            if (log.Mensagem == null)
                                log.Mensagem = msg;
                            else
                                log.Mensagem += " - " + msg;
                        }
                        result.MensagemRetorno = log.Mensagem;
                    }
                }
                else
                {
                    log.Mensagem = "Retorno nulo!";
                    result.MensagemRetorno = log.Mensagem;
                }

                // Reached on every path that does not throw. An exception before this point goes
                // to the catch and writes no log.
                _logIntegracaoCommercePlusRepository.Salvar(log);

                // Sucesso compares received and processed counts, overriding the false set
                // earlier. A failed or null reply reads no records and stays false.
                result.Sucesso = result.QuantidadeRegistros > 0 && result.QuantidadeRegistros == result.TotalAtualizados ? true : false;

                // Example: 5 notes received and 4 counted give Sucesso false with the success
                // message.
                return result;
            }
            catch (Exception ex)
            {
                // Only the exception text is returned; no log entry is written for this call.
                result.MensagemRetorno = ex.Message;
                return result;
            }
        }

        /// <summary>
        /// Uses the same query shape as SincronizarNotas but with a fixed start date. Each order
        /// that has an idpedido goes to TratarPedido, and whatever count TratarPedido returns is
        /// added to TotalAtualizados.
        /// </summary>
        public async Task<ResultIntegracaoCommercePlus> SincronizarPedidos(int pagina)
        {
            // Every field is set explicitly, so an early return or exception reports false, zero
            // counts and an empty message.
            ResultIntegracaoCommercePlus result = new ResultIntegracaoCommercePlus
            {
                ExisteProximaPagina = false,
                QuantidadeRegistros = 0,
                TotalAtualizados = 0,
                Sucesso = false,
                MensagemRetorno = string.Empty
            };

            try
            {
                if (pagina == 0)
                {
                    pagina = 1;
                }

                string urlIntegracaoPedido = $"{_configCommercePlus.UrlApiCommercePlus}/pedidos?pagina={pagina}&";

                NameValueCollection queryString = HttpUtility.ParseQueryString(string.Empty);

                // The start date is fixed rather than relative, so every matching order from that
                // date onward is requested on every call.
                queryString["dtinicial"] = "01-01-2025";
                queryString["dtfinal"] = "31-12-9999";
                queryString["status"] = "aprovado";
                queryString["integradoerp"] = "0";
                queryString["situacao"] = "aguardando";

                var parametrosUrl = new List<string>();
                foreach (string key in queryString)
                {
                    parametrosUrl.Add(key + "=" + HttpUtility.UrlEncode(queryString[key]));
                }
                var queryStringFinal = string.Join("&", parametrosUrl.ToArray());

                urlIntegracaoPedido += queryStringFinal;

                var retornoApi = await _utilService.GetAsync(urlIntegracaoPedido);

                LogIntegracaoCommercePlus log = new LogIntegracaoCommercePlus
                {
                    DataHora = DateTime.Now,
                    TipoIntegracao = "Pedido",
                    IdRegistroCommercePlus = "",
                    IdRegistroIxvinia = ""
                };

                if (retornoApi != null)
                {
                    result.Sucesso = false;

                    // An empty body is treated like a failed call here, whereas SincronizarNotas
                    // only rejects null.
                    if (retornoApi.Sucesso && !string.IsNullOrEmpty(retornoApi.IdSite))
                    {
                        dynamic pedidos = JsonConvert.DeserializeObject<dynamic>(retornoApi.IdSite);

                        if (pedidos == null || pedidos?.Count == 0)
                        {
                            result.MensagemRetorno = "Nenhum pedido encontrado";
                            result.Sucesso = true;
                            return result;
                        }

                        result.ExisteProximaPagina = true;
                        // Taken from the dynamic array's Count; the null-conditional cannot yield
                        // null here because of the check above.
                        result.QuantidadeRegistros = pedidos?.Count;

                        foreach (var pedido in pedidos)
                        {
                            #region [ QUEBRA ORDENADA DOS DADOS DA API ]

                            // The serialized text is passed to TratarPedido together with the
                            // dynamic element itself.
                            dynamic json = JsonConvert.SerializeObject(pedido);
                            // Orders with an empty or missing idpedido are skipped and not
                            // counted, so they make the page report errors.
                            var idpedido = pedido.idpedido?.ToString();

                            #endregion

                            if (!string.IsNullOrEmpty(idpedido))
                            {
                                // The value returned by TratarPedido is added as is, so the page
                                // total depends on what it counts per order.
                                result.TotalAtualizados += TratarPedido(pedido, json);
                            }
                        }

                        // Compares the counter with the number received, unlike SincronizarNotas,
                        // which only checks for zero; 5 received and 4 counted gives the error
                        // text.
                        if (result.TotalAtualizados != pedidos?.Count)
                        {
                            result.MensagemRetorno = "Processamento realizado com erros";
                        }
                        else
                        {
                            result.MensagemRetorno = "Todos os pedidos processados sem problemas!";
                        }
                    }
                    else
                    {
                        foreach (var msg in retornoApi.Mensagens)
                        {
                            // IsNullOrEmpty means a message set to an empty string is replaced
                            // rather than prefixed with " - ".
                            if (string.IsNullOrEmpty(log.Mensagem))
                                log.Mensagem = msg;
                            else
                                log.Mensagem += " - " + msg;
                        }
                        result.MensagemRetorno = log.Mensagem;
                    }
                }
                else
                {
                    log.Mensagem = "Retorno nulo!";
                    result.MensagemRetorno = log.Mensagem;
                }

                    // Saved once per call on every path that does not throw, whatever the outcome.
                    _logIntegracaoCommercePlusRepository.Salvar(log);

                // For example, 3 received and 3 counted give true, while a failed or null reply
                // leaves QuantidadeRegistros at 0 and gives false.
                result.Sucesso = result.QuantidadeRegistros > 0 && result.QuantidadeRegistros == result.TotalAtualizados ? true : false;

                return result;
            }
            catch (Exception ex)
            {
                // Sucesso stays false from the initializer and no log is saved for this call.
                result.MensagemRetorno = ex.Message;
                return result;
            }
        }
    }
}
