/*
 * Runs a four-stage data exchange with an HTTP API on a BackgroundWorker and shows the current
 * settings in labels. DoWork starts the worker, whose handler calls the products, stock, orders
 * and invoices routes in turn and checks CancellationPending between stages. Each stage sends GET
 * requests to _urlApiBase plus a route, deserializes the body as ResultLanriZo and reports counts
 * through EnviarMensagem, which forwards to SendLogEvent. Products and stock repeat the same
 * request while the server reports a next page; orders and invoices send one request. When the
 * handler returns, RunWorkerCompleted raises SendWorkCompletedEvent.
 */
using IntegracaoB2B.Common.Models;
using IntegracaoB2B.Common.Models.PortalLanriZo;
using System.Net.Http.Json;
using System.Windows.Forms;

namespace IntegracaoB2B.Components.LanriZo
{
    public partial class ucLanriZo : ucIntegrador
    {
        /// <summary>
        /// Read only in the constructor to fill the labels; the requests below are built from
        /// _urlApiBase, not from UrlApiLanriZo.
        /// </summary>
        private readonly IConfigLanriZo _configLanriZo;
        /// <summary>
        /// Each route is appended with plain concatenation and no separator, so any slash between
        /// base and route must already be at the end of this value.
        /// </summary>
        private readonly string _urlApiBase;

        public ucLanriZo(IConfigLanriZo configLanriZo, string urlApiBase)
        {
            // Must run before the label assignments below, because it creates the label instances;
            // without it those lines would throw NullReferenceException.
            InitializeComponent();
            _urlApiBase = urlApiBase;

            _configLanriZo = configLanriZo;

            labelUrlApi.Text = _configLanriZo.UrlApiLanriZo;
            labelPrecoEspecifico.Text = $"Preço {_configLanriZo.PrecoSelecionado}";

            labelIdEmpresa.Text = _configLanriZo.IdEmpresa.ToString();
        }

        /// <summary>
        /// BackgroundWorker.RunWorkerAsync throws InvalidOperationException if the worker is
        /// already running, so a caller can check IsBusy first.
        /// </summary>
        public override void DoWork()
        {
            BWLanriZo.RunWorkerAsync();
        }

        public override void CancelWork()
        {
            // Only sets CancellationPending (the designer enables WorkerSupportsCancellation); the
            // handler sees it at its next check, and a request already in flight runs to its end
            // or its ten-minute timeout.
            BWLanriZo.CancelAsync();
        }

        public override bool IsBusy()
        {
            return BWLanriZo.IsBusy;
        }

        #region Eventos

        private void BWLanriZo_DoWork(object? sender, System.ComponentModel.DoWorkEventArgs e)
        {
            // Runs on a thread-pool thread. If cancellation is already pending, the handler
            // returns before the try block, so no end-of-run message is logged for that case.
            SendLogEvent($"Inicio da Sincronização: {DateTime.Now.ToShortDateString()} às {DateTime.Now.ToLongTimeString()}", true);
            if (BWLanriZo.CancellationPending)
            {
                e.Cancel = true;
                SendLogEvent("Sincronização Cancelada", false);
                // Re-requests cancellation on the same worker; e.Cancel is what marks the run as
                // cancelled in the completed event.
                CancelWork();
                return;
            }

            try
            {
                // Stages always run in this order: products, stock, orders, invoices. Between
                // stages, a pending cancel is logged, flagged on e and ends the run.
                SincronizarProdutos(e);

                if (BWLanriZo.CancellationPending)
                {
                    e.Cancel = true;
                    SendLogEvent("Sincronização Cancelada", false);
                    CancelWork();
                    return;
                }

                SincronizarEstoque(e);

                if (BWLanriZo.CancellationPending)
                {
                    e.Cancel = true;
                    SendLogEvent("Sincronização Cancelada", false);
                    CancelWork();
                    return;
                }

                SincronizarPedidos(e);
                if (BWLanriZo.CancellationPending)
                {
                    e.Cancel = true;
                    SendLogEvent("Sincronizacao Cancelada", false);
                    CancelWork();
                    return;
                }

                SincronizarNotas(e);

                if (BWLanriZo.CancellationPending)
                {
                    e.Cancel = true;
                    SendLogEvent("Sincronização Cancelada", false);
                    CancelWork();
                    return;
                }

                // Delays the end of the run by one second after all four stages finish.
                Thread.Sleep(1000);
            }
            catch (Exception ex)
            {
                // Any exception escaping a stage is logged and swallowed, so RunWorkerCompleted
                // receives no Error for it.
                SendLogEvent(ex.Message, false);
            }
            finally
            {
                // Also runs on the cancel returns inside try, so a run cancelled between stages
                // still logs its end time.
                SendLogEvent($"Término da Sincronização: {DateTime.Now.ToShortDateString()} às {DateTime.Now.ToLongTimeString()}", true);
            }
        }

        private void BWLanriZo_RunWorkerCompleted(object? sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            // Raised the same way for finished, cancelled and failed runs; the event arguments are
            // not inspected.
            SendWorkCompletedEvent();
        }

        #endregion

        #region Métodos

        /// <summary>
        /// Repeats a GET to the same URL; the page number is only counted locally and is not sent.
        /// The loop continues while no request has succeeded yet, or while ExisteProximaPagina is
        /// true and fewer than three pages reported record errors. Failures are counted in total,
        /// not in a row: the third failed request ends the stage. After a failure, the previous
        /// page's result decides whether to try again.
        /// </summary>
        private ResultLanriZo? SincronizarProdutos(System.ComponentModel.DoWorkEventArgs e)
        {
            ResultLanriZo? resultado = null;

            var inicio = DateTime.Now;
            int pagina = 0, requisicoesComFalha = 0, paginasComErroRegistro = 0;

            using (var cliente = new HttpClient())
            {
                cliente.Timeout = TimeSpan.FromMinutes(10);

                SendLogEvent("Sincronização Produtos iniciada...", true);

                do
                {
                    if (BWLanriZo.CancellationPending)
                    {
                        e.Cancel = true;
                        SendLogEvent("Sincronização de Produtos Cancelada", false);
                        CancelWork();
                        break;
                    }

                    try
                    {
                        pagina++;
                        // Reset for each page, so every log line shows the duration of that single
                        // request.
                        inicio = DateTime.Now;

                        var requestUrl = _urlApiBase + "LanriZo/Produto/SincronizarProdutos";
                        // Blocking on .Result happens on the worker thread, not the UI thread.
                        // Errors from the task, including the timeout, arrive wrapped in
                        // AggregateException, whose Message is what gets logged.
                        using (HttpResponseMessage response = cliente.GetAsync(requestUrl).Result)
                        {
                            var conteudo = response.Content.ReadAsStringAsync().Result;
                            if (response.IsSuccessStatusCode)
                            {
                                // If the body is the JSON literal null, Deserialize returns null
                                // and the next line throws, which the catch below counts as a
                                // failed request.
                                resultado = System.Text.Json.JsonSerializer.Deserialize<ResultLanriZo>(conteudo)!;

                                // Records sent minus records updated; for example, 10 records with
                                // 8 updated gives 2, which counts this page toward the limit of
                                // three pages with errors.
                                var totalErros = resultado.QuantidadeRegistros - resultado.TotalAtualizados;
                                EnviarMensagem("Produtos", pagina, resultado.QuantidadeRegistros, resultado.TotalAtualizados, totalErros, inicio, resultado.MensagemRetorno);
                                if (totalErros > 0) paginasComErroRegistro++;
                            }
                            else
                            {
                                // Turns a non-success status into an exception so it goes through
                                // the same failure counting as a network error.
                                throw new Exception($"{response.StatusCode} {conteudo}");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        SendLogEvent($"Erro na sincronização da Página: {pagina}. Início: {inicio.ToLongTimeString()} - Mensagem: {ex.Message}", false);
                        requisicoesComFalha++;
                        if (requisicoesComFalha >= 3)
                        {
                            SendLogEvent($"Operação Abortada. {requisicoesComFalha} Páginas com erros", false);
                            e.Cancel = true;
                            break;
                        }
                    }
                } while (resultado == null || (resultado.ExisteProximaPagina != null && resultado.ExisteProximaPagina.Value && paginasComErroRegistro < 3));
                
            }

            SendLogEvent("Sincronização Produtos encerrada...", true);
            return resultado;
        }

        /// <summary>
        /// Same paging and failure rules as the product stage, using the stock route.
        /// </summary>
        private ResultLanriZo? SincronizarEstoque(System.ComponentModel.DoWorkEventArgs e)
        {
            ResultLanriZo? resultado = null;
            
            var inicio = DateTime.Now;
            int pagina = 0, requisicoesComFalha = 0, paginasComErroRegistro = 0;

            using (var cliente = new HttpClient())
            {
                cliente.Timeout = TimeSpan.FromMinutes(10);

                // Set once for the whole stage, so every page's log line shows the stage start
                // time rather than the page start time.
                inicio = DateTime.Now;

                SendLogEvent("Sincronização Estoque iniciada...", true);

                do
                {
                    if (BWLanriZo.CancellationPending)
                    {
                        e.Cancel = true;
                        SendLogEvent("Sincronização de Estoque Cancelada", false);
                        CancelWork();
                        break;
                    }

                    try
                    {
                        pagina++;

                        var requestUrl = _urlApiBase + "LanriZo/Produto/SincronizarEstoque";
                        using (HttpResponseMessage response = cliente.GetAsync(requestUrl).Result)
                        {
                            var conteudo = response.Content.ReadAsStringAsync().Result;
                            if (response.IsSuccessStatusCode)
                            {
                                resultado = System.Text.Json.JsonSerializer.Deserialize<ResultLanriZo>(conteudo)!;

                                var totalErros = resultado.QuantidadeRegistros - resultado.TotalAtualizados;
                                EnviarMensagem("Estoque", pagina, resultado.QuantidadeRegistros, resultado.TotalAtualizados, totalErros, inicio, resultado.MensagemRetorno);
                                if (totalErros > 0) paginasComErroRegistro++;
                            }
                            else
                            {
                                throw new Exception($"{response.StatusCode} {conteudo}");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        SendLogEvent($"Erro na sincronização da Página: {pagina}. Início: {inicio.ToLongTimeString()} - Mensagem: {ex.Message}", false);
                        requisicoesComFalha++;
                        if (requisicoesComFalha >= 3)
                        {
                            SendLogEvent($"Operação Abortada. {requisicoesComFalha} Páginas com erros", false);
                            e.Cancel = true;
                            break;
                        }
                    }
                } while (resultado == null || (resultado.ExisteProximaPagina != null && (bool)resultado.ExisteProximaPagina && paginasComErroRegistro < 3));
            }

            SendLogEvent("Sincronização de Estoque encerrada...", true);
            return resultado;
        }

        /// <summary>
        /// Sends one request with no paging, so the logged page number stays 0.
        /// </summary>
        private ResultLanriZo? SincronizarPedidos(System.ComponentModel.DoWorkEventArgs e)
        {
            ResultLanriZo? resultado = null;

            int pagina = 0, totalErros = 0, requisicoesComFalha = 0;

            using (var cliente = new HttpClient())
            {
                cliente.Timeout = TimeSpan.FromMinutes(10);

                DateTime inicio = DateTime.Now;

                SendLogEvent("Sincronizacao de Pedidos iniciada...", true);

                if (BWLanriZo.CancellationPending)
                {
                    e.Cancel = true;
                    SendLogEvent($"Sincronização de Pedidos cancelada", false);
                    CancelWork();
                    // Returns null before any request and skips the closing log line below.
                    return resultado;
                }

                try
                {
                    var requestUrl = _urlApiBase + "LanriZo/Pedido/SincronizarPedidos";
                    using (HttpResponseMessage response = cliente.GetAsync(requestUrl).Result)
                    {
                        var conteudo = response.Content.ReadAsStringAsync().Result;
                        if (response.IsSuccessStatusCode)
                        {
                            resultado = System.Text.Json.JsonSerializer.Deserialize<ResultLanriZo>(conteudo)!;

                            totalErros = resultado.QuantidadeRegistros - resultado.TotalAtualizados;
                            EnviarMensagem("Pedidos", pagina, resultado.QuantidadeRegistros, resultado.TotalAtualizados, totalErros, inicio, resultado.MensagemRetorno);
                        }
                        else
                        {
                            throw new Exception($"{response.StatusCode} {conteudo}");
                        }
                    }
                }
                catch (Exception ex)
                {
                    SendLogEvent($"Erro na sincronização de Pedido. Início: {inicio.ToLongTimeString()} - Mensagem: {ex.Message}", false);
                    requisicoesComFalha++;
                    if (requisicoesComFalha >= 3)
                    {
                        SendLogEvent("Operação Abortada por excesso de erros", false);
                        e.Cancel = true;
                    }
                }
            }

            SendLogEvent("Sincronização de Pedidos encerrada", true);
            return resultado;
        }

        /// <summary>
        /// Same single-request flow as the order stage, sent to the invoice route.
        /// </summary>
        private ResultLanriZo? SincronizarNotas(System.ComponentModel.DoWorkEventArgs e)
        {
            ResultLanriZo? resultado = null;

            int pagina = 0, totalErros = 0, requisicoesComFalha = 0;

            using (var cliente = new HttpClient())
            {
                cliente.Timeout = TimeSpan.FromMinutes(10);

                DateTime inicio = DateTime.Now;

                SendLogEvent("Sincronizacao de Notas iniciada...", true);

                if (BWLanriZo.CancellationPending)
                {
                    e.Cancel = true;
                    SendLogEvent($"Sincronização de Notas cancelada", false);
                    CancelWork();
                    return resultado;
                }

                try
                {
                    var requestUrl = _urlApiBase + "LanriZo/Pedido/SincronizarNotas";
                    using (HttpResponseMessage response = cliente.GetAsync(requestUrl).Result)
                    {
                        var conteudo = response.Content.ReadAsStringAsync().Result;
                        if (response.IsSuccessStatusCode)
                        {
                            resultado = System.Text.Json.JsonSerializer.Deserialize<ResultLanriZo>(conteudo)!;

                            totalErros = resultado.QuantidadeRegistros - resultado.TotalAtualizados;
                            EnviarMensagem("Notas", pagina, resultado.QuantidadeRegistros, resultado.TotalAtualizados, totalErros, inicio, resultado.MensagemRetorno);
                        }
                        else
                        {
                            throw new Exception($"{response.StatusCode} {conteudo}");
                        }
                    }
                }
                catch (Exception ex)
                {
                    SendLogEvent($"Erro na sincronização de Notas. Início: {inicio.ToLongTimeString()} - Mensagem: {ex.Message}", false);
                    requisicoesComFalha++;
                    if (requisicoesComFalha >= 3)
                    {
                        SendLogEvent("Operação Abortada por excesso de erros", false);
                        e.Cancel = true;
                    }
                }
            }

            SendLogEvent("Sincronização de Notas encerrada", true);
            return resultado;
        }
        /// <summary>
        /// Builds one log line per request. The end time is read here, so the gap between inicio
        /// and the time of this call is the elapsed time shown. The "##0" format prints 0 as "0"
        /// and 12 as "12". The Retorno part is added only when the server message is neither null
        /// nor empty.
        /// </summary>
        private void EnviarMensagem(string tipo, int pagina, int totalReg, int totalAtu, int totalErros, DateTime inicio, string mensagemRetorno = null)
        {
            string msg = string.Empty;
            if (!string.IsNullOrEmpty(mensagemRetorno))
            {
                msg =
                $"Sincronização {tipo}: Página: {pagina:##0} - Início: {inicio.ToLongTimeString()} - Término: {DateTime.Now.ToLongTimeString()} - Total Registros: {totalReg} - Total Atualizados: {totalAtu} - Total Erros: {totalErros} - Retorno: { mensagemRetorno }";
            }
            else
            {
                msg =
                $"Sincronização {tipo}: Página: {pagina:##0} - Início: {inicio.ToLongTimeString()} - Término: {DateTime.Now.ToLongTimeString()} - Total Registros: {totalReg} - Total Atualizados: {totalAtu} - Total Erros: {totalErros}";

            }
            SendLogEvent(msg, true);
        }
        #endregion
    }
}
