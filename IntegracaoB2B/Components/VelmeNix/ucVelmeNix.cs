/*
 * Runs a paged product synchronisation against a remote HTTP endpoint on a BackgroundWorker and
 * reports progress through the inherited log events. DoWork starts the worker. Its handler loops,
 * calling ProcessarIntegracaoVelmeNix once per page, summing the counts from each deserialized
 * result and logging each page. The loop ends when a result says there is no next page, when
 * cancellation is requested, or after three failed pages, and the finally block then logs the
 * totals. The constructor only copies configuration values into labels.
 */
using IntegracaoB2B.Common.Models.PortalVelmeNix;
using System.ComponentModel;
using System.Net.Http.Headers;
using System.Text.Json;

namespace IntegracaoB2B.Components.VelmeNix
{
    public partial class ucVelmeNix : ucIntegrador
    {
        private readonly IConfigVelmeNix _configVelmeNix;
        private readonly string _urlApiBase;
        /// <summary>
        /// _urlApiBase is prepended to the relative path with no separator added, so a base without
        /// a trailing slash runs straight into "VelmeNix".
        /// </summary>
        public ucVelmeNix(IConfigVelmeNix configVelmeNix, string urlApiBase)
        {
            InitializeComponent();
            _configVelmeNix = configVelmeNix;
            _urlApiBase = urlApiBase;
            labelUrlApi.Text = _configVelmeNix.UrlApiVelmeNix;
            // Shows "Preço" followed by the selected number when PrecoVendaSelecionado has a
            // value, otherwise a message saying the sale price is not updated.
            labelPrecoEspecifico.Text = $"{(this._configVelmeNix.PrecoVendaSelecionado.HasValue ? $"Preço {_configVelmeNix.PrecoVendaSelecionado.Value}" : "Não Atualizar Preço de Venda")}";
            labelIdEmpresa.Text = _configVelmeNix.IdEmpresa.ToString();
        }
        public override void DoWork()
        {
            // BackgroundWorker.RunWorkerAsync throws InvalidOperationException if the worker is
            // already running, so callers can check IsBusy first.
            BWVelmeNix.RunWorkerAsync();
        }

        public override void CancelWork()
        {
            // CancelAsync only sets CancellationPending. The loop checks it at the start of each
            // page, so a request already in flight (up to the 10-minute timeout) still completes.
            BWVelmeNix.CancelAsync();
        }

        public override bool IsBusy()
        {
            return BWVelmeNix.IsBusy;
        }

        #region "Métodos PRITAVIK Digital"

        /// <summary>
        /// Makes one blocking GET per page, because .Result holds the worker thread. A non-success
        /// status becomes an exception carrying the status code and body, which the caller counts
        /// as a failed page.
        /// </summary>
        private ResultIntegracaoPRITAVIK ProcessarIntegracaoVelmeNix()
        {
            SendLogEvent("Inicio da Sincronização: " + DateTime.Now.ToLongTimeString(), true);
            using (var httpClient = new HttpClient())
            {
                httpClient.Timeout = TimeSpan.FromMinutes(10);
                using (var response = httpClient.GetAsync($"{_urlApiBase}VelmeNix/Produto/IntegrarProdutosPendentesIxvinia").Result)
                {                    
                    if (response.IsSuccessStatusCode)
                    {
                        string json = response.Content.ReadAsStringAsync().Result;                        
                        return JsonSerializer.Deserialize<ResultIntegracaoPRITAVIK>(json);
                    }
                    else
                    {
                        string? result = response.Content.ReadAsStringAsync().Result;
                        throw new Exception($"{response.StatusCode} {result}");
                    }
                }
            }
        }
        private void BWVelmeNix_DoWork(object sender, DoWorkEventArgs e)
        {
            // pages is incremented before the cancellation check, so a cancelled run reports one
            // more page than was actually requested.
            int pages = 0;
            int totalErros = 0;
            int totalRegistros = 0;
            int totalProdutosAtualizados = 0;
            DateTime dataInicial = DateTime.Now;
            try
            {
                SendLogEvent("Início da Sincronização: " + dataInicial.ToShortDateString() + " : " + dataInicial.ToLongTimeString(), true);
                while (true)
                {
                    pages++;
                    if (BWVelmeNix.CancellationPending)
                    {
                        e.Cancel = true;
                        SendLogEvent("Sincronização Cancelada", false);
                        CancelWork();
                        break;
                    }
                    try
                    {
                        var result = ProcessarIntegracaoVelmeNix();
                        if (!string.IsNullOrEmpty(result.MensagemErro))
                        {
                            throw new Exception(result.MensagemErro);
                        }
                        totalRegistros += result.QuantidadeRegistros;                        
                        totalProdutosAtualizados += result.CodigosAtualizados.Count;
                        var mensagemSucesso = $"Página: {pages}: Inicio: {dataInicial.ToShortDateString()} - {dataInicial.ToLongTimeString()} " +
                            $"Termino: {DateTime.Now.ToShortDateString()} - {DateTime.Now.ToLongTimeString()} ->  " +
                            $"{(result.CodigosAtualizados.Count != 0 ? $" {result.CodigosAtualizados.Count} Produtos Atualizados, Códigos: {string.Join(",", result.CodigosAtualizados)}" : $"Nenhum item pendente")}";
                        SendLogEvent(mensagemSucesso, true);
                        // Only successful pages wait one second; after a failed page the loop
                        // retries immediately.
                        Thread.Sleep(1000);
                        // Only an explicit false stops the loop. A null ExisteProximaPagina keeps
                        // requesting pages.
                        if (result.ExisteProximaPagina.HasValue 
                            && !result.ExisteProximaPagina.Value)
                        {
                            break;
                        }
                    }
                    catch (Exception ex)
                    {
                        SendLogEvent($"ERRO na Sincronização página {pages} Início: {dataInicial.ToShortDateString()} " +
                            $"- {dataInicial.ToLongTimeString()} - Mensagem: {ex.Message} ", false);
                        // totalErros is never reset by a success, so any three failures in a run
                        // abort it. For example, fail, succeed, fail, fail aborts on page 4.
                        totalErros++;
                        if (totalErros >= 3)
                        {
                            SendLogEvent($"Operação Abortada {totalErros} Páginas com erro!", false);
                            e.Cancel = true;
                            return;
                        }
                    }
                    continue;
                }
            }
            finally
            {
                SendLogEvent($"Término da Sincronização: {DateTime.Now.ToLongTimeString()} --> Total de {totalRegistros} Produtos em {pages} páginas. Produtos Atualizados: {totalProdutosAtualizados}", true);
            }
        }

        /// <summary>
        /// Raised on normal completion, cancellation or abort alike, because the handler does not
        /// inspect e.
        /// </summary>
        private void BWVelmeNix_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            SendWorkCompletedEvent();
        }
        #endregion
    }
}
