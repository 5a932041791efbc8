/*
 * Sends pending fiscal notes and pending orders from the local database to the platform API at
 * UrlApiLanriZoV2, and fetches an access token from the API at UrlApiIntegracaoIxvinia.
 * SincronizarPedidos registers each order's clients first, then posts the order with the returned
 * client ids. On success it writes a Pedido log whose CodOrigem holds the key the platform
 * returned. SincronizarNotas later finds each note's order through a Pedido log and splits that
 * CodOrigem to build the note URL. Failures become LogIntegracao rows, and each pass returns a
 * ResultLanriZo whose Sucesso is true only when every pending record was counted.
 */
using IntegracaoB2B.Common.Extensions;
using IntegracaoB2B.Common.Helpers;
using IntegracaoB2B.Common.Models.PortalLanriZo;
using Newtonsoft.Json;
using Portal.LanriZo.Models.ErpWeb;
using Portal.LanriZo.Repository;

namespace Portal.LanriZo.Services
{
    public partial class PedidoService : IPedidoService
    {

        /// <summary>
        /// Supplies the base URLs: UrlApiLanriZoV2 for clients, orders and notes, and
        /// UrlApiIntegracaoIxvinia for the token.
        /// </summary>
        private readonly IConfigLanriZo configLanriZo;

        /// <summary>
        /// Makes every HTTP call here; the sync passes wait on each of its tasks with .Result, so
        /// requests go out one at a time.
        /// </summary>
        private readonly IUtilService utilService;

        private readonly INotaFiscalRepository notaFiscalRepository;

        private readonly ICliIntegracaoLanriZoRepository cliIntegracaoLanriZoRepository;

        private readonly ILogIntegracaoLanriZoRepository logIntegracaoLanriZoRepository;

        /// <summary>
        /// Receives every log written here, both failures and the success logs of posted orders
        /// that ProcessarNotas later reads back.
        /// </summary>
        private readonly ILogIntegracaoRepository logIntegracaoRepository;

        private readonly IEntidadeRepository entidadeRepository;

        /// <summary>
        /// Marks notes as synchronized, one at a time in ProcessarNotas and in bulk for unlinked
        /// notes after a fully successful pass.
        /// </summary>
        private readonly ISincNotaFiscalRepository sincNotaFiscalRepository;

        private List<string> MensagensRetorno;


        private string _accessTokenApiIxvinia = string.Empty;




        /// <summary>
        /// Only stores the injected dependencies; no request is made until a sync method runs.
        /// </summary>
        public PedidoService(IConfigLanriZo _config,
                             IUtilService _utilService,
                             ILogIntegracaoLanriZoRepository _logIntegracao,
                             IEntidadeRepository _entidadeRepository,
                             ILogIntegracaoRepository _logIntegracaoRepository,
                             ICliIntegracaoLanriZoRepository _cliIntegracaoLanriZoRepository,
                             INotaFiscalRepository _notaFiscalRepository,
                             ISincNotaFiscalRepository _sincNotaFiscalRepository)
        {
            this.configLanriZo = _config;
            this.utilService = _utilService;
            this.logIntegracaoLanriZoRepository = _logIntegracao;
            this.entidadeRepository = _entidadeRepository;
            this.logIntegracaoRepository = _logIntegracaoRepository;
            this.cliIntegracaoLanriZoRepository = _cliIntegracaoLanriZoRepository;
            this.notaFiscalRepository = _notaFiscalRepository;
            this.sincNotaFiscalRepository = _sincNotaFiscalRepository;
        }



        /// <summary>
        /// Returns whatever utilService.GetToken gives for the "/token" URL unchanged; only a
        /// thrown exception is turned into a failed result here.
        /// </summary>
        public async Task<RetornosApiIXVINIA> GetToken()
        {
            // Default reply, kept only if the call throws: status 400, not successful, no site id.
            var ret = new RetornosApiIXVINIA
            {
                Sucesso = false,
                IdSite = string.Empty,
                Status = 400
            };
            try
            {

                string urlAuth = this.configLanriZo.UrlApiIntegracaoIxvinia + "/token";
                ret = await utilService.GetToken(urlAuth);

            }
            catch (Exception ex)
            {
                // The call threw before ret was reassigned, so the default object is filled in
                // with the exception message.
                ret.Status = 400;
                ret.Sucesso = false;
                ret.Mensagens = new List<string> { ex.Message };
                ret.IdSite = string.Empty;
            }
            return ret;
        }

        /// <summary>
        /// Runs one note sync pass. ProcessarNotas catches its own errors, so this catch covers the
        /// fetch of pending notes and the bulk update that follows a full success.
        /// </summary>
        public async Task<ResultLanriZo> SincronizarNotas()
        {
            var ret = new ResultLanriZo
            {
                ExisteProximaPagina = false,
                MensagemRetorno = string.Empty,
                QuantidadeRegistros = 0,
                Sucesso = false,
                TotalAtualizados = 0
            };
            try
            {

                List<NotaFiscalDTO> notasPendentes = await this.notaFiscalRepository.GetNotasFiscaisPendentesSincronizacao();
                // An empty or null queue counts as success with zero records.
                if (notasPendentes is null || notasPendentes.Count == 0)
                {
                    ret.MensagemRetorno = "Nenhuma nota pendente de sincronização";
                    ret.Sucesso = true;
                    return ret;
                }

                ret = this.ProcessarNotas(notasPendentes);
                // The bulk update of notes with no linked order runs only when every pending note
                // was counted. With 5 of 5 it runs; with 4 of 5 it is skipped.
                if (ret.Sucesso)
                {
                    this.sincNotaFiscalRepository.AtualizarSincNotaFiscalNaoVinculada();
                }

                return ret;

            }
            catch (Exception ex)
            {
                // The log holds only the exception text, and the result returns the same text with
                // Sucesso false.
                var log = new LogIntegracao
                {
                    DataIntegracao = DateTime.Now,
                    TipoIntegracao = TipoLogIntegracaoEnum.NotaFiscal,
                    FlagSucesso = false,
                    DadosEntrada = string.Empty,
                    IdRegistroGerado = 0,
                    CodOrigem = string.Empty,
                    MensagemErro = ex.Message
                };

                this.logIntegracaoRepository.AddLogIntegracao(log);

                ret.Sucesso = false;
                ret.MensagemRetorno = ex.Message;
                return ret;

            }

        }
        /// <summary>
        /// Posts each pending note to the order it belongs to and counts the notes marked
        /// synchronized. Sucesso is set only when that count equals the number of notes received.
        /// </summary>
        private ResultLanriZo ProcessarNotas(List<NotaFiscalDTO> notasPendentes)
        {
            var ret = new ResultLanriZo
            {
                ExisteProximaPagina = false,
                MensagemRetorno = string.Empty,
                QuantidadeRegistros = notasPendentes.Count,
                Sucesso = false,
                TotalAtualizados = 0
            };
            // One log object is reused for every failed note and for the catch block; each failure
            // overwrites its fields before it is added.
            var logIntegracao = new LogIntegracao
            {
                IdLogIntegracao = 0,
                IdUsuario = 0,
                TipoIntegracao = TipoLogIntegracaoEnum.NotaFiscal,
                IdRegistroGerado = 0
            };

            // Holds NumeroDocumento of the notes actually posted, for the result message.
            var notasAtualizadas = new List<int>();
            try
            {
                

                foreach (var item in notasPendentes)
                {
                    // A null result means the order was never posted through this integration; the
                    // log of an order sent from the ERP to the platform has no "|" in CodOrigem. The
                    // note is still marked as synchronized so it is not picked up again. It counts
                    // toward TotalAtualizados but its number is not listed.
                    var pedidoNota = this.logIntegracaoRepository.GetByIdPedidoGerado(item.IdPedido, TipoLogIntegracaoEnum.Pedido);
                    if (pedidoNota?.CodOrigem?.Contains('|') != true)
                    {
                        this.sincNotaFiscalRepository.AtualizarSincNotaFiscal(item.IdNotaFiscal, item.DataCriacao, true);
                        ret.TotalAtualizados++;
                        continue; // Pedido não veio pelo shopping preço
                    }

                    // CodOrigem of the order log is read as two ids joined by "|". For "123|45"
                    // this posts to /pedidos/123/integracao/45.
                    var ids = pedidoNota.CodOrigem.Split("|");
                    // The body is built before the post so that a failure log can keep it in
                    // DadosEntrada.
                    var json = MontarDadosNota(item);
                    var urlNota = $"{configLanriZo.UrlApiLanriZoV2}/pedidos/{ids[0]}/integracao/{ids[1]}";

                    // A note whose post fails is neither marked synchronized nor counted, which
                    // makes the pass end with Sucesso false.
                    RetornoApiLanriZo ret_nota = this.utilService.PostAsyncBody(urlNota, json).Result;
                    if (ret_nota.Sucesso)
                    {
                        this.sincNotaFiscalRepository.AtualizarSincNotaFiscal(item.IdNotaFiscal, item.DataCriacao, true);
                        ret.TotalAtualizados++;
                        notasAtualizadas.Add(item.NumeroDocumento);

                    }
                    else
                    {
                        logIntegracao.DataIntegracao = DateTime.Now;
                        logIntegracao.FlagSucesso = false;
                        logIntegracao.DadosEntrada = json;
                        logIntegracao.CodOrigem = pedidoNota.CodOrigem;
                        logIntegracao.MensagemErro = string.Empty;
                        // MensagemErro is reset just above so the previous note's text does not
                        // carry over. The API messages are then joined with ", ", so ["a","b"] is
                        // stored as "a, b".
                        foreach (var msg in ret_nota.Mensagens)
                        {
                            if (string.IsNullOrEmpty(logIntegracao.MensagemErro))
                            {
                                logIntegracao.MensagemErro = msg;
                            }
                            else
                            {
                                logIntegracao.MensagemErro = logIntegracao.MensagemErro + ", " + msg;
                            }
                        }

                        this.logIntegracaoRepository.AddLogIntegracao(logIntegracao);
                    }
                }


                // With 3 notes and one failed post, TotalAtualizados is 2 and the "com erros"
                // message is used. The list names only posted notes, not the ones marked because
                // they had no "|".
                if (ret.QuantidadeRegistros == ret.TotalAtualizados)
                {
                    ret.Sucesso = true;
                    ret.MensagemRetorno = "Notas Integradas com sucesso. Relação: " + string.Join(',', notasAtualizadas);
                }
                else
                {
                    ret.MensagemRetorno = "Notas integradas com erros. Relação: " + string.Join(',', notasAtualizadas);
                }

            }
            catch (Exception ex)
            {
                // An exception stops the loop. Notes handled before it keep their synchronized
                // mark, and the shared log is reset to a general entry carrying the exception
                // text.
                logIntegracao.IdLogIntegracao = 0;
                logIntegracao.DataIntegracao = DateTime.Now;
                logIntegracao.TipoIntegracao = TipoLogIntegracaoEnum.NotaFiscal;
                logIntegracao.DadosEntrada = string.Empty;
                logIntegracao.CodOrigem = string.Empty;
                logIntegracao.FlagSucesso = false;
                logIntegracao.MensagemErro = ex.Message;
                this.logIntegracaoRepository.AddLogIntegracao(logIntegracao);

                ret.MensagemRetorno = ex.Message;
                ret.Sucesso = false;

            }

            return ret;
        }

        /// <summary>
        /// Posts each pending order after registering its clients. An order whose clients yield no
        /// id is neither posted nor counted.
        /// </summary>
        public async Task<ResultLanriZo> SincronizarPedidos()
        {
            var ret = new ResultLanriZo
            {
                ExisteProximaPagina = false,
                MensagemRetorno = string.Empty,
                QuantidadeRegistros = 0,
                Sucesso = false,
                TotalAtualizados = 0
            };
            var logIntegracao = new LogIntegracao
            {
                IdLogIntegracao = 0,
                IdUsuario = 0,
                TipoIntegracao = TipoLogIntegracaoEnum.Pedido,
                IdRegistroGerado = 0
            };
            ret.Sucesso = false;



            // This fetch is outside the try block, so an exception here reaches the caller instead
            // of being logged.
            List<PedidosPendentesDTO> pedidosPendentes = await this.entidadeRepository.GetPedidosPendentesSincronizacao();
            if (pedidosPendentes is null || pedidosPendentes.Count == 0)
            {
                // No pending orders means success, with QuantidadeRegistros 0 and an empty
                // message.
                ret.Sucesso = true;
                return ret;
            }
            ret.QuantidadeRegistros = pedidosPendentes.Count;
            var pedidosAtualizados = new List<int>();



            try
            {
                foreach (var item in pedidosPendentes)
                {
                    // The body holds the text [cliente] until the client ids are known.
                    var json = MontarDadosPedido(item);
                    List<string> idEntidades = new List<string>();

                    var urlCadastro = configLanriZo.UrlApiLanriZoV2 + "/clientes/integracao";
                    foreach (var clienteBase in item.Pedidos)
                    {
                        // A client with no Bases is not registered and adds no id.
                        if (clienteBase.Bases == null || clienteBase.Bases.Count == 0)
                            continue;

                        // The reply is read as raw text and classified by its shape.
                        string ret_post = this.utilService.PostAsync(urlCadastro, clienteBase.Cliente).Result;

                        // A numeric reply is taken as the id of the client registered on the
                        // platform.
                        if (ret_post.IsNumeric() || ret_post.ConvertToInt() > 0)
                        {
                            idEntidades.Add(ret_post);
                        }
                        else if (ret_post.IsJson())
                        {
                            // A JSON reply is read as a list of errors; a null or empty list
                            // writes no log.
                            var erros = JsonConvert.DeserializeObject<List<RetornoErroApi>>(ret_post);
                            if (erros != null && erros.Count > 0)
                            {
                                // The log is shared by every order: the message starts empty for each reply,
                                // and the reply's errors, joined with ", ", go to one entry.
                                logIntegracao.MensagemErro = string.Empty;
                                foreach (var erro in erros)
                                {
                                    logIntegracao.DataIntegracao = DateTime.Now;
                                    logIntegracao.FlagSucesso = false;
                                    logIntegracao.DadosEntrada = json;
                                    logIntegracao.CodOrigem = item.CodOrigemBase;
                                    if (string.IsNullOrEmpty(logIntegracao.MensagemErro))
                                    {
                                        logIntegracao.MensagemErro = erro.Message;
                                    }
                                    else
                                    {
                                        logIntegracao.MensagemErro = logIntegracao.MensagemErro + ", " + erro.Message;
                                    }
                                }

                                this.logIntegracaoRepository.AddLogIntegracao(logIntegracao);
                            }
                        }
                        else
                        {
                            // Any other reply is logged unchanged as the error message.
                            logIntegracao.DataIntegracao = DateTime.Now;
                            logIntegracao.FlagSucesso = false;
                            logIntegracao.DadosEntrada = json;
                            logIntegracao.CodOrigem = item.CodOrigemBase;
                            logIntegracao.MensagemErro = ret_post;
                            this.logIntegracaoRepository.AddLogIntegracao(logIntegracao);
                        }
                    }

                    // The order is skipped without a log of its own, so the pass can no longer end
                    // with Sucesso true.
                    if (idEntidades.Count == 0)
                    {
                        continue;
                    }
                    // One id replaces the placeholder with its bare text, such as 42. The two ids
                    // "42" and "57" replace it with the serialized list ["42","57"].
                    if (idEntidades.Count == 1)
                    {
                        json = json.Replace("[cliente]", idEntidades.FirstOrDefault());
                    }
                    else
                    {
                        json = json.Replace("[cliente]", JsonConvert.SerializeObject(idEntidades));
                    }
                    var urlPedidos = configLanriZo.UrlApiLanriZoV2 + "/pedidos";
                    var ret_pedido = this.utilService.PostAsyncBody(urlPedidos, json).Result;
                    if (ret_pedido.Sucesso)
                    {

                        // The success log keeps the platform's Id and Chave. ProcessarNotas reads
                        // CodOrigem of Pedido logs as two ids joined by "|".
                        var logPedido = new LogIntegracao
                        {
                            DataIntegracao = DateTime.Now,
                            DadosEntrada = json,
                            FlagSucesso = true,
                            IdRegistroGerado = ret_pedido.Id,
                            TipoIntegracao = TipoLogIntegracaoEnum.Pedido,
                            CodOrigem = ret_pedido.Chave,
                            IdLogIntegracao = 0,
                            MensagemErro = ""
                        };

                        this.logIntegracaoRepository.AddLogIntegracao(logPedido);
                        ret.TotalAtualizados++;
                        pedidosAtualizados.Add(item.NumeroDocumento);
                    }
                    else
                    {
                        // MensagemErro starts null here, and IsNullOrEmpty treats null as empty,
                        // so the first message is stored alone. CodOrigem comes from
                        // item.CodOrigem, while the client failures above use CodOrigemBase.
                        var logPedido = new LogIntegracao
                        {
                            DataIntegracao = DateTime.Now,
                            DadosEntrada = json,
                            FlagSucesso = false,
                            IdRegistroGerado = 0,
                            TipoIntegracao = TipoLogIntegracaoEnum.Pedido,
                            CodOrigem = item.CodOrigem,
                            IdLogIntegracao = 0,
                        };

                        foreach (var msg in ret_pedido.Mensagens)
                        {
                            if (string.IsNullOrEmpty(logPedido.MensagemErro))
                            {
                                logPedido.MensagemErro = msg;
                            }
                            else
                            {
                                logPedido.MensagemErro = logPedido.MensagemErro + ", " + msg;
                            }
                        }

                        this.logIntegracaoRepository.AddLogIntegracao(logPedido);
                    }

                }

                // Same rule as in the notes pass: 4 pending orders with 4 posted gives Sucesso
                // true. The list holds NumeroDocumento of the posted orders.
                if (ret.QuantidadeRegistros == ret.TotalAtualizados)
                {
                    ret.Sucesso = true;
                    ret.MensagemRetorno = "Pedidos Integrados com sucesso. Relação: " + string.Join(',', pedidosAtualizados);
                }
                else
                {
                    ret.MensagemRetorno = "Pedidos integrados com erros. Relação: " + string.Join(',', pedidosAtualizados);
                }

            }
            catch (Exception ex)
            {
                // An exception ends the loop. Orders already posted keep their logs, and the
                // shared log is reset to a general entry carrying the exception text.
                logIntegracao.IdLogIntegracao = 0;
                logIntegracao.DataIntegracao = DateTime.Now;
                logIntegracao.TipoIntegracao = TipoLogIntegracaoEnum.Pedido;
                logIntegracao.DadosEntrada = string.Empty;
                logIntegracao.CodOrigem = string.Empty;
                logIntegracao.FlagSucesso = false;
                logIntegracao.MensagemErro = ex.Message;
                this.logIntegracaoRepository.AddLogIntegracao(logIntegracao);
                ret.MensagemRetorno = ex.Message;
                ret.Sucesso = false;
            }


            return ret;
        }



    }
}
