/*
 * Shows a JaldaZo integration's current settings and runs a two-phase sync on a background worker.
 * The host drives it through the ucIntegrador overrides DoWork, CancelWork and IsBusy.
 * BWJaldaZo_DoWork runs SincronizarProdutos and then SincronizarEstoque, checking for cancellation
 * before, between and after them. Each phase repeatedly calls one endpoint under _urlApiBase until
 * the service reports no further page or an error limit is reached. Progress goes out through
 * SendLogEvent, and completion is signalled from RunWorkerCompleted through
 * SendWorkCompletedEvent.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Windows.Forms;
using IntegracaoB2B.Common.Models.PortalJaldaZo;

namespace IntegracaoB2B.Components.JaldaZo
{
    /// <summary>
    /// Classe UcJaldaZo
    /// </summary>
    public class UcJaldaZo : ucIntegrador
    {
        /// <summary>
        /// Read only in the constructor, to fill the display labels.
        /// </summary>
        private readonly IConfigJaldaZo _configJaldaZo;
        /// <summary>
        /// Prefix for both sync endpoints; the endpoint path is appended to it directly.
        /// </summary>
        private readonly string _urlApiBase;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Panel PanJaldaZo;
        private System.Windows.Forms.Label LblTituloJaldaZo;
        private System.Windows.Forms.GroupBox GbxEspecificos;
        private System.Windows.Forms.Label LblPrecoVendaSelecionado;
        private System.Windows.Forms.Label LblPrecoAEnviar;
        private System.Windows.Forms.GroupBox GbxConfiguracoes;
        private System.Windows.Forms.Label LblTitUrlApi;
        private System.Windows.Forms.Label LblIdEmpresa;
        private System.Windows.Forms.Label LblEmpresa;
        private System.Windows.Forms.Label LblUrlApi;
        private System.ComponentModel.BackgroundWorker BWJaldaZo;

        /// <summary>
        /// Construtor do Controle
        /// </summary>
        public UcJaldaZo(IConfigJaldaZo configJaldaZo, string urlApiBase)
        {
            // Must run before the label assignments below, because it is what creates the labels.
            InitializeComponent();
            _configJaldaZo = configJaldaZo;
            _urlApiBase = urlApiBase;

            // The labels are filled once here. Later changes to the configuration are not shown.
            this.LblUrlApi.Text = configJaldaZo.UrlApiJaldaZo;
            this.LblPrecoVendaSelecionado.Text = _configJaldaZo.PrecoSelecionado.ToString();
            this.LblIdEmpresa.Text = _configJaldaZo.IdEmpresa.ToString();
        }

        /// <summary>
        /// Starts BWJaldaZo_DoWork on a thread-pool thread. BWJaldaZo_RunWorkerCompleted follows
        /// when that handler returns.
        /// </summary>
        public override void DoWork()
        {
            // RunWorkerAsync throws if the worker is already running, so callers should check
            // IsBusy first.
            BWJaldaZo.RunWorkerAsync();
        }

        public override void CancelWork()
        {
            // This only requests cancellation. It takes effect at the next CancellationPending
            // check, never during a request in progress.
            BWJaldaZo.CancelAsync();
        }

        /// <summary>
        /// Stays true until BWJaldaZo_DoWork returns, including its final one-second sleep.
        /// </summary>
        public override bool IsBusy()
        {
            return BWJaldaZo.IsBusy;
        }

        /// <summary>
        /// Exceptions are caught inside this handler, so the worker never completes with an error.
        /// RunWorkerCompleted only sees the Cancel flag that this handler or the sync methods set.
        /// </summary>
        private void BWJaldaZo_DoWork(object sender, DoWorkEventArgs e)
        {
            SendLogEvent($"Inicio da Sincronização: {DateTime.Now.ToShortDateString()} às {DateTime.Now.ToLongTimeString()}", true);

            // A cancel requested before the run starts is caught here, before any HTTP request is
            // made.
            if (BWJaldaZo.CancellationPending)
            {
                e.Cancel = true;
                SendLogEvent("Sincronização Cancelada", false);
                CancelWork();
                return;
            }

            try
            {
                var resultSincProdutos = SincronizarProdutos(e);
                if (BWJaldaZo.CancellationPending)
                {
                    e.Cancel = true;
                    SendLogEvent("Sincronização Cancelada", false);
                    CancelWork();
                    return;
                }

                // Stock always runs after products. A cancel requested during products stops
                // before any stock request.
                var resultSincEstoque = SincronizarEstoque(e);
                // A cancel seen after stock still returns early, which skips the one-second sleep.
                if (BWJaldaZo.CancellationPending)
                {
                    e.Cancel = true;
                    SendLogEvent("Sincronização Cancelada", false);
                    CancelWork();
                    return;
                }

                // Keeps the worker busy for one more second, so IsBusy stays true until it ends.
                System.Threading.Thread.Sleep(1000);
            }
            catch (Exception ex)
            {
                // Page-level failures are already caught inside the sync loops, so only what
                // escapes them is logged here, and the run still ends normally.
                SendLogEvent(ex.Message, false);
            }
            finally
            {
                // This runs on every path, including the cancel returns above, so each start log
                // has a matching end log.
                SendLogEvent($"Término da Sincronização: {DateTime.Now.ToShortDateString()} às {DateTime.Now.ToLongTimeString()}", true);
            }
        }

        /// <summary>
        /// Raised after every ending of DoWork (normal, cancelled or aborted), so the host is
        /// notified the same way in each case.
        /// </summary>
        private void BWJaldaZo_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            SendWorkCompletedEvent();
        }

        /// <summary>
        /// Sincronizar Produtos
        /// </summary>
        private ResultIntegracaoJaldaZo? SincronizarProdutos(DoWorkEventArgs e)
        {
            // Holds the last page that deserialized successfully. It stays null if no request
            // succeeded, and it is the value returned.
            ResultIntegracaoJaldaZo? resultIntegracao = null;
            var inicio = DateTime.Now;
            var pagina = 0;
            // Counts both pages with record errors and failed requests toward one limit of three.
            // For example, one failed request followed by two pages with errors ends the phase.
            var pagComErro = 0;

            // One client serves every page of this phase and is disposed when the method returns.
            using var httpClient = new HttpClient();
            // One page may take up to ten minutes before the request times out.
            httpClient.Timeout = TimeSpan.FromMinutes(10);

            inicio = DateTime.Now;
            this.SendLogEvent("Sincronização Produtos iniciada...", true);
            // Leaves only through a break: on cancellation, after the last page, or when the error
            // limit is reached.
            while (true)
            {
                if (BWJaldaZo.CancellationPending)
                {
                    e.Cancel = true;
                    SendLogEvent("Sincronização Cancelada", false);
                    CancelWork();
                    break;
                }

                try
                {
                    // Counts requests rather than service pages, so a failed request that is
                    // retried still advances the number shown in the logs.
                    pagina++;
                    // _urlApiBase is joined without a separator, so it must end with a slash. The
                    // URL has no page number; each call asks the service for its next page.
                    var url = $"{_urlApiBase}JaldaZo/Produto/SincronizarProdutos";
                    // Blocking on Result is acceptable only because this runs on the worker
                    // thread. A failure or a timeout surfaces as an exception whose message is
                    // logged, and the page counts as an error page.
                    using var response = httpClient.GetAsync(url).Result;
                    var contentStr = response.Content.ReadAsStringAsync().Result;
                    // Non-success statuses are turned into an exception so that they take the same
                    // catch path as network failures and timeouts.
                    if (response.IsSuccessStatusCode)
                    {
                        resultIntegracao = JsonSerializer.Deserialize<ResultIntegracaoJaldaZo>(contentStr);
                        // Records not updated count as errors. For example, 50 records with 47
                        // updated gives 3 errors, and the page is counted in pagComErro.
                        var errosReg = resultIntegracao.QuantidadeRegistros - resultIntegracao.TotalAtualizados;
                        this.EnviarMensagem("Produtos", pagina, resultIntegracao.QuantidadeRegistros,
                            resultIntegracao.TotalAtualizados, errosReg, inicio);
                        if (errosReg > 0)
                        {
                            pagComErro++;
                        }
                    }
                    else
                    {
                        throw new Exception($"{response.StatusCode} {contentStr}");
                    }

                    // Paging stops when the service reports no next page or after three pages with
                    // record errors.
                    if (resultIntegracao.ExisteProximaPagina != null && resultIntegracao.ExisteProximaPagina.Value &&
                        pagComErro < 3)
                    {
                        continue;
                    }

                    // Also reached when pagComErro reaches three through record errors. That exit
                    // logs no abort and leaves e.Cancel unset. A null ExisteProximaPagina is
                    // treated as the last page.
                    break;
                }
                catch (Exception ex)
                {
                    this.SendLogEvent($"Erro na sincronização da Página: {pagina}. Início: {inicio.ToLongTimeString()} - " +
                                      $"Mensagem: {ex.Message}", false);

                    // A failed request does not end the loop. The next pass requests again until
                    // three failures accumulate, and pages with record errors count toward the
                    // same limit.
                    pagComErro++;
                    if (pagComErro >= 3)
                    {
                        this.SendLogEvent($"Operação Abortada. {pagComErro} Páginas com erros", false);
                        // This marks the result as cancelled but does not set CancellationPending,
                        // so stock sync still runs after products abort.
                        e.Cancel = true;
                        // For example, three consecutive failed requests give counts of 1, 2 and
                        // 3, and the third aborts the phase.
                        break;
                    }
                }
            }

            this.SendLogEvent("Sincronização Produtos encerrada...", true);
            // May return an earlier good page even if later requests failed.
            return resultIntegracao;
        }

        /// <summary>
        /// Follows the same loop as SincronizarProdutos against the stock endpoint, but keeps
        /// request failures and record errors in separate counters.
        /// </summary>
        private ResultIntegracaoJaldaZo? SincronizarEstoque(DoWorkEventArgs e)
        {
            ResultIntegracaoJaldaZo? resultIntegracao = null;
            var inicio = DateTime.Now;
            var pagina = 0;
            // The stock loop keeps two counters. requisicoesComFalha counts only failed requests, and
            // pagComErro counts pages with record errors, so each limit of three is reached
            // independently.
            var requisicoesComFalha = 0;
            var pagComErro = 0;

            using var httpClient = new HttpClient();
            httpClient.Timeout = TimeSpan.FromMinutes(10);

            inicio = DateTime.Now;
            this.SendLogEvent("Sincronização de Estoque Iniciada...", true);
            while (true)
            {
                if (BWJaldaZo.CancellationPending)
                {
                    e.Cancel = true;
                    SendLogEvent("Sincronização Cancelada", false);
                    CancelWork();
                    break;
                }

                try
                {
                    pagina++;

                    var url = $"{_urlApiBase}JaldaZo/Produto/SincronizarEstoque";
                    // Blocks on the worker thread with the same ten-minute timeout as the product
                    // requests.
                    using var response = httpClient.GetAsync(url).Result;
                    var contentStr = response.Content.ReadAsStringAsync().Result;
                    if (response.IsSuccessStatusCode)
                    {
                        resultIntegracao = JsonSerializer.Deserialize<ResultIntegracaoJaldaZo>(contentStr);
                        var errosReg = resultIntegracao.QuantidadeRegistros - resultIntegracao.TotalAtualizados;
                        this.EnviarMensagem("Estoque", pagina, resultIntegracao.QuantidadeRegistros,
                            resultIntegracao.TotalAtualizados, errosReg, inicio);
                        if (errosReg > 0)
                        {
                            pagComErro++;
                        }
                    }
                    else
                    {
                        throw new Exception($"{response.StatusCode} {contentStr}");
                    }

                    if (resultIntegracao.ExisteProximaPagina != null && resultIntegracao.ExisteProximaPagina.Value &&
                        pagComErro < 3)
                    {
                        continue;
                    }

                    // Here pagComErro counts only record-error pages. Three such pages end the
                    // stock phase quietly even when no request has failed.
                    break;
                }
                catch (Exception ex)
                {
                    this.SendLogEvent($"Erro na sincronização da Página: {pagina}. Início: {inicio.ToLongTimeString()} - " +
                                      $"Mensagem: {ex.Message}", false);

                    // Only failed requests count here. Pages with record errors do not bring this
                    // abort closer.
                    requisicoesComFalha++;
                    if (requisicoesComFalha >= 3)
                    {
                        this.SendLogEvent($"Operação Abortada. {requisicoesComFalha} Páginas com erros", false);
                        e.Cancel = true;
                        break;
                    }
                }
            }

            this.SendLogEvent("Sincronização de Estoque encerrada...", true);
            // Returns null when every request in this phase failed.
            return resultIntegracao;
        }

        /// <summary>
        /// Builds one log line per page. Because inicio is the phase start, Início is the same on
        /// every page of a phase while Término shows when each page finished.
        /// </summary>
        private void EnviarMensagem(string tipo, int pagina, int totalReg, int totalAtu, int totalErros, DateTime inicio)
        {
            // With the ##0 format, page 7 prints as "7".
            var msg = $"Sincronização {tipo}: Página: {pagina:##0} - Início: {inicio.ToLongTimeString()} - " +
                      $"Término: {DateTime.Now.ToLongTimeString()} - " +
                      $"Total Registros: {totalReg} - Total Atualizados: {totalAtu} - Total Erros: {totalErros}";
            this.SendLogEvent(msg, true);
        }

        /// <summary>
        /// Disposes the designer container only on an explicit Dispose, not from a finalizer, then
        /// lets the base control release the rest.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout: a title panel and a specifics group docked at the top, and a
        /// configuration group docked at the bottom. The label texts set here are placeholders that
        /// the constructor replaces. It also wires both worker handlers and enables cancellation,
        /// which CancelAsync in CancelWork requires.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.PanJaldaZo = new System.Windows.Forms.Panel();
            this.LblTituloJaldaZo = new System.Windows.Forms.Label();
            this.GbxEspecificos = new System.Windows.Forms.GroupBox();
            this.LblPrecoVendaSelecionado = new System.Windows.Forms.Label();
            this.LblPrecoAEnviar = new System.Windows.Forms.Label();
            this.GbxConfiguracoes = new System.Windows.Forms.GroupBox();
            this.LblTitUrlApi = new System.Windows.Forms.Label();
            this.LblIdEmpresa = new System.Windows.Forms.Label();
            this.LblEmpresa = new System.Windows.Forms.Label();
            this.LblUrlApi = new System.Windows.Forms.Label();
            this.BWJaldaZo = new System.ComponentModel.BackgroundWorker();
            this.PanJaldaZo.SuspendLayout();
            this.GbxEspecificos.SuspendLayout();
            this.GbxConfiguracoes.SuspendLayout();
            this.SuspendLayout();
            // 
            // PanJaldaZo
            // 
            this.PanJaldaZo.Controls.Add(this.LblTituloJaldaZo);
            this.PanJaldaZo.Dock = System.Windows.Forms.DockStyle.Top;
            this.PanJaldaZo.Location = new System.Drawing.Point(0, 0);
            this.PanJaldaZo.Name = "PanJaldaZo";
            this.PanJaldaZo.Size = new System.Drawing.Size(935, 71);
            this.PanJaldaZo.TabIndex = 2;
            // 
            // LblTituloJaldaZo
            // 
            this.LblTituloJaldaZo.AutoSize = true;
            this.LblTituloJaldaZo.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.LblTituloJaldaZo.Location = new System.Drawing.Point(372, 18);
            this.LblTituloJaldaZo.Name = "LblTituloJaldaZo";
            this.LblTituloJaldaZo.Size = new System.Drawing.Size(191, 21);
            this.LblTituloJaldaZo.TabIndex = 18;
            this.LblTituloJaldaZo.Text = "Configurações JaldaZo";
            // 
            // GbxEspecificos
            // 
            this.GbxEspecificos.Controls.Add(this.LblPrecoVendaSelecionado);
            this.GbxEspecificos.Controls.Add(this.LblPrecoAEnviar);
            this.GbxEspecificos.Dock = System.Windows.Forms.DockStyle.Top;
            this.GbxEspecificos.Location = new System.Drawing.Point(0, 71);
            this.GbxEspecificos.Name = "GbxEspecificos";
            this.GbxEspecificos.Size = new System.Drawing.Size(935, 57);
            this.GbxEspecificos.TabIndex = 4;
            this.GbxEspecificos.TabStop = false;
            this.GbxEspecificos.Text = "Atualizações Específicas";
            // 
            // LblPrecoVendaSelecionado
            // 
            this.LblPrecoVendaSelecionado.AutoSize = true;
            this.LblPrecoVendaSelecionado.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.LblPrecoVendaSelecionado.Location = new System.Drawing.Point(138, 19);
            this.LblPrecoVendaSelecionado.Name = "LblPrecoVendaSelecionado";
            this.LblPrecoVendaSelecionado.Size = new System.Drawing.Size(140, 15);
            this.LblPrecoVendaSelecionado.TabIndex = 22;
            this.LblPrecoVendaSelecionado.Text = "PrecoVendaSelecionado";
            // 
            // LblPrecoAEnviar
            // 
            this.LblPrecoAEnviar.AutoSize = true;
            this.LblPrecoAEnviar.Location = new System.Drawing.Point(31, 19);
            this.LblPrecoAEnviar.Name = "LblPrecoAEnviar";
            this.LblPrecoAEnviar.Size = new System.Drawing.Size(101, 15);
            this.LblPrecoAEnviar.TabIndex = 21;
            this.LblPrecoAEnviar.Text = "Tipo Preço Enviar:";
            // 
            // GbxConfiguracoes
            // 
            this.GbxConfiguracoes.Controls.Add(this.LblTitUrlApi);
            this.GbxConfiguracoes.Controls.Add(this.LblIdEmpresa);
            this.GbxConfiguracoes.Controls.Add(this.LblEmpresa);
            this.GbxConfiguracoes.Controls.Add(this.LblUrlApi);
            this.GbxConfiguracoes.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.GbxConfiguracoes.Location = new System.Drawing.Point(0, 134);
            this.GbxConfiguracoes.Name = "GbxConfiguracoes";
            this.GbxConfiguracoes.Size = new System.Drawing.Size(935, 70);
            this.GbxConfiguracoes.TabIndex = 5;
            this.GbxConfiguracoes.TabStop = false;
            this.GbxConfiguracoes.Text = "Configuração Atual";
            // 
            // LblTitUrlApi
            // 
            this.LblTitUrlApi.AutoSize = true;
            this.LblTitUrlApi.Location = new System.Drawing.Point(233, 19);
            this.LblTitUrlApi.Name = "LblTitUrlApi";
            this.LblTitUrlApi.Size = new System.Drawing.Size(83, 15);
            this.LblTitUrlApi.TabIndex = 19;
            this.LblTitUrlApi.Text = "Endereço URL:";
            // 
            // LblIdEmpresa
            // 
            this.LblIdEmpresa.AutoSize = true;
            this.LblIdEmpresa.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.LblIdEmpresa.Location = new System.Drawing.Point(106, 19);
            this.LblIdEmpresa.Name = "LblIdEmpresa";
            this.LblIdEmpresa.Size = new System.Drawing.Size(65, 15);
            this.LblIdEmpresa.TabIndex = 18;
            this.LblIdEmpresa.Text = "IdEmpresa";
            // 
            // LblEmpresa
            // 
            this.LblEmpresa.AutoSize = true;
            this.LblEmpresa.Location = new System.Drawing.Point(31, 19);
            this.LblEmpresa.Name = "LblEmpresa";
            this.LblEmpresa.Size = new System.Drawing.Size(71, 15);
            this.LblEmpresa.TabIndex = 17;
            this.LblEmpresa.Text = "Id Empresa :";
            // 
            // LblUrlApi
            // 
            this.LblUrlApi.AutoSize = true;
            this.LblUrlApi.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.LblUrlApi.Location = new System.Drawing.Point(322, 19);
            this.LblUrlApi.Name = "LblUrlApi";
            this.LblUrlApi.Size = new System.Drawing.Size(45, 15);
            this.LblUrlApi.TabIndex = 16;
            this.LblUrlApi.Text = "Url Api";
            // 
            // BWJaldaZo
            // 
            this.BWJaldaZo.WorkerSupportsCancellation = true;
            this.BWJaldaZo.DoWork += new System.ComponentModel.DoWorkEventHandler(this.BWJaldaZo_DoWork);
            this.BWJaldaZo.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.BWJaldaZo_RunWorkerCompleted);
            // 
            // ucWix
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.GbxConfiguracoes);
            this.Controls.Add(this.GbxEspecificos);
            this.Controls.Add(this.PanJaldaZo);
            this.Name = "ucWix";
            this.Size = new System.Drawing.Size(935, 204);
            this.PanJaldaZo.ResumeLayout(false);
            this.PanJaldaZo.PerformLayout();
            this.GbxEspecificos.ResumeLayout(false);
            this.GbxEspecificos.PerformLayout();
            this.GbxConfiguracoes.ResumeLayout(false);
            this.GbxConfiguracoes.PerformLayout();
            this.ResumeLayout(false);
        }
    }

}
