/*
 * Runs a product synchronization against an HTTP API on a BackgroundWorker and reports progress as
 * log events, while the control shows the current Wix settings. DoWork starts the worker, whose
 * handler calls SincronizarProdutos; that method sends the same GET request again and again,
 * logging each page's counts through EnviarMensagem. It stops when the response reports no next
 * page, when cancellation is requested, or when three pages have failed. Cancellation is
 * cooperative: CancelWork only flags the worker, and the code checks that flag between requests.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Net.Http.Json;
using IntegracaoB2B.Common.Models.PortalWix;

namespace IntegracaoB2B.Components.Wix
{
    public partial class UcWix : ucIntegrador
    {
        private readonly IConfigWix _configWix;
        private readonly string _urlApiBase;
        /// <summary>
        /// The request URL is urlApiBase with the endpoint path appended directly, so the base must
        /// end with a slash.
        /// </summary>
        public UcWix(IConfigWix configWix, string urlApiBase)
        {
            InitializeComponent();
            _urlApiBase = urlApiBase;
            _configWix = configWix;
            LblUrlApi.Text = configWix.UrlApiWix;
            LblPrecoVendaSelecionado.Text = _configWix.PrecoVendaSelecionado.ToString();
            LblIdEmpresa.Text = _configWix.IdEmpresa.ToString();
        }

        /// <summary>
        /// RunWorkerAsync throws if the worker is already running, so callers can check IsBusy
        /// first.
        /// </summary>
        public override void DoWork()
        {            
            BWWix.RunWorkerAsync();
        }

        /// <summary>
        /// This only sets CancellationPending; the worker notices it at its next check, before a
        /// page request or after the loop returns.
        /// </summary>
        public override void CancelWork()
        {
            BWWix.CancelAsync();
        }

        public override bool IsBusy()
        {
            return BWWix.IsBusy;
        }

        private void BWWix_DoWork(object sender, DoWorkEventArgs e)
        {
            SendLogEvent($"Inicio da Sincronização: {DateTime.Now.ToShortDateString()} às {DateTime.Now.ToLongTimeString()}", true);

            // This check sits before the try, so a run cancelled here logs no end message; later
            // returns inside the try still pass through the finally.
            if (BWWix.CancellationPending)
            {
                e.Cancel = true;
                SendLogEvent($"Sincronização Cancelada!", false);
                CancelWork();
                return;
            }

            try
            {
                SincronizarProdutos(e);
                if (BWWix.CancellationPending)
                {
                    e.Cancel = true;
                    SendLogEvent($"Sincronização Cancelada!", false);
                    CancelWork();
                    return;
                }

                Thread.Sleep(1000);
            }
            catch (Exception ex)
            {
                // Page errors are handled inside SincronizarProdutos, so this catch only sees
                // failures outside its per-page handling.
                SendLogEvent($"{ex.Message}", false);
            }
            finally
            {
                SendLogEvent($"Término da Sincronização: {DateTime.Now.ToShortDateString()} às {DateTime.Now.ToLongTimeString()}", true);
            }
        }

        private void BWWix_RunWorkerCompleted(object? sender, RunWorkerCompletedEventArgs e)
        {
            SendWorkCompletedEvent();
        }

        /// <summary>
        /// Returns the last page that was read successfully, or null when cancelled or when no page
        /// ever succeeded.
        /// </summary>
        private ResultIntegracaoWix? SincronizarProdutos(DoWorkEventArgs e)
        {           
            ResultIntegracaoWix? ret = null;
            DateTime inicio = DateTime.Now;
            int pagina = 0;            
            // Failed pages add up over the whole run and are not reset by a success, so failures
            // on pages 2, 5 and 7 abort at page 7.
            int totalErrosPagina = 0;

            using System.Net.Http.HttpClient client = new();
            client.Timeout = TimeSpan.FromMinutes(10);
            //Criar consulta por página
            do
            {
                if (BWWix.CancellationPending)
                {
                    e.Cancel = true;
                    SendLogEvent($"Sincronização Cancelada!", false);
                    CancelWork();
                    return null;
                }

                try
                {
                    // The URL carries no page number, so pagina only numbers pages in the log, and
                    // a page that failed is counted again as the next number.
                    pagina++;
                    inicio = DateTime.Now;

                    string url = $"{_urlApiBase}Wix/Produto/SincronizarProdutos";
                    // Blocking on Result is done on the worker thread, not the UI thread; each
                    // request may take up to the ten-minute timeout.
                    using var response = client.GetAsync(url).Result;
                    var content = response.Content.ReadAsStringAsync().Result;

                    if (response.IsSuccessStatusCode)
                    {
                        ret = System.Text.Json.JsonSerializer.Deserialize<ResultIntegracaoWix>(content);
                        // This page's records that were not updated, for example 100 records
                        // with 97 updated gives 3. Failed pages are counted apart.
                        var totalErros = ret.QuantidadeRegistros - ret.TotalAtualizados;

                        EnviarMensagem("Produtos", pagina, ret.QuantidadeRegistros, ret.TotalAtualizados, totalErros, inicio);
                    }
                    else
                    {
                        throw new Exception($"{response.StatusCode} {content}");
                    }

                    // The loop continues only when ExisteProximaPagina is true; false or a missing
                    // value ends it.
                    if (!ret.ExisteProximaPagina.HasValue || (ret.ExisteProximaPagina.HasValue && !ret.ExisteProximaPagina.Value))
                    {
                        break;
                    }
                }
                catch (Exception ex)
                {
                    this.SendLogEvent($"Erro na sincronização da Página: {pagina}. Início: {inicio.ToLongTimeString()} - Mensagem: {ex.Message}", false);
                    totalErrosPagina++;

                    if (totalErrosPagina >= 3)
                    {
                        this.SendLogEvent($"Operação Abortada. {totalErrosPagina} Páginas com erros", false);
                        e.Cancel = true;
                        break;
                    }
                }
            }
            while (true);

            return ret;
        }

        private void EnviarMensagem(string tipo, int pagina, int totalReg, int totalAtu, int totalErros, DateTime inicio)
        {
            // The ##0 format prints at least one digit, so page 7 shows as "7".
            string Msg = $"Sincronização {tipo}: Página: {pagina:##0} - Início: {inicio.ToLongTimeString()} - " +
                $"Término: {DateTime.Now.ToLongTimeString()} - " +
                $"Total Registros: {totalReg} - Total Atualizados: {totalAtu} - Total Erros: {totalErros}";

            SendLogEvent(Msg, true);
        }
    }
}
