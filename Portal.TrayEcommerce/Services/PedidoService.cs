/*
 * Imports Tray e-commerce orders into the ERP and sends the ERP's invoices back to Tray.
 * SincronizarPedidosTray first gets a token from the IXVINIA integration API. It then lists Tray
 * orders page by page for each configured status and collects them in ordersNovas.
 * TratarPedidosNovos fetches each order in full, skips those already integrated and hands the rest
 * to GerarPedido, which posts the ERP order, saves an integration record and writes the ERP number
 * back to Tray. SincronizarNotas checks each pending invoice against Tray, posts the missing ones
 * and marks them synced. The token, ordersNovas, _mensagensErro and the retry counter are instance
 * fields, so these steps pass state to each other through the object and must run in this order.
 */
using IntegracaoB2B.Common.Models.PortalTrayEcommerce;
using Portal.TrayEcommerce.Helpers;
using Portal.TrayEcommerce.Models.ClassesIntegracaoApiIXVINIA;
using Portal.TrayEcommerce.Models.ClassesTray;
using Portal.TrayEcommerce.Models.ErpWeb;
using Portal.TrayEcommerce.Repository.ErpWeb;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Portal.TrayEcommerce.Services
{
    public class PedidoService : IPedidoService
    {
        private readonly IConfigTrayEcommerce _configTrayEcommerce;
        private readonly IUtilService _utilService;
        private readonly IEntidadeService _entidadeService;
        private readonly IIntegracaoTrayRepository _integracaoTrayRepository;
        private readonly ITrayIntegracaoPedidoRepository _trayIntegracaoPedidoRepository;
        private readonly IEntidadeRepository _entidadeRepository;
        private readonly IProdutoRepository _produtoRepository;
        private readonly INotaFiscalEletronicaRepository _notaFiscalEletronicaRepository;
        private readonly IChaveAcessoService _chaveAcessoService;
        /// <summary>
        /// Holds the orders gathered from every page and status by TratarRetornoApi, which only
        /// grows it. It is null until some page returns orders, and SincronizarPedidosTray reads
        /// null as "no new orders".
        /// </summary>
        private OrderList[] ordersNovas;
        /// <summary>
        /// Retry counter for GetDadosPedido, reset at each call. TratarRetornoApi declares a local
        /// variable of the same name that hides this field.
        /// </summary>
        private int loop;
        /// <summary>
        /// Holds the error messages of one order. TratarPedidosNovos creates or clears it before
        /// each GerarPedido call, and GerarPedido and AtualizarNumPedidoIxviniaNaTray append to it,
        /// so it must exist before GerarPedido runs.
        /// </summary>
        private List<string> _mensagensErro;

        /// <summary>
        /// Holds the IXVINIA token that SincronizarPedidosTray stores after GetToken succeeds;
        /// GerarPedido sends it with each new ERP order. It is empty until then.
        /// </summary>
        private string _accessTokenApiIxvinia = string.Empty;

        public PedidoService(IConfigTrayEcommerce configTrayEcommerce
            , IUtilService utilService
            , IEntidadeService entidadeService
            , IChaveAcessoService chaveAcessoService
            , IIntegracaoTrayRepository integracaoTrayRepository
            , ITrayIntegracaoPedidoRepository trayIntegracaoPedidoRepository
            , IEntidadeRepository entidadeRepository
            , IProdutoRepository produtoRepository
            , INotaFiscalEletronicaRepository notaFiscalEletronicaRepository)
        {
            _configTrayEcommerce = configTrayEcommerce;
            _utilService = utilService;
            _entidadeService = entidadeService;
            _chaveAcessoService = chaveAcessoService;
            _integracaoTrayRepository = integracaoTrayRepository;
            _trayIntegracaoPedidoRepository = trayIntegracaoPedidoRepository;
            _entidadeRepository = entidadeRepository;
            _produtoRepository = produtoRepository;
            _notaFiscalEletronicaRepository = notaFiscalEletronicaRepository;
        }

        /// <summary>
        /// Gets the token, collects orders for every configured Tray status and passes the whole
        /// set to TratarPedidosNovos, whose result becomes the result of the run. Any exception,
        /// including one from the Tray listing, ends the run with Status 900 and the exception
        /// message.
        /// </summary>
        public async Task<RetornosApiIXVINIA> SincronizarPedidosTray()
        {
            var retorno = new RetornosApiIXVINIA()
            {
                Sucesso = false,
                IdSite = string.Empty,
                Mensagens = new List<string>()
            };

            try
            {
                // The token comes back in IdSite. If the token call fails, the run stops before
                // any Tray request is made.
                var tokenRet = await GetToken();

                if (!tokenRet.Sucesso)
                {
                    retorno.Mensagens = tokenRet.Mensagens;
                    return retorno;
                }
                else
                {
                    _accessTokenApiIxvinia = tokenRet.IdSite;

                    var page = 0;
                    var total = 1;
                    var offset = 0;
                    // Statuses are comma-separated, and ObterPedidosPendentesTray trims each
                    // entry, so "1, 2" queries status=1 and then status=2.
                    var statusPedEmSeparacao = _configTrayEcommerce.StatusPedidosTray.Split(',');

                    if (statusPedEmSeparacao.Length > 0)
                    {
                        for (var loops = 0; loops < statusPedEmSeparacao.Length; loops++)
                        {
                            // total starts at 1, so the first page is always requested. Paging
                            // continues while the offset Tray reports stays below its reported
                            // total. A null result (a failed request or an empty body) ends this
                            // status.
                            while (offset < total)
                            {
                                // page is 0 before the first request, so the first call asks for
                                // page 1, which ObterPedidosPendentesTray sends without a page
                                // parameter.
                                page += 1;
                                var orders = ObterPedidosPendentesTray(page, statusPedEmSeparacao[loops]);

                                if (orders != null)
                                {
                                    // The page number is taken from the response, so the next
                                    // increment asks for the page after the one Tray returned.
                                    page = orders.Paging.page;
                                    total = orders.Paging.total;
                                    offset = orders.Paging.offset;
                                    TratarRetornoApi(orders);
                                }
                                else
                                {
                                    break;
                                }
                            }

                            // The counters are reset so the next status starts again from page 1
                            // with at least one request.
                            page = 0;
                            total = 1;
                            offset = 0;
                        }
                    }

                    // ordersNovas stays null when no page of any status held orders. The run then
                    // succeeds with only an informational message.
                    if (ordersNovas != null)
                    {
                        return TratarPedidosNovos();
                    }
                    else
                    {
                        retorno.Sucesso = true;
                        retorno.Mensagens.Add("Nenhum pedido novo a ser tratado!");
                        return retorno;
                    }

                }
            }
            catch (Exception ex)
            {
                return new RetornosApiIXVINIA { Status = 900, Mensagens = { ex.Message } };
            }
        }

        /// <summary>
        /// For each invoice the repository lists as pending, asks Tray whether the order already
        /// has an invoice and posts it when it does not. Once Tray has it, whether it was already
        /// there or was just posted, the invoice is marked synced, and only if that update succeeds
        /// is billing recorded on the integration order. Sucesso is set true only when there is
        /// nothing pending; otherwise the outcome is reported through Status.
        /// </summary>
        public async Task<RetornosApiIXVINIA> SincronizarNotas()
        {
            var retorno = new RetornosApiIXVINIA()
            {
                Sucesso = false,
                IdSite = string.Empty,
                Mensagens = new List<string>(),
                Status = 0
            };

            try
            {
                var notasPendenteSincronizacao = _notaFiscalEletronicaRepository.GetNotasPendentesSincronizacao();
                if (notasPendenteSincronizacao == null || notasPendenteSincronizacao.Count == 0)
                {
                    retorno.Sucesso = true;
                    retorno.Mensagens.Add("Nenhuma nota pendente de sincronização!");
                    return retorno;
                }

                foreach (var nota in notasPendenteSincronizacao)
                {
                    RetornosApiIXVINIA retornoAcao = null;
                    // ChecarExistenciaDadosNota returns only 200 or 404, or throws.
                    var retExiste = ChecarExistenciaDadosNota(nota);

                    if (retExiste == 404)
                    {
                        retornoAcao = EnviarDadosDaNota(nota);
                        if (retornoAcao.Sucesso)
                        {
                            // The invoice just posted is treated as present, so it is marked
                            // synced in this same pass.
                            retExiste = 200;
                        }
                    }

                    if (retExiste == 200)
                    {
                        if (_notaFiscalEletronicaRepository.AtualizaSincNotaFiscal(nota, true))
                        {
                            _trayIntegracaoPedidoRepository.SetarFaturamento(nota);
                        }

                    }
                    else
                    {
                        // This branch is reached only when the check gave 404 and
                        // EnviarDadosDaNota failed, so retornoAcao is always set here. An invoice
                        // found at once never gets here.
                        if (retornoAcao.Mensagens.Count > 0)
                        {
                            foreach (var mensagem in retornoAcao.Mensagens)
                            {
                                retorno.Mensagens.Add(mensagem);
                            }
                        }
                    }
                }

                // Messages are added only by failed posts, so Status 101 marks a run where at
                // least one post failed with a message. Otherwise Status is 100, even if a failed
                // post returned no messages.
                if (retorno.Mensagens.Count > 0)
                {
                    retorno.Status = 101;
                }
                else
                {
                    retorno.Status = 100;
                }
                return retorno;
            }
            catch (Exception ex)
            {
                // An exception while handling any invoice stops the remaining ones; invoices
                // already marked stay marked.
                return new RetornosApiIXVINIA { Status = 900, Mensagens = { ex.Message } };
            }
        }
        /// <summary>
        /// Asks IUtilService for a token at "{UrlApiIntegracaoIxvinia}/token" and returns its
        /// result as is. If an exception is thrown, it returns Status 400 with the message and an
        /// empty IdSite instead.
        /// </summary>
        public async Task<RetornosApiIXVINIA> GetToken()
        {
            var ret = new RetornosApiIXVINIA
            {
                Sucesso = false,
                IdSite = string.Empty,
                Status = 400
            };

            try
            {
                var uriApi = $"{_configTrayEcommerce.UrlApiIntegracaoIxvinia}/token";

                ret = await _utilService.GetToken(uriApi);
            }
            catch (Exception e)
            {
                ret.Status = 400;
                ret.Sucesso = false;
                ret.Mensagens = new List<string> { e.Message };
                ret.IdSite = string.Empty;
            }

            return ret;
        }

        #region Métodos Privados
        /// <summary>
        /// Builds the query from the access-key filters plus status and page, blocks on the GET and
        /// deserializes the body. Returns null when the request fails or the body is empty.
        /// Exceptions are rethrown as plain Exceptions; a WebException with a response gets its
        /// text from Utils.TratarWebException.
        /// </summary>
        private OrdersTrayList ObterPedidosPendentesTray(int pagina, string status)
        {
            try
            {
                OrdersTrayList result;

                // The filter list from Utils.ChecarValidadeChaveAcesso is extended with status and
                // page for this request only.
                var filtros = Utils.ChecarValidadeChaveAcesso(_chaveAcessoService);
                var filtroStatus = "status=" + status.Trim();

                filtros.Add(filtroStatus);

                if (pagina > 1)
                {
                    filtros.Add("page=" + pagina.ToString());
                }

                // Uri.EscapeUriString escapes the joined query as a whole and leaves & and = as
                // separators.
                var filter = Uri.EscapeUriString(string.Join("&", filtros.ToArray()));
                var urlApi = _configTrayEcommerce.UrlApiTray + "/orders?" + filter;

                // .Result blocks the calling thread until the request completes.
                var retornoGet = _utilService.GetAsync(urlApi, "Orders").Result;

                if (retornoGet.Sucesso && !string.IsNullOrEmpty(retornoGet.IdSite))
                {
                    // The response body travels in IdSite.
                    result = Newtonsoft.Json.JsonConvert.DeserializeObject<OrdersTrayList>(retornoGet.IdSite);
                }
                else
                {
                    result = null;
                }

                return result;
            }
            catch (System.Net.WebException webEx)
            {
                if (webEx.Response != null)
                {
                    throw new Exception(Utils.TratarWebException(webEx));
                }
                throw new Exception(webEx.Message);
            }
            catch (Exception ex)
            {
                throw new Exception("Erro ao obter pedidos pendentes Tray: " + ex.Message);
            }
        }
        /// <summary>
        /// Appends the orders of one page to ordersNovas; a page with a null or empty order list is
        /// ignored.
        /// </summary>
        private void TratarRetornoApi(OrdersTrayList ordersTray)
        {
            var orders = ordersTray.Orders;
            if (orders == null || orders.Count == 0)
            {
                return;
            }

            // This local loop is the index of the last filled slot, and -1 before the first write.
            // Example: with 3 orders held and 2 arriving, loop becomes 2, the array grows to 5 and
            // slots 3 and 4 are filled.
            var loop = -1;
            if (ordersNovas == null)
            {
                ordersNovas = new OrderList[orders.Count];
            }
            else
            {
                loop = ordersNovas.Length - 1;
                Array.Resize(ref ordersNovas, ordersNovas.Length + orders.Count);
            }

            foreach (var orderTrayList in orders)
            {
                loop++;
                // Only the Order inside each wrapper is kept.
                ordersNovas[loop] = orderTrayList.Order;
            }
        }
        /// <summary>
        /// For each collected order, fetches the complete data, rejects an order with an invalid
        /// Tray id, skips one already integrated and creates the rest in the ERP.
        /// QuantidadeRegistros counts every collected order, skipped ones included.
        /// </summary>
        private RetornosApiIXVINIA TratarPedidosNovos()
        {
            var retorno = new RetornosApiIXVINIA
            {
                Sucesso = false,
                IdSite = string.Empty,
                Mensagens = new List<string>(),
                QuantidadeRegistros = ordersNovas.Length
            };
            var totalPedidos = 0;
            var totalErros = 0;
            var ids = new List<int>();

            try
            {
                foreach (var order in ordersNovas)
                {
                    var retornoApiTray = GetDadosPedido(order.Id);
                    if (retornoApiTray.Sucesso && !string.IsNullOrEmpty(retornoApiTray.IdSite))
                    {
                        var orderOut = Newtonsoft.Json.JsonConvert.DeserializeObject<TrayDadosPedidoObj>(retornoApiTray.IdSite);
                        var orderCompleta = orderOut.Order;

                        // A missing or non-numeric id leaves codPedidoTray at 0, which is rejected
                        // just below.
                        int.TryParse(orderCompleta.Id, out var codPedidoTray);
                        if (codPedidoTray == 0)
                        {
                            var log = new IntegracaoTray
                            {
                                TipoIntegracao = "Pedido",
                                IdRegistroTray = string.Empty,
                                IdRegistroIxvinia = string.Empty,
                                Mensagem = "Pedido não integrado por não existir Código de pedido válido da Tray"
                            };

                            retorno.Mensagens.Add(log.Mensagem);
                            RegistrarLog(log);
                            totalErros++;
                            continue;
                        }

                        // The lookup by Tray order id prevents duplicates. An order integrated
                        // earlier has its Tray status sent again and counts neither as created nor
                        // as an error.
                        var orderIntegrada = _trayIntegracaoPedidoRepository.GetIntegracaoPedidoTray(codPedidoTray.ToString());
                        if (orderIntegrada != null)
                        {
                            var log = new IntegracaoTray
                            {
                                TipoIntegracao = "Pedido",
                                IdRegistroTray = codPedidoTray.ToString(),
                                IdRegistroIxvinia = orderIntegrada.IdPedidoGerado.ToString(),
                                Mensagem = $"Pedido Tray No: {codPedidoTray} já integrado no Pedido IXVINIA: {orderIntegrada.IdPedidoGerado}"
                            };
                            retorno.Mensagens.Add(log.Mensagem);
                            RegistrarLog(log);

                            AtualizarStatusPedidoTray(orderIntegrada);
                            continue;
                        }

                        // The list is emptied for each order, so only this order's errors are
                        // copied when it fails.
                        if (_mensagensErro == null)
                        {
                            _mensagensErro = new List<string>();
                        }
                        else
                        {
                            _mensagensErro.Clear();
                        }

                        var retGer = GerarPedido(orderCompleta);

                        if (retGer.Sucesso)
                        {
                            // The ERP id is read from the IdPedido field of the JSON that the post
                            // returned in IdSite.
                            dynamic retExpando = Newtonsoft.Json.JsonConvert.DeserializeObject<System.Dynamic.ExpandoObject>(retGer.IdSite);
                            ids.Add(DynamicUtil.ToInt(retExpando.IdPedido));
                            totalPedidos++;
                        }
                        else
                        {
                            // Copies _mensagensErro, not retGer.Mensagens. Warnings added during
                            // an order that succeeds (missing items, a failed note update) are not
                            // copied and stay only in the log.
                            if (_mensagensErro.Count > 0)
                            {
                                retorno.Mensagens.AddRange(_mensagensErro);
                            }
                            totalErros++;
                            continue;
                        }
                    }
                    else
                    {
                        // A failed detail request only adds its messages and counts as an error;
                        // the next order is still tried.
                        retorno.Mensagens.AddRange(retornoApiTray.Mensagens);
                        totalErros++;
                    }
                }

                // The run succeeds when no order failed; orders already integrated are no failure.
                retorno.Sucesso = totalErros == 0;
            }
            catch (Exception ex)
            {
                // An exception ends the loop, so the remaining orders are not tried. The ids
                // created so far are still reported below.
                retorno.Sucesso = false;
                retorno.Mensagens.Add(ex.Message);
            }

            if (ids != null && ids.Count > 0)
            {
                retorno.Mensagens.Add("Pedidos Gerados: " + string.Join(",", ids.ToArray()));
                // The ERP ids of the orders created go back in IdSite, comma-separated.
                retorno.IdSite = string.Join(",", ids.ToArray());
            }


            return retorno;
        }
        /// <summary>
        /// Fetches /orders/{id}/complete from Tray and returns the raw result with the body in
        /// IdSite. Exceptions are rethrown in the same way as in ObterPedidosPendentesTray.
        /// </summary>
        private RetornosApiIXVINIA GetDadosPedido(string id)
        {
            try
            {
                var filtros = Utils.ChecarValidadeChaveAcesso(_chaveAcessoService);
                // Only the first access filter is used in this URL, unlike the other Tray
                // requests, which join every filter.
                var urlApi = $"{_configTrayEcommerce.UrlApiTray}/orders/{id}/complete?{filtros[0]}";

                // loop is an instance field, so it is reset here for each order.
                loop = 0;

                var retornoGet = _utilService.GetAsync(urlApi, "Orders").Result;

                // On 401 the access key is refreshed and the request repeated, at most three times.
                // Setting loop to 3 ends the retries once one succeeds.
                if (!retornoGet.Sucesso && retornoGet.Status == 401)
                {
                    while (loop < 3)
                    {
                        loop++;
                        Utils.AtualizarChaveAcesso(_chaveAcessoService);
                        retornoGet = _utilService.GetAsync($"{_configTrayEcommerce.UrlApiTray}/orders/{id}/complete?{Utils.ChecarValidadeChaveAcesso(_chaveAcessoService)[0]}", "Orders").Result;
                        if (retornoGet.Sucesso)
                        {
                            loop = 3;
                        }
                    }
                }

                return retornoGet;
            }
            catch (System.Net.WebException webEx)
            {
                if (webEx.Response != null)
                {
                    throw new Exception(Utils.TratarWebException(webEx));
                }
                throw new Exception(webEx.Message);
            }
            catch (Exception ex)
            {
                throw new Exception("Erro ao obter pedidos pendentes Tray: " + ex.Message);
            }
        }
        /// <summary>
        /// Builds the ERP order from the Tray order and posts it to /v1/faturamento/pedido/add with
        /// the stored token. On success it saves the integration record and updates the Tray status
        /// and note. A failure returns Status 500 (no items, or none mapped), the post's own
        /// status, or 900 on an exception. Each failure is logged and added to _mensagensErro.
        /// </summary>
        private RetornosApiIXVINIA GerarPedido(TrayOrderObj order)
        {
            var ret = new RetornosApiIXVINIA
            {
                IdSite = string.Empty,
                Mensagens = new List<string>(),
                Status = 100,
                Sucesso = false
            };

            try
            {
                var log = new IntegracaoTray();

                var uriApi = _configTrayEcommerce.UrlApiIntegracaoIxvinia + "/v1/faturamento/pedido/add";

                // An order without items is rejected before any lookup or conversion.
                if (order.ProductsSold == null || order.ProductsSold.Count == 0)
                {
                    log.TipoIntegracao = "Pedido";
                    log.IdRegistroTray = order.Id;
                    log.IdRegistroIxvinia = string.Empty;
                    log.Mensagem = "Pedido Tray No: " + order.Id + " não será criado por não possuir Itens";
                    _mensagensErro.Add(log.Mensagem);
                    RegistrarLog(log);
                    ret.Mensagens.Add(log.Mensagem);
                    ret.Sucesso = false;
                    ret.Status = 500;
                    return ret;
                }

                // Each '.' is replaced by ',' before Convert.ToDecimal, which uses the current
                // culture, so a comma-decimal culture is assumed: "12.50" becomes "12,50" and then
                // 12.50. A malformed value throws and ends in the catch with Status 900.
                var valorFrete = Convert.ToDecimal(order.ShipmentValue.Replace('.', ','));
                var valorSubtotal = Convert.ToDecimal(order.PartialTotal.Replace('.', ','));
                var valorDesconto = Convert.ToDecimal(order.Discount.Replace('.', ','));
                var impostos = Convert.ToDecimal(order.Taxes.Replace('.', ','));
                var valorFinalPedido = Convert.ToDecimal(order.Total.Replace('.', ','));
                var nomeCupom = string.Empty;
                // TryParse leaves commission and coupon at 0 when their text does not parse.
                decimal.TryParse(order.TotalComission.Replace('.', ','), out var valorRepasses);
                decimal.TryParse(order.DiscountCoupon.Replace('.', ','), out var valorCupom);
                if (order.Coupon != null)
                {
                    // DiscountCoupon comes first; Coupon.Discount is read only when that gave 0.
                    if (valorCupom == 0)
                    {
                        decimal.TryParse(order.Coupon.Discount.Replace('.', ','), out valorCupom);
                    }

                    if (order.Coupon.Code != null)
                    {
                        nomeCupom = order.Coupon.Code;
                    }
                }

                // The coupon stands in for the discount only when the order has none. Example:
                // Discount "0.00" and DiscountCoupon "15.00" give ValorDescProdutos 15.00.
                if (valorDesconto == 0 && valorCupom > 0)
                {
                    valorDesconto = valorCupom;
                }

                // ProcurarCliente gives the entity code for the customer's CPF/CNPJ, or null when
                // the document is not numeric. Without a code, a new entity is built from the
                // customer data and sent with the order.
                string codEntidade = ProcurarCliente(order);

                EntidadeIntegracaoDto entidadeNova = null;
                if (string.IsNullOrEmpty(codEntidade))
                {
                    entidadeNova = MontarDadosEntidade(order);
                }

                var observacao = string.Empty;
                if (!string.IsNullOrEmpty(order.StoreNote))
                {
                    observacao = order.StoreNote;
                }

                // The coupon code is added to the store note. Example: note "Gift" and code
                // "PROMO10" give "Gift, PROMO10".
                if (!string.IsNullOrEmpty(nomeCupom))
                {
                    if (!string.IsNullOrEmpty(observacao))
                    {
                        observacao = observacao + ", " + nomeCupom;
                    }
                    else
                    {
                        observacao = nomeCupom;
                    }
                }

                // Company, payment condition and operation come from configuration. Vendor codes
                // of 0 are sent as null. The Tray id fills both NumPedCliente and CodOrigem, and
                // Taxes goes into ValorDespesas.
                var pedidoParaEnviar = new PedidoIntegracaoDto
                {
                    IdEmpresa = _configTrayEcommerce.IdEmpresa,
                    IdEntidade = codEntidade,
                    IdCondPagto = Convert.ToInt16(_configTrayEcommerce.CodCondPagtoPadrao),
                    IdOperacao = _configTrayEcommerce.CodOperacao,
                    TipoPedido = 0,
                    ValorDescProdutos = valorDesconto,
                    ValorDescServicos = 0,
                    ValorFrete = valorFrete,
                    ValorSeguro = 0,
                    ValorDespesas = impostos,
                    ValorOutrasDespesas = 0,
                    NumPedCliente = order.Id,
                    IdVendedorExterno = _configTrayEcommerce.CodVendExterno != 0 ? _configTrayEcommerce.CodVendExterno : new int?(),
                    IdVendedorInterno = _configTrayEcommerce.CodVendInterno != 0 ? _configTrayEcommerce.CodVendInterno : new int?(),
                    CodOrigem = order.Id,
                    Observacoes = observacao,
                    Itens = new List<PedidoIntegracaoItemDto>()
                };

                foreach (var productsSold in order.ProductsSold)
                {
                    var productSold = productsSold.ProductsSold;
                    var pedidoItem = new PedidoIntegracaoItemDto();

                    if (!string.IsNullOrEmpty(productSold.Reference))
                    {
                        // Convert.ToInt32 throws on a non-numeric Reference, which fails the whole
                        // order in the catch.
                        pedidoItem.IdProduto = Convert.ToInt32(productSold.Reference);
                    }
                    else
                    {
                        // Without a Reference, the Tray product id is mapped to an ERP product.
                        // Items with no mapping (null or 0) are left out of the order.
                        var idProdutoTray = _produtoRepository.GetIdProdutoByIdTray(productSold.ProductId);

                        if (idProdutoTray == null || idProdutoTray == 0)
                            continue;

                        pedidoItem.IdProduto = idProdutoTray;
                    }

                    pedidoItem.QuantPedida = Convert.ToDecimal(productSold.Quantity.Replace('.', ','));
                    pedidoItem.ValorBruto = Convert.ToDecimal(productSold.Price.Replace('.', ','));
                    pedidoItem.PercDesconto = 0;

                    pedidoParaEnviar.Itens.Add(pedidoItem);
                }

                // Example: with 3 products sold and 1 mapped, the order is still posted with 1
                // item and a warning. With none mapped, it fails with Status 500.
                if (pedidoParaEnviar.Itens.Count == 0)
                {
                    log.TipoIntegracao = "Pedido";
                    log.IdRegistroTray = order.Id;
                    log.IdRegistroIxvinia = string.Empty;
                    log.Mensagem = "Pedido Tray No: " + order.Id + " não será criado por não encontrar referência dos itens";
                    _mensagensErro.Add(log.Mensagem);
                    RegistrarLog(log);
                    ret.Mensagens.Add(log.Mensagem);
                    ret.Sucesso = false;
                    ret.Status = 500;
                    return ret;
                }
                else if (pedidoParaEnviar.Itens.Count != order.ProductsSold.Count)
                {
                    log.TipoIntegracao = "Pedido";
                    log.IdRegistroTray = order.Id;
                    log.IdRegistroIxvinia = string.Empty;
                    log.Mensagem = "Pedido Tray No: " + order.Id + " não encontrou todos os itens";
                    _mensagensErro.Add(log.Mensagem);
                    RegistrarLog(log);
                    // ret is replaced by the result of the post below, so this warning survives
                    // only in _mensagensErro and the log.
                    ret.Mensagens.Add(log.Mensagem);
                }


                // The new entity is attached only when no existing entity code was found.
                if (string.IsNullOrEmpty(pedidoParaEnviar.IdEntidade) && entidadeNova != null)
                {
                    pedidoParaEnviar.Entidade = entidadeNova;
                }

                string postString = Newtonsoft.Json.JsonConvert.SerializeObject(pedidoParaEnviar);
                // The post blocks until it completes and uses the token stored by
                // SincronizarPedidosTray.
                ret = _utilService.PostPedidoNovo(uriApi, postString, "Pedido", _accessTokenApiIxvinia).Result;

                if (ret.Sucesso)
                {
                    dynamic pedidoCriado;
                    var numEntidadeSistemaGerada = string.Empty;

                    pedidoCriado = Newtonsoft.Json.JsonConvert.DeserializeObject<System.Dynamic.ExpandoObject>(ret.IdSite);

                    // The integration row is saved first, and its IdRegistro comes from the
                    // repository. Then the Tray status and note are updated; neither result
                    // changes what this method returns.
                    Cli_TrayIntegracaoPedido pedidoIntegrado = CriarCliTrayIntegracaoPedido(postString, pedidoParaEnviar, pedidoCriado);
                    pedidoIntegrado.ItensIntegracao = CriarItensIntegracaoPedido(order.ProductsSold);
                    pedidoIntegrado.IdRegistro = _trayIntegracaoPedidoRepository.IncluirIntegracaoPedido(pedidoIntegrado);

                    AtualizarStatusPedidoTray(pedidoIntegrado);
                    AtualizarNumPedidoIxviniaNaTray(order, pedidoIntegrado.IdPedidoGerado, DynamicUtil.ToString(pedidoCriado.IdEntidade));
                }
                else
                {
                    log.TipoIntegracao = "Pedidos";
                    // The first message of the failed post becomes the log text.
                    log.Mensagem = ret.Mensagens[0];
                    log.IdRegistro = 0;
                    log.IdRegistroIxvinia = string.Empty;
                    log.IdRegistroTray = order.Id;
                    _mensagensErro.Add(log.Mensagem);
                    RegistrarLog(log);
                }

                return ret;
            }
            catch (Exception e)
            {
                // Any exception in building or posting the order, including one from
                // ProcurarCliente or a bad conversion, ends here with Status 900.
                var log = new IntegracaoTray
                {
                    TipoIntegracao = "Pedidos",
                    IdRegistroTray = order.Id,
                    IdRegistroIxvinia = string.Empty,
                    Mensagem = "Erro ao importar Pedido Tray No: " + order.Id + ": " + e.Message
                };
                _mensagensErro.Add(log.Mensagem);
                RegistrarLog(log);

                ret.Status = 900;
                ret.Mensagens.Add(log.Mensagem);
                ret.Sucesso = false;

                return ret;
            }
        }
        /// <summary>
        /// Takes the CPF when Type is "0" and the CNPJ otherwise, and strips dots, slashes and
        /// dashes. If the rest does not parse as a long (for example, when it is empty), it logs
        /// the problem and returns null; otherwise it returns the repository lookup. Exceptions are
        /// rethrown with a prefix.
        /// </summary>
        private string ProcurarCliente(TrayOrderObj order)
        {
            try
            {
                var numCpfCnpj = string.Empty;
                var cliente = order.Customer;
                if (cliente.Type.Equals("0"))
                {
                    numCpfCnpj = cliente.CPF.Replace(".", "").Replace("-", "");
                }
                else
                {
                    numCpfCnpj = cliente.CNPJ.Replace(".", "").Replace("/", "").Replace("-", "");
                }

                if (!long.TryParse(numCpfCnpj, out var valLong))
                {
                    var nroCliTray = cliente.Type.Equals("0") ? cliente.CPF : cliente.CNPJ;
                    var mensagem = "Problemas ao obter CNPJ/CPF do Cliente da Tray: Número: " + nroCliTray;

                    var log = new IntegracaoTray
                    {
                        TipoIntegracao = "Pedidos",
                        Mensagem = mensagem,
                        IdRegistroIxvinia = string.Empty,
                        IdRegistroTray = string.Empty
                    };
                    RegistrarLog(log);
                    return null;
                }

                return _entidadeRepository.GetEntidadeIntegracaoDtoPorCnpj(numCpfCnpj);
            }
            catch (Exception e)
            {
                throw new Exception("Erro ao obter Entidade do Pedido: " + e.Message);
            }
        }
        /// <summary>
        /// Builds a new ERP entity from the Tray customer alone. Type "0" gives a person ("F",
        /// contribuinte 0, IE indicator 9); any other type gives a company ("J", contribuinte 1, IE
        /// indicator 1 with a state inscription and 9 without). Names and address are uppercased
        /// and passed through Utils.RemoveCaracteresEspeciais.
        /// </summary>
        private static EntidadeIntegracaoDto MontarDadosEntidade(TrayOrderObj order)
        {
            var entidade = new EntidadeIntegracaoDto();
            var cliente = order.Customer;
            if (cliente.Type.Equals("0"))
            {
                entidade.TipoPessoa = "F";
                entidade.TipoContribuinte = 0;
                entidade.CPF_CNPJ = cliente.CPF.Replace(".", "").Replace("-", "");
                entidade.RazaoSocial = Utils.RemoveCaracteresEspeciais(cliente.Name.ToUpper());
                entidade.TipoIndicadorIE = 9; // Não Contribuinte
            }
            else
            {
                entidade.TipoPessoa = "J";
                entidade.TipoContribuinte = 1;
                entidade.CPF_CNPJ = cliente.CNPJ.Replace(".", "").Replace("/", "").Replace("-", "");
                // The company name is preferred, and the customer name is used when it is empty.
                entidade.RazaoSocial = !string.IsNullOrEmpty(cliente.CompanyName) ? Utils.RemoveCaracteresEspeciais(cliente.CompanyName.ToUpper()) : Utils.RemoveCaracteresEspeciais(cliente.Name.ToUpper());
                entidade.TipoIndicadorIE = !string.IsNullOrEmpty(cliente.StateInscription) ? (short)1 : (short)9;
            }

            entidade.Logradouro = Utils.RemoveCaracteresEspeciais(cliente.Address.ToUpper());
            entidade.Numero = cliente.Number;
            entidade.Complemento = Utils.RemoveCaracteresEspeciais(cliente.Complement.ToUpper());
            entidade.Bairro = Utils.RemoveCaracteresEspeciais(cliente.Neighborhood.ToUpper());
            entidade.NomeCidade = Utils.RemoveCaracteresEspeciais(cliente.City.ToUpper());
            entidade.UF = cliente.State.ToUpper();
            entidade.CEP = Utils.RemoveCaracteresEspeciais(cliente.ZipCode.Replace(".", "").Replace("-", ""));
            // The phone falls back to the cellphone when it is empty.
            entidade.Telefone = !string.IsNullOrEmpty(cliente.Phone) ? cliente.Phone : cliente.Cellphone;
            entidade.Email = cliente.Email;

            return entidade;
        }
        /// <summary>
        /// Maps the posted DTO and the ERP response to the integration row. The posted JSON is kept
        /// as is and also converted to XML under the root "Root". Response fields are read through
        /// ToString and TryParse, so a value that does not parse gives 0.
        /// </summary>
        private Cli_TrayIntegracaoPedido CriarCliTrayIntegracaoPedido(string postString, PedidoIntegracaoDto pedidoIxvinia, dynamic pedidoCriado)
        {
            var jsonConvertido = Newtonsoft.Json.JsonConvert.DeserializeXNode(postString, "Root");

            // Reading a member that the response JSON lacks from the ExpandoObject throws
            // RuntimeBinderException, which lands in GerarPedido's catch.
            int.TryParse(pedidoCriado.IdPedido.ToString(), out int idPedidoGerado);
            int.TryParse(pedidoCriado.IdEmpresa.ToString(), out int idEmpresaGerada);
            decimal.TryParse(pedidoCriado.ValorTotalPedido.ToString().Replace('.', ','), out decimal valorTotalPedido);
            decimal.TryParse(pedidoCriado.ValorProdutos.ToString().Replace('.', ','), out decimal valorProdutos);

            return new Cli_TrayIntegracaoPedido
            {
                IdRegistro = 0,
                IdPlataforma = (short)_configTrayEcommerce.CodigoPlataforma,
                IdPedidoOrigem = pedidoIxvinia.NumPedCliente.ToString(),
                IdPedidoGerado = idPedidoGerado,
                DataColeta = DateTime.Now,
                IdEmpresaPedidoGerado = idEmpresaGerada,
                CodCondPagto = pedidoIxvinia.IdCondPagto.ToString(),
                CodControle = 0,
                CodRastreio = string.Empty,
                DataFaturamento = null,
                EmpresaControle = 0,
                JsonPedido = postString,
                NumeroItens = pedidoIxvinia.Itens.Count,
                Observacoes = pedidoIxvinia.Observacoes,
                TotalPedido = valorTotalPedido,
                ValorDesconto = pedidoIxvinia.ValorDescProdutos.Value,
                ValorFrete = pedidoIxvinia.ValorFrete.Value,
                ValorProdutos = valorProdutos,
                XmlJsonPedido = jsonConvertido.ToString()
            };
        }
        /// <summary>
        /// Builds one item per product sold, including items dropped from the ERP order. An item
        /// without a Reference gets the product that its store id maps to, as in GerarPedido (0 when
        /// none). ValorTotal is quantity times price; 2 × 10.50 gives 21.00.
        /// </summary>
        private List<Cli_TrayIntegracaoPedidoItem> CriarItensIntegracaoPedido(List<TrayProductsSoldClass> productsSold)
        {
            var itens = new List<Cli_TrayIntegracaoPedidoItem>();

            foreach (var productSoldClass in productsSold)
            {
                var productSold = productSoldClass.ProductsSold;

                int.TryParse(productSold.Reference, out var idProduto);
                if (string.IsNullOrEmpty(productSold.Reference))
                    idProduto = _produtoRepository.GetIdProdutoByIdTray(productSold.ProductId) ?? 0;
                // TryParse turns a malformed quantity or price into 0, so that item's ValorTotal
                // is 0 and nothing throws.
                decimal.TryParse(productSold.Quantity.Replace('.', ','), out var quantidade);
                decimal.TryParse(productSold.Price.Replace('.', ','), out var valorUnitario);

                var itemIntegrado = new Cli_TrayIntegracaoPedidoItem
                {
                    IdProduto = idProduto,
                    IdProdutoSite = productSold.ProductId,
                    IdRegistroItem = 0,
                    IdRegistroPedido = 0,
                    Quantidade = quantidade,
                    ValorUnitario = valorUnitario,
                    ValorTotal = (quantidade * valorUnitario)
                };

                itens.Add(itemIntegrado);
            }

            return itens;
        }

        /// <summary>
        /// Returns 200 when Tray lists at least one invoice for the order, and 404 otherwise,
        /// including a failed or empty response. Exceptions are rethrown with the same message.
        /// </summary>
        private int ChecarExistenciaDadosNota(NotaFiscalEletronica nota)
        {
            try
            {
                var filtros = Utils.ChecarValidadeChaveAcesso(_chaveAcessoService);
                var urlApi = $"{_configTrayEcommerce.UrlApiTray}/orders/{nota.IdPedidoOrigem}/invoices/?{string.Join("&", filtros.ToArray())}";
                var retGetNota = _utilService.GetAsync(urlApi, "NotasFiscais").Result;

                if (retGetNota.Sucesso && !string.IsNullOrEmpty(retGetNota.IdSite))
                {
                    dynamic retExpando = Newtonsoft.Json.JsonConvert.DeserializeObject<System.Dynamic.ExpandoObject>(retGetNota.IdSite);
                    // If the response has no OrderInvoices member, reading it from the
                    // ExpandoObject throws RuntimeBinderException, which stops SincronizarNotas.
                    if (retExpando.OrderInvoices.Count > 0)
                    {
                        return 200;
                    }
                }
                return 404;
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
        }

        /// <summary>
        /// Sends a PUT that sets the order's status_id to StatusTrayPedidoIntegrado. It is used
        /// both after creating an order and for orders already integrated. An exception becomes a
        /// Status 500 result, and neither caller checks the result.
        /// </summary>
        private RetornosApiIXVINIA AtualizarStatusPedidoTray(Cli_TrayIntegracaoPedido pedidoIntegrado)
        {
            try
            {
                var filtros = Utils.ChecarValidadeChaveAcesso(_chaveAcessoService);
                var urlApi = $"{_configTrayEcommerce.UrlApiTray}/orders/{pedidoIntegrado.IdPedidoOrigem}?{string.Join("&", filtros.ToArray())}";
                var jsonData = "{ \"Order\" : {\"status_id\":\"" + _configTrayEcommerce.StatusTrayPedidoIntegrado.ToString() + "\" }}";
                return _utilService.PutAsync(urlApi, jsonData, "Orders").Result;
            }
            catch (Exception e)
            {
                var ret = new RetornosApiIXVINIA();

                ret.Sucesso = false;
                ret.IdSite = string.Empty;
                ret.Mensagens = new List<string> { "Erro ao atualizar status do pedido na Tray: " + e.Message };
                ret.Status = 500;

                return ret;
            }
        }
        /// <summary>
        /// Writes the ERP order number into the Tray order's customer_note. An exception is logged
        /// and added to _mensagensErro. ret is still the initial object at that point, so its
        /// Mensagens exists. GerarPedido ignores this result, so the order still counts as created.
        /// </summary>
        private RetornosApiIXVINIA AtualizarNumPedidoIxviniaNaTray(TrayOrderObj order, int idPedidoGerado, string codEntidade)
        {
            var ret = new RetornosApiIXVINIA
            {
                Sucesso = false,
                Status = 900,
                Mensagens = new List<string>(),
                IdSite = string.Empty
            };

            try
            {
                var filtros = Utils.ChecarValidadeChaveAcesso(_chaveAcessoService);
                var urlApi = $"{_configTrayEcommerce.UrlApiTray}/orders/{order.Id}?{string.Join("&", filtros.ToArray())}";
                // The store note becomes "<customer note> - <entity> - Pedido IXVINIA <id>".
                // JsonConvert.ToString quotes and escapes it for the JSON body.
                var novaObservacao = $"{order.CustomerNote} - {codEntidade} - Pedido IXVINIA {idPedidoGerado}";
                var jsonData = "{ \"Order\": {\"customer_note\": " + Newtonsoft.Json.JsonConvert.ToString(novaObservacao) + " }}";

                ret = _utilService.PutAsync(urlApi, jsonData, "Orders").Result;
            }
            catch (Exception e)
            {
                var log = new IntegracaoTray
                {
                    TipoIntegracao = "Pedidos",
                    Mensagem = "Erro ao registrar Número do pedido na Tray: " + e.Message,
                    IdRegistro = 0,
                    IdRegistroIxvinia = idPedidoGerado.ToString(),
                    IdRegistroTray = order.Id
                };

                _mensagensErro.Add(log.Mensagem);
                RegistrarLog(log);

                ret.Sucesso = false;
                ret.Status = 900;
                ret.IdSite = string.Empty;
                ret.Mensagens.Add(log.Mensagem);
            }

            return ret;
        }

        /// <summary>
        /// Builds the invoice JSON by hand and posts it to /orders/{IdPedidoOrigem}/invoices/. The
        /// XML is optional and is sent as an empty string when the invoice has none.
        /// </summary>
        private RetornosApiIXVINIA EnviarDadosDaNota(NotaFiscalEletronica nota)
        {
            var retorno = new RetornosApiIXVINIA
            {
                Sucesso = false,
                IdSite = string.Empty,
                Mensagens = new List<string>(),
                Status = 100
            };

            try
            {
                var filtros = Utils.ChecarValidadeChaveAcesso(_chaveAcessoService);
                var urlApi = $"{_configTrayEcommerce.UrlApiTray}/orders/{nota.IdPedidoOrigem}/invoices/?{string.Join("&", filtros.ToArray())}";

                var nfeXml = string.Empty;
                if (!string.IsNullOrEmpty(nota.NFeXML))
                {
                    nfeXml = AjustarXmlParaEnvio(nota.NFeXML);
                }

                var jsonData = "{";
                // The issue date is sent as, for example, "2024-03-05"; only the date part is
                // used.
                jsonData = jsonData + "\"issue_date\": \"" + nota.DataEmissao.ToString("yyyy-MM-dd") + "\", ";
                jsonData += $"\"number\": \"{nota.NumeroDocumento}\", ";
                jsonData = jsonData + "\"serie\":\"" + nota.Serie.Trim() + "\", ";
                // en-US formatting forces a decimal point whatever the server culture, so 1234.5
                // is sent as "1234.5".
                jsonData += string.Format(System.Globalization.CultureInfo.GetCultureInfo("en-US"), "\"value\":\"{0}\",", nota.ValorTotalNota);
                jsonData = jsonData + "\"key\":\"" + nota.NFeChaveAcesso + "\", ";
                jsonData += "\"link\":\"\", ";
                // AjustarXmlParaEnvio removes tabs and newlines and turns double quotes into
                // single quotes; JsonConvert.ToString quotes and escapes what is left (line feeds,
                // carriage returns, backslashes) for the JSON body.
                jsonData = jsonData + "  \"xml_danfe\": " + Newtonsoft.Json.JsonConvert.ToString(nfeXml);

                // The ProdutoCfop array is sent only when the invoice has items. Items without a
                // site product id are left out, and isFirst places the commas. If every item lacks
                // one, the array is sent empty.
                if (nota.ItensNota != null && nota.ItensNota.Count > 0)
                {
                    jsonData += ", \"ProdutoCfop\": [";

                    var isFirst = true;
                    foreach (var item in nota.ItensNota)
                    {
                        if (!string.IsNullOrEmpty(item.IdProdutoSite))
                        {
                            if (isFirst)
                            {
                                jsonData += " {";
                                isFirst = false;
                            }
                            else
                            {
                                jsonData += ", {";
                            }

                            jsonData = jsonData + "\"product_id\":\"" + item.IdProdutoSite.Trim() + "\", ";
                            // Dots are removed from the CFOP, so "5.102" is sent as "5102".
                            jsonData = jsonData + "\"cfop\":\"" + item.IdCFOP.Trim().Replace(".", "") + "\"";
                            jsonData += " }";
                        }
                    }

                    jsonData += " ]";
                }

                jsonData += " }";

                // The post result replaces retorno and is returned unchanged.
                retorno = _utilService.PostAsync(urlApi, jsonData, "fiNotaFiscal").Result;
            }
            catch (Exception e)
            {
                retorno.Mensagens.Add(e.Message);
                retorno.Sucesso = false;
                retorno.Status = 900;
            }

            return retorno;
        }
        private string AjustarXmlParaEnvio(string xmlEnvio)
        {
            // Only Environment.NewLine is removed, so on Windows a lone "\n" in the XML stays (and
            // is escaped in the JSON body).
            return xmlEnvio.Replace("\t", "").Replace(System.Environment.NewLine, "").Replace('"', '\'');
        }

        /// <summary>
        /// Stamps the time and saves the log entry. A failed save never propagates; only the log
        /// object's Mensagem is replaced by the exception text. Callers have already copied the
        /// original text into their lists by then.
        /// </summary>
        private void RegistrarLog(IntegracaoTray log)
        {
            log.DataHora = DateTime.Now;
            try
            {
                _integracaoTrayRepository.Salvar(log);
            }
            catch (Exception ex)
            {
                log.Mensagem = ex.Message;
            }
        }
        #endregion


    }
}
