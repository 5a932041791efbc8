/*
 * Shows the current settings of this integration and runs a three-step sync against an HTTP API on
 * the BWObdador BackgroundWorker. The constructor fills the labels from the injected
 * configuration, and DoWork starts the worker. BWObdador_DoWork then runs products, clients and
 * suppliers in that order. Each step repeats GET requests until the response reports no next page,
 * logs every page through EnviarMensagem, and gives up after three failed pages. The worker's
 * CancellationPending flag is the shared state that every loop and every step boundary polls, and
 * completion is passed on through SendWorkCompletedEvent.
 */
using IntegracaoB2B.Common.Models.PortalObdador;
using System.ComponentModel;
using System.Text.Json;

namespace IntegracaoB2B.Components.Obdador
{
    public partial class ucObdador : ucIntegrador
    {
        /// <summary>
        /// Read only in the constructor, to fill the status labels; the sync requests are built
        /// from _urlApiBase instead.
        /// </summary>
        private readonly IConfigObdador _configObdador;

        /// <summary>
        /// Joined by plain concatenation with relative paths such as
        /// "Obdador/Produto/SincronizarProdutos", so it must end with a separator or the path runs
        /// into the last segment.
        /// </summary>
        private readonly string _urlApiBase;

        public ucObdador(IConfigObdador configObdador, string urlApiBase)
        {
            InitializeComponent();

            _urlApiBase = urlApiBase;
            _configObdador = configObdador;

            LblUrlApi.Text = _configObdador.UrlApiObdador;
            // A value of 2 shows "Preco 2"; a null value shows the no-update text.
            LblPrecoVendaSelecionado.Text = _configObdador.PrecoVendaSelecionado.HasValue ? $"Preco {_configObdador.PrecoVendaSelecionado.Value}" : "Não atualizar Preço";
            LblIdEmpresa.Text = _configObdador.IdEmpresa.ToString();
        }


        /// <summary>
        /// BackgroundWorker.RunWorkerAsync throws InvalidOperationException while a run is still
        /// active, so callers should check IsBusy first.
        /// </summary>
        public override void DoWork()
        {
            BWObdador.RunWorkerAsync();
        }

        public override void CancelWork()
        {
            // Only sets CancellationPending; a request already in flight (up to the 10-minute
            // timeout) finishes before any loop sees the flag.
            BWObdador.CancelAsync();
        }

        public override bool IsBusy()
        {
            return (BWObdador.IsBusy);
        }


        /// <summary>
        /// Runs on a thread-pool thread. The sync results are discarded. Between steps only
        /// CancellationPending is checked, so a step that stopped after three failed pages does not
        /// stop the next step from running.
        /// </summary>
        private void BWObdador_DoWork(object sender, DoWorkEventArgs e)
        {
            SendLogEvent("Inicio da Sincronização: " + DateTime.Now.ToShortDateString() + " às " + DateTime.Now.ToLongTimeString(), true);

            if (BWObdador.CancellationPending)
            {
                e.Cancel = true;
                SendLogEvent("Sincronização Cancelada!", false);
                CancelWork();
                return;
            }

            try
            {
                // The sync methods catch their own request errors, so an exception reaching the
                // catch below comes from outside their page loops.
                _ = SincronizarProdutos(e);

                if (BWObdador.CancellationPending)
                {
                    e.Cancel = true;
                    SendLogEvent("Sincronização Cancelada!", false);
                    CancelWork();
                    return;
                }

                _ = SincronizarClientes(e);

                if (BWObdador.CancellationPending)
                {
                    e.Cancel = true;
                    SendLogEvent("Sincronização Cancelada!", false);
                    CancelWork();
                    return;
                }

                _ = SincronizarFornecedores(e);

                if (BWObdador.CancellationPending)
                {
                    e.Cancel = true;
                    SendLogEvent("Sincronização Cancelada!", false);
                    CancelWork();
                    return;
                }

                // Keeps the worker busy for one more second, so IsBusy stays true during it.
                Thread.Sleep(1000);
            }
            catch (Exception ex)
            {
                SendLogEvent(ex.Message, false);
            }
            finally
            {
                // Also runs after the early returns inside the try, so a cancelled run still logs
                // its end time; the check before the try returns without reaching it.
                SendLogEvent("Término da Sincronização: " + DateTime.Now.ToShortDateString() + " às " + DateTime.Now.ToLongTimeString(), true);
            }
        }

        private void BWObdador_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Raised after DoWork ends, whether it was cancelled, aborted or completed normally.
            SendWorkCompletedEvent();
        }


        /// <summary>
        /// The URL carries no page number: pagina only counts requests for the log. The loop ends
        /// when a response does not report a next page. Returns the last successfully parsed page,
        /// or null if none succeeded.
        /// </summary>
        private ResultIntegracaoObdador SincronizarProdutos(DoWorkEventArgs e)
        {
            ResultIntegracaoObdador result = null;

            var inicio = DateTime.Now;
            var pagina = 0;
            // Counts failures over the whole run, not consecutive ones: fail, ok, fail, fail
            // aborts on the fourth request.
            int totErr = 0;

            using var client = new HttpClient();

            // Calls block through .Result. A timeout therefore arrives as an AggregateException,
            // and its message is what gets logged.
            client.Timeout = TimeSpan.FromMinutes(10);

            while (true)
            {
                if (BWObdador.CancellationPending)
                {
                    e.Cancel = true;
                    SendLogEvent("Sincronização Cancelada!", false);
                    CancelWork();
                    break;
                }

                try
                {

                    pagina++;
                    // Reset on every pass so each log line times only its own request.
                    inicio = DateTime.Now;

                    var url = _urlApiBase + "Obdador/Produto/SincronizarProdutos";

                    using var response = client.GetAsync(url).Result;

                    string apiResponse = response.Content.ReadAsStringAsync().Result;

                    if (response.IsSuccessStatusCode)
                    {
                        // Uses default System.Text.Json options, which match property names
                        // case-sensitively. A body of "null" yields null, and the next line then
                        // fails as a page error.
                        result = JsonSerializer.Deserialize<ResultIntegracaoObdador>(apiResponse);

                        var totReg = result.QuantidadeRegistros;
                        var totAtu = result.TotalAtualizados;

                        // The fifth argument is the number of records not updated: 100 records
                        // with 80 updated pass 20, which EnviarMensagem prints under the errors
                        // label.
                        EnviarMensagem("Produtos", pagina, totReg, totAtu, totReg - totAtu, inicio);
                    }
                    else
                    {
                        // Turns a non-success status into a page failure, with the status and body
                        // as the message.
                        throw new Exception($"{response.StatusCode} {apiResponse}");
                    }

                    // Continues only when the flag is explicitly true; null or false ends the
                    // step.
                    if (result.ExisteProximaPagina == null || result.ExisteProximaPagina != null && !result.ExisteProximaPagina.Value)
                    {
                        break;
                    }
                }
                catch (Exception ex)
                {
                    // pagina was already incremented, so the failed attempt keeps its number: if
                    // page 2 fails, the retry is logged as page 3.
                    SendLogEvent($"Erro na sincronização da Página: {pagina}. Início: {inicio.ToLongTimeString()} - Mensagem: {ex.Message}", false);
                    totErr++;

                    if (totErr >= 3)
                    {
                        SendLogEvent($"Operação Abortada. {totErr} Páginas com erros", false);
                        // Marks the run as cancelled for RunWorkerCompleted, but BWObdador_DoWork
                        // still goes on to the next step.
                        e.Cancel = true;
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Same paging, error and cancellation rules as SincronizarProdutos, against the clients
        /// endpoint.
        /// </summary>
        private ResultIntegracaoObdador SincronizarClientes(DoWorkEventArgs e)
        {
            ResultIntegracaoObdador result = null;

            var inicio = DateTime.Now;
            var pagina = 0;
            int totErr = 0;

            using var client = new HttpClient();

            client.Timeout = TimeSpan.FromMinutes(10);

            while (true)
            {
                if (BWObdador.CancellationPending)
                {
                    e.Cancel = true;
                    SendLogEvent("Sincronização Cancelada!", false);
                    CancelWork();
                    break;
                }

                try
                {

                    pagina++;
                    inicio = DateTime.Now;

                    var url = _urlApiBase + "Obdador/Entidade/SincronizarClientes";

                    using (var response = client.GetAsync(url).Result)
                    {
                        string apiResponse = response.Content.ReadAsStringAsync().Result;

                        if (response.IsSuccessStatusCode)
                        {
                            result = JsonSerializer.Deserialize<ResultIntegracaoObdador>(apiResponse);

                            var totReg = result.QuantidadeRegistros;
                            var totAtu = result.TotalAtualizados;
                            var totSemAlteracoes = totReg - totAtu;

                            EnviarMensagem("Clientes", pagina, totReg, totAtu, totSemAlteracoes, inicio);
                        }
                        else
                        {
                            throw new Exception($"{response.StatusCode} {apiResponse}");
                        }

                        if (result.ExisteProximaPagina == null || result.ExisteProximaPagina != null && !result.ExisteProximaPagina.Value)
                        {
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    SendLogEvent($"Erro na sincronização da Página: {pagina}. Início: {inicio.ToLongTimeString()} - Mensagem: {ex.Message}", false);
                    totErr++;

                    if (totErr >= 3)
                    {
                        SendLogEvent($"Operação Abortada. {totErr} Páginas com erros", false);
                        e.Cancel = true;
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Same paging, error and cancellation rules as SincronizarProdutos, against the suppliers
        /// endpoint.
        /// </summary>
        private ResultIntegracaoObdador SincronizarFornecedores(DoWorkEventArgs e)
        {
            ResultIntegracaoObdador result = null;

            var inicio = DateTime.Now;
            var pagina = 0;
            int totErr = 0;

            using var client = new HttpClient();

            client.Timeout = TimeSpan.FromMinutes(10);

            while (true)
            {
                if (BWObdador.CancellationPending)
                {
                    e.Cancel = true;
                    SendLogEvent("Sincronização Cancelada!", false);
                    CancelWork();
                    break;
                }

                try
                {

                    pagina++;
                    inicio = DateTime.Now;

                    var url = _urlApiBase + "Obdador/Entidade/SincronizarFornecedores";

                    using (var response = client.GetAsync(url).Result)
                    {
                        string apiResponse = response.Content.ReadAsStringAsync().Result;

                        if (response.IsSuccessStatusCode)
                        {
                            result = JsonSerializer.Deserialize<ResultIntegracaoObdador>(apiResponse);

                            var totReg = result.QuantidadeRegistros;
                            var totAtu = result.TotalAtualizados;
                            var totSemAlteracoes = totReg - totAtu;

                            EnviarMensagem("Fornecedores", pagina, totReg, totAtu, totSemAlteracoes, inicio);
                        }
                        else
                        {
                            throw new Exception($"{response.StatusCode} {apiResponse}");
                        }

                        if (result.ExisteProximaPagina == null || result.ExisteProximaPagina != null && !result.ExisteProximaPagina.Value)
                        {
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    SendLogEvent($"Erro na sincronização da Página: {pagina}. Início: {inicio.ToLongTimeString()} - Mensagem: {ex.Message}", false);
                    totErr++;

                    if (totErr >= 3)
                    {
                        SendLogEvent($"Operação Abortada. {totErr} Páginas com erros", false);
                        e.Cancel = true;
                        break;
                    }
                }
            }

            return result;
        }

        private void EnviarMensagem(string tipo, int pagina, int totalReg, int totalAtu, int totalErros, DateTime inicio)
        {
            // The "##0" format prints the page as a plain integer, for example 7 as "7". The end
            // time is read here, when the message is built.
            var msgLog = $"Sincronização {tipo}: Página: {pagina:##0} - Início: {inicio.ToLongTimeString()} - " +
                         $"Término: {DateTime.Now.ToLongTimeString()} - " +
                         $"Total Registros: {totalReg} - Total Atualizados: {totalAtu} - Total Erros: {totalErros}";

            SendLogEvent(msgLog, true);
        }
    }
}
