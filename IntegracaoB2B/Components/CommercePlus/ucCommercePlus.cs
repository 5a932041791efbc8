/*
 * Runs a CommercePlus synchronization on a BackgroundWorker and reports progress as log lines. The
 * host starts, cancels and polls the work through DoWork, CancelWork and IsBusy. The worker then
 * calls SincronizarProdutos, SincronizarEstoque, SincronizarPedidos and SincronizarNotas in that
 * fixed order, checking for cancellation between each step. Each of these methods pages through
 * its own GET endpoint under the base URL until the response reports no next page, and logs each
 * page's counts through EnviarMensagem. The only state they share is the read-only config and base
 * URL set in the constructor, plus the worker's CancellationPending flag.
 */
using System.ComponentModel;
using System.Net.Http.Json;
using System.Text.Json;
using IntegracaoB2B.Common.Models.PortalCommercePlus;

namespace IntegracaoB2B.Components.CommercePlus
{
    public partial class ucCommercePlus : ucIntegrador
    {
        /// <summary>
        /// Feeds only the labels built in the constructor; the request URLs below are not built
        /// from it.
        /// </summary>
        private readonly IConfigCommercePlus _configCommercePlus;
        /// <summary>
        /// Prefix of every request URL. Paths such as "CommercePlus/Produto/SincronizarProdutos"
        /// are appended with plain concatenation, so the value needs its own trailing slash.
        /// </summary>
        private readonly string _urlApiBase;

        public ucCommercePlus(IConfigCommercePlus configCommercePlus, string urlApiBase)
        {
            InitializeComponent();
            _configCommercePlus = configCommercePlus;
            _urlApiBase = urlApiBase;

            // The label shows the configured UrlApiCommercePlus, while requests actually go to
            // _urlApiBase.
            LblUrlApi.Text = _configCommercePlus.UrlApiCommercePlus;
            // A null PrecoVendaSelecionado shows "Não Atualizar Preço de Venda"; a value of 2, for
            // example, shows "Preço 2".
            LblPrecoEspecifico.Text = !_configCommercePlus.PrecoVendaSelecionado.HasValue ? "Não Atualizar Preço de Venda" : $"Preço {_configCommercePlus.PrecoVendaSelecionado.Value}";
            LblIdEmpresa.Text = _configCommercePlus.IdEmpresa.ToString();
        }

        #region DoWork Events

        /// <summary>
        /// BackgroundWorker.RunWorkerAsync throws InvalidOperationException if the worker is still
        /// busy, so callers should check IsBusy first.
        /// </summary>
        public override void DoWork()
        {
            BWCommercePlus.RunWorkerAsync();
        }

        /// <summary>
        /// Only sets CancellationPending; the running work stops at its next check, which comes
        /// before each page request and between the four steps.
        /// </summary>
        public override void CancelWork()
        {
            BWCommercePlus.CancelAsync();
        }

        /// <summary>
        /// Stays true until BWCommercePlus_RunWorkerCompleted has been queued, including the final
        /// one-second pause in DoWork.
        /// </summary>
        public override bool IsBusy()
        {
            return BWCommercePlus.IsBusy;
        }

        #endregion

        #region BackgroundWorker - DoWork Events

        /// <summary>
        /// Runs on the worker thread, so the blocking .Result calls in the sync methods never block
        /// the UI thread. The flag passed to SendLogEvent is true for progress lines and false for
        /// cancellation and error lines.
        /// </summary>
        private void BWCommercePlus_DoWork(object sender, DoWorkEventArgs e)
        {
            SendLogEvent("Início da Sincronização: " + DateTime.Now.ToLongTimeString(), true);

            // A cancel requested before the run starts ends it here, after only the start line has
            // been logged; the finally block below is not reached, so no end line is written.
            if (BWCommercePlus.CancellationPending)
            {
                // Cancelled the job
                e.Cancel = true;
                SendLogEvent("Sincronização Cancelada!", false);
                CancelWork();
                return;
            }

            // Each step handles its own page failures internally. This catch only logs what
            // escapes them, and any later steps are then skipped.
            try
            {
                // The returned results are not read here. The step's outcome reaches the user only
                // through its log lines.
                SincronizarProdutos(e);

                // This check tests CancellationPending, so it sees a cancel requested through
                // CancelWork while the step was running.
                if (BWCommercePlus.CancellationPending)
                {
                    // Cancelled the job
                    e.Cancel = true;
                    SendLogEvent("Sincronização Cancelada!", false);
                    CancelWork();
                    return;
                }

                SincronizarEstoque(e);

                if (BWCommercePlus.CancellationPending)
                {
                    // Cancelled the job
                    e.Cancel = true;
                    SendLogEvent("Sincronização Cancelada!", false);
                    CancelWork();
                    return;
                }

                SincronizarPedidos(e);

                if (BWCommercePlus.CancellationPending)
                {
                    // Cancelled the job
                    e.Cancel = true;
                    SendLogEvent("Sincronização Cancelada!", false);
                    CancelWork();
                    return;
                }

                SincronizarNotas(e);

                if (BWCommercePlus.CancellationPending)
                {
                    // Cancelled the job
                    e.Cancel = true;
                    SendLogEvent("Sincronização Cancelada!", false);
                    CancelWork();
                    return;
                }

                // Keeps the worker busy one more second before completion, so IsBusy stays true
                // during that pause.
                Thread.Sleep(1000);
            }
            catch (Exception ex)
            {
                SendLogEvent(ex.Message, false);
            }
            finally
            {
                // Also runs after a cancellation that happens between steps, because those returns
                // are inside the try.
                SendLogEvent("Término da Sincronização: " + DateTime.Now.ToLongTimeString(), true);
            }
        }

        /// <summary>
        /// Raised after DoWork returns, whether the run finished, was cancelled or failed, and
        /// reports the end through SendWorkCompletedEvent.
        /// </summary>
        private void BWCommercePlus_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            SendWorkCompletedEvent();
        }

        #endregion

        /// <summary>
        /// Sincronizar todos os produtos (ativos e inativos) do CommercePlus para a Talbevik
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        private ResultIntegracaoCommercePlus? SincronizarProdutos(DoWorkEventArgs e)
        {
            // Holds the last successfully parsed page. It stays null if no page succeeded, and it
            // keeps the previous page's value after a failed request.
            ResultIntegracaoCommercePlus? resultIntegracao = null;
            var inicio = DateTime.Now;
            // Increased before each request, so the first page is 1. Here it only labels the log
            // lines, because the products URL does not change between passes.
            int pagina = 0;
            // Counts failures across the whole loop and is never reset by a later success. For
            // example, pages 2, 5 and 9 failing ends the loop at page 9.
            int paginasComErros = 0;

            // One client serves every page of this step and is disposed when the method returns.
            using var httpClient = new HttpClient();
            // Each request may take up to ten minutes. A timeout surfaces as an exception and
            // counts as a failed page.
            httpClient.Timeout = TimeSpan.FromMinutes(10);

            while (true)
            {
                #region Verificar Cancelamento

                if (BWCommercePlus.CancellationPending)
                {
                    // Cancelled the job
                    e.Cancel = true;
                    SendLogEvent("Sincronização Cancelada!", false);
                    CancelWork();
                    break;
                }

                #endregion

                try
                {
                    #region Sincronizar Página

                    // Incremented before the request, so a failed page still consumes its number
                    // and the next pass uses the next one.
                    pagina++;

                    inicio = DateTime.Now;

                    // Sends the same GET on every pass; the endpoint itself decides which page it
                    // returns.
                    using var response = httpClient.GetAsync(_urlApiBase + "CommercePlus/Produto/SincronizarProdutos").Result;
                    // The body is read before the status check, so the error text from a failed
                    // response can go into the exception message.
                    var conteudoRetorno = response.Content.ReadAsStringAsync().Result;

                    if (response.IsSuccessStatusCode)
                    {
                        // Deserialize uses default options, so the JSON property names must match
                        // the C# names exactly, including case.
                        resultIntegracao = JsonSerializer.Deserialize<ResultIntegracaoCommercePlus>(conteudoRetorno);
                        // Records not updated are counted as errors. For example, 50 records with
                        // 47 updated gives 3 errors.
                        var totalErros = resultIntegracao!.QuantidadeRegistros - resultIntegracao.TotalAtualizados;
                        EnviarMensagem("Produto", pagina, resultIntegracao.QuantidadeRegistros, resultIntegracao.TotalAtualizados, totalErros, inicio);
                    }
                    else
                        throw new Exception($"{response.StatusCode} {conteudoRetorno}");

                    #endregion

                    #region Sem Próxima página

                    // Both null and false end the loop, so only an explicit true asks for another
                    // page.
                    if (resultIntegracao.ExisteProximaPagina == null || resultIntegracao.ExisteProximaPagina != null && !resultIntegracao.ExisteProximaPagina.Value)
                        break;

                    #endregion
                }
                catch (Exception ex)
                {
                    // A failed page never reaches the next-page check, so the loop tries again on
                    // the following pass.
                    SendLogEvent($"Erro na sincronização da Página: {pagina}. Início: {inicio.ToLongTimeString()} - Mensagem: {ex.Message}", false);
                    paginasComErros++;
                    // On the third failure, this loop alone also sets e.Cancel before stopping.
                    if (paginasComErros >= 3)
                    {
                        SendLogEvent($"Operação Abortada. {paginasComErros} Páginas com erros", false);
                        e.Cancel = true;
                        break;
                    }
                }
            }

            // Returns the last page's result, or null when no page succeeded or the step was
            // cancelled before its first request.
            return resultIntegracao;
        }

        /// <summary>
        /// Sincronizar o Estoque de Produtos Ativos do CommercePlus para Talbevik
        /// </summary>
        /// <returns></returns>
        private ResultIntegracaoCommercePlus? SincronizarEstoque(DoWorkEventArgs e)
        {
            ResultIntegracaoCommercePlus? resultIntegracao = null;
            var inicio = DateTime.Now;
            int pagina = 0;
            int paginasComErros = 0;

            // Same paging, cancellation and three-failure rules as SincronizarProdutos, applied to
            // the stock endpoint.
            using var httpClient = new HttpClient();
            httpClient.Timeout = TimeSpan.FromMinutes(10);

            while (true)
            {
                #region Verificar Cancelamento

                if (BWCommercePlus.CancellationPending)
                {
                    // Cancelled the job
                    e.Cancel = true;
                    SendLogEvent("Sincronização Cancelada!", false);
                    CancelWork();
                    break;
                }

                #endregion

                try
                {
                    #region Sincronizar Página

                    pagina++;

                    inicio = DateTime.Now;

                    // Like the products step, this URL carries no page number, so pagina only
                    // labels the log lines.
                    using var response = httpClient.GetAsync(_urlApiBase + "CommercePlus/Produto/SincronizarEstoque").Result;
                    var conteudoRetorno = response.Content.ReadAsStringAsync().Result;

                    if (response.IsSuccessStatusCode)
                    {
                        resultIntegracao = JsonSerializer.Deserialize<ResultIntegracaoCommercePlus>(conteudoRetorno);
                        var totalErros = resultIntegracao!.QuantidadeRegistros - resultIntegracao.TotalAtualizados;
                        EnviarMensagem("Estoque", pagina, resultIntegracao.QuantidadeRegistros, resultIntegracao.TotalAtualizados, totalErros, inicio);
                    }
                    else
                        throw new Exception($"{response.StatusCode} {conteudoRetorno}");

                    #endregion

                    #region Sem Próxima página

                    if (resultIntegracao.ExisteProximaPagina == null || resultIntegracao.ExisteProximaPagina != null && !resultIntegracao.ExisteProximaPagina.Value)
                        break;

                    #endregion
                }
                catch (Exception ex)
                {
                    SendLogEvent($"Erro na sincronização da Página: {pagina}. Início: {inicio.ToLongTimeString()} - Mensagem: {ex.Message}", false);
                    paginasComErros++;
                    // Stops the stock loop after three failures without setting e.Cancel, so
                    // DoWork moves on to the orders step.
                    if (paginasComErros >= 3)
                    {
                        SendLogEvent($"Operação Abortada. {paginasComErros} Páginas com erros", false);
                        break;
                    }
                }
            }

            return resultIntegracao;
        }

        /// <summary>
        /// Sincronizar as Atualizações de Pedidos do CommercePlus para Talbevik
        /// </summary>
        /// <returns></returns>
        private ResultIntegracaoCommercePlus? SincronizarPedidos(DoWorkEventArgs e)
        {
            ResultIntegracaoCommercePlus? resultIntegracao = null;
            var inicio = DateTime.Now;
            int pagina = 0;
            int paginasComErros = 0;

            using var httpClient = new HttpClient();
            httpClient.Timeout = TimeSpan.FromMinutes(10);

            while (true)
            {
                #region Verificar Cancelamento

                if (BWCommercePlus.CancellationPending)
                {
                    // Cancelled the job
                    e.Cancel = true;
                    SendLogEvent("Sincronização Cancelada!", false);
                    CancelWork();
                    break;
                }

                #endregion

                try
                {
                    #region Sincronizar Página

                    pagina++;

                    inicio = DateTime.Now;

                    // The page number is part of this URL. Because pagina rises even when a
                    // request fails, a failed page is not requested again; the next pass asks for
                    // the following page.
                    using var response = httpClient.GetAsync(_urlApiBase + $"CommercePlus/Pedido/SincronizarPedidos/{pagina}").Result;
                    var conteudoRetorno = response.Content.ReadAsStringAsync().Result;

                    if (response.IsSuccessStatusCode)
                    {
                        resultIntegracao = JsonSerializer.Deserialize<ResultIntegracaoCommercePlus>(conteudoRetorno);
                        var totalErros = resultIntegracao!.QuantidadeRegistros - resultIntegracao.TotalAtualizados;
                        EnviarMensagem("Pedidos", pagina, resultIntegracao.QuantidadeRegistros, resultIntegracao.TotalAtualizados, totalErros, inicio);
                    }
                    else
                        throw new Exception($"{response.StatusCode} {conteudoRetorno}");

                    #endregion

                    #region Sem Próxima página

                    if (resultIntegracao.ExisteProximaPagina == null || resultIntegracao.ExisteProximaPagina != null && !resultIntegracao.ExisteProximaPagina.Value)
                        break;

                    #endregion
                }
                catch (Exception ex)
                {
                    SendLogEvent($"Erro na sincronização da Página: {pagina}. Início: {inicio.ToLongTimeString()} - Mensagem: {ex.Message}", false);
                    paginasComErros++;
                    if (paginasComErros >= 3)
                    {
                        SendLogEvent($"Operação Abortada. {paginasComErros} Páginas com erros", false);
                        // Ends only the orders loop; DoWork still runs SincronizarNotas unless a
                        // cancel was requested.
                        break;
                    }
                }
            }

            return resultIntegracao;
        }

        /// <summary>
        /// Same loop as SincronizarPedidos, with the page number sent in the Notas URL and "Notas"
        /// as the log label.
        /// </summary>
        private ResultIntegracaoCommercePlus? SincronizarNotas(DoWorkEventArgs e)
        {
            ResultIntegracaoCommercePlus? resultIntegracao = null;
            var inicio = DateTime.Now;
            int pagina = 0;
            int paginasComErros = 0;

            using var httpClient = new HttpClient();
            httpClient.Timeout = TimeSpan.FromMinutes(10);

            while (true)
            {
                #region Verificar Cancelamento

                if (BWCommercePlus.CancellationPending)
                {
                    // Cancelled the job
                    e.Cancel = true;
                    SendLogEvent("Sincronização Cancelada!", false);
                    CancelWork();
                    break;
                }

                #endregion

                try
                {
                    #region Sincronizar Página

                    pagina++;

                    inicio = DateTime.Now;

                    // As in SincronizarPedidos, pagina is incremented before this request, so page
                    // numbering starts at 1 here.
                    using var response = httpClient.GetAsync(_urlApiBase + $"CommercePlus/Pedido/SincronizarNotas/{pagina}").Result;
                    var conteudoRetorno = response.Content.ReadAsStringAsync().Result;

                    if (response.IsSuccessStatusCode)
                    {
                        resultIntegracao = JsonSerializer.Deserialize<ResultIntegracaoCommercePlus>(conteudoRetorno);
                        var totalErros = resultIntegracao!.QuantidadeRegistros - resultIntegracao.TotalAtualizados;
                        EnviarMensagem("Notas", pagina, resultIntegracao.QuantidadeRegistros, resultIntegracao.TotalAtualizados, totalErros, inicio);
                    }
                    else
                        throw new Exception($"{response.StatusCode} {conteudoRetorno}");

                    #endregion

                    #region Sem Próxima página

                    if (resultIntegracao.ExisteProximaPagina == null || resultIntegracao.ExisteProximaPagina != null && !resultIntegracao.ExisteProximaPagina.Value)
                        break;

                    #endregion
                }
                catch (Exception ex)
                {
                    SendLogEvent($"Erro na sincronização da Página: {pagina}. Início: {inicio.ToLongTimeString()} - Mensagem: {ex.Message}", false);
                    paginasComErros++;
                    if (paginasComErros >= 3)
                    {
                        SendLogEvent($"Operação Abortada. {paginasComErros} Páginas com erros", false);
                        break;
                    }
                }
            }

            return resultIntegracao;
        }

        /// <summary>
        /// Builds one success log line for a page. The start time comes from the caller and the end
        /// time is taken when this method runs, so the line covers both the request and the
        /// parsing.
        /// </summary>
        private void EnviarMensagem(string tipo, int pagina, int totalReg, int totalAtu, int totalErros, DateTime inicio)
        {
            // For an int, the format "##0" prints at least one digit with no padding, so page 7
            // prints as "7".
            var mensagem = $"Sincronização {tipo}: Página: {pagina:##0} - Início: {inicio.ToLongTimeString()} - " +
                           $"Término: {DateTime.Now.ToLongTimeString()} - " +
                           $"Total Registros: {totalReg} - Total Atualizados: {totalAtu} - Total Erros: {totalErros}";
            SendLogEvent(mensagem, true);
        }
    }
}
