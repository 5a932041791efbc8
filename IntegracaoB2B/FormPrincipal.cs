#if !NETFRAMEWORK
using Microsoft.AspNetCore.Hosting;
#endif
using System;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading;
using System.Windows.Forms;
using static IntegracaoB2B.Components.ucIntegrador;

namespace IntegracaoB2B
{
    public partial class FormPrincipal : Form
    {
        /// <summary>
        /// 0 means idle and 1 means a sync cycle is in progress. Callback sets it to 1 and only
        /// then starts work. MyWorkCompleted and AjustaTela put it back to 0.
        /// </summary>
        private int running;
        /// <summary>
        /// Milliseconds. For example, the combo item "5" gives 5 * 60 * 1000 = 300000.
        /// </summary>
        private long TimerInterval;
        private const string UrlApiBase = "http://127.0.0.1:1250/api/";
        private static System.Threading.Timer _timer;
        private Common.Models.ConfiguracaoApi _configuracaoApi;
#if !NETFRAMEWORK
        private IWebHost Currenthost;
#endif
        private Components.ucIntegrador _ucIntegrador;

        public FormPrincipal()
        {
            InitializeComponent();
            LogEvent += MyEventLog;
            CancelWorkEvent += MyEventCancel;
            WorkCompletedEvent += MyWorkCompleted;
        }

        private void FormPrincipal_Load(object sender, EventArgs e)
        {
            // Mono raises Load again when the window is recreated (ShowInTaskbar in Resize); the
            // start runs once.
            Load -= FormPrincipal_Load;

            if (CheckExeIsRunning())
            {
                MessageBox.Show("Já existe outra instancia do Integrador em execução! Este Aplicativo será encerrado", "Integração Inválida");
                Close();
                return;
            }

            LbxLog.Items.Clear();
            // Index 4 is the "5" item. Setting it raises SelectedIndexChanged, which fills
            // TimerInterval. This must happen before BtnIniciar_Click creates the timer.
            ComboTempoSincronizar.SelectedIndex = 4;
            AjustaTela(false);
#if !NETFRAMEWORK
            Currenthost = Api.Program.ObterWebhost("Development");
            // RunAsync is not awaited, so Load continues while the host keeps running in the
            // background.
            _ = Currenthost.RunAsync();
#endif
            try 
            { 
                // This must come before CriaControleConfiguracoes, which reads _configuracaoApi.
                ObterConfiguracao(true);
                CriaControleConfiguracoes();
                Application.DoEvents();
                WindowState = FormWindowState.Minimized;
                notifyIcon1.Visible = true;
                notifyIcon1.ShowBalloonTip(2000);
                // This blocks the UI thread for the balloon's 2000 ms before the sync starts.
                Thread.Sleep(2000);
                // The sync starts automatically. The handler ignores sender and args, so nulls are
                // accepted.
                BtnIniciar_Click(null, null);
            }
            catch (Exception ex) 
            {
                // If loading or building the control fails, both buttons are disabled so no sync
                // can start without a control.
                MessageBox.Show(ex.Message);
                BtnIniciar.Enabled = false;
                BtnFinalizar.Enabled = false;
            };
        }

        private void FormPrincipal_FormClosing(object sender, FormClosingEventArgs e)
        {
#if !NETFRAMEWORK
            Currenthost?.StopAsync();
#endif
        }

        private void FormPrincipal_Resize(object sender, EventArgs e)
        {
            if (WindowState == FormWindowState.Minimized)
            {
                ShowInTaskbar = false;
                notifyIcon1.Visible = true;
                notifyIcon1.ShowBalloonTip(1000);
            }
        }


        //define o UC de configuração de acordo com o modo de operação
        private void CriaControleConfiguracoes()
        {
            // Each mode adds exactly one control to the panel. A mode not listed leaves
            // _ucIntegrador null.
            switch (_configuracaoApi.ModoFuncionamento)
            {
                case Common.Models.IConfiguracaoApi.EnumModoFuncionamento.VelmeNix:
                    {
                        Text = Text + " - Integração PRITAVIK Digital";
                        _ucIntegrador = new Components.VelmeNix.ucVelmeNix(_configuracaoApi.ConfigVelmeNix, UrlApiBase);
                        panelConfiguracao.Controls.Add(_ucIntegrador);
                        break;
                    }
                case Common.Models.IConfiguracaoApi.EnumModoFuncionamento.TrayEcommerce:
                    {
                        Text = Text + " - Integração Tray Ecommerce";
                        _ucIntegrador = new Components.TrayEcommerce.ucConfigTrayEcommerce(_configuracaoApi.ConfigTrayEcommerce, UrlApiBase);
                        panelConfiguracao.Controls.Add(_ucIntegrador);
                        break;
                    }
                case Common.Models.IConfiguracaoApi.EnumModoFuncionamento.CommercePlus:
                    {
                        Text = Text + " - Integração Commerce Plus";
                        _ucIntegrador = new Components.CommercePlus.ucCommercePlus(_configuracaoApi.ConfigCommercePlus, UrlApiBase);
                        panelConfiguracao.Controls.Add(_ucIntegrador);
                        break;
                    }
                case Common.Models.IConfiguracaoApi.EnumModoFuncionamento.Obdador:
                    {
                        Text = Text + " - Integração Obdador";
                        _ucIntegrador = new Components.Obdador.ucObdador(_configuracaoApi.ConfigObdador, UrlApiBase);
                        panelConfiguracao.Controls.Add(_ucIntegrador);
                        break;
                    }
                case Common.Models.IConfiguracaoApi.EnumModoFuncionamento.Wix:
                    {
                        Text = Text + " - Integração WIX";
                        _ucIntegrador = new Components.Wix.UcWix(_configuracaoApi.ConfigWix, UrlApiBase);
                        panelConfiguracao.Controls.Add(_ucIntegrador);
                        break;
                    }
                case Common.Models.IConfiguracaoApi.EnumModoFuncionamento.JaldaZo:
                    {
                        Text = Text + " - Integração JaldaZo";
                        _ucIntegrador = new Components.JaldaZo.UcJaldaZo(_configuracaoApi.ConfigJaldaZo, UrlApiBase);
                        panelConfiguracao.Controls.Add(_ucIntegrador);
                        break;
                    }
                case Common.Models.IConfiguracaoApi.EnumModoFuncionamento.LanriZo:
                    {
                        Text = Text + " - Integração Shopping de Preço";
                        _ucIntegrador = new Components.LanriZo.ucLanriZo(_configuracaoApi.ConfigLanriZo, UrlApiBase);
                        panelConfiguracao.Controls.Add(_ucIntegrador);
                        break;
                    }
            }
        }

        private void MyEventLog(string msg, bool success)
        {
            // Log events can arrive from worker threads, so the update is marshalled to the UI
            // thread. Selecting the last item keeps the newest line in view.
            LbxLog.BeginInvoke(new MethodInvoker(() =>
            {
                LbxLog.Items.Add(msg);
                LbxLog.SelectedIndex = LbxLog.Items.Count - 1;
            }));
        }


        private void MyEventCancel(string msg)
        {
            LbxLog.BeginInvoke(new MethodInvoker(() =>
            {
                LbxLog.Items.Add(msg);
            }));
            AjustaTela(false);

        }

        private void MyWorkCompleted()
        {
            // Releases the flag so the next timer tick can start a new cycle.
            Interlocked.Exchange(ref running, 0);
        }

        private void BtnIniciar_Click(object sender, EventArgs e)
        {
            // The timer's due time is 0, so the first Callback runs at once on a pool thread. Its
            // BeginInvoke lines are queued until this handler returns, so the Clear below does not
            // remove them.
            AjustaTela(true);
            LbxLog.Items.Clear();
            LbxLog.Items.Add("Sincronicação Iniciada com sucesso!");
        }

        private void BtnFinalizar_Click(object sender, EventArgs e)
        {
            // Cancellation is only requested, not awaited. The timer is disposed either way.
            if (_ucIntegrador.IsBusy())
            {
                LbxLog.Items.Add("Aguardando Finalização da Operação Atual");
                _ucIntegrador.CancelWork();
            }

            AjustaTela(false);
            LbxLog.Items.Add("Sincronicação Finalizada");
        }

        private void AjustaTela(bool iniciar)
        {
            BtnIniciar.Enabled = !iniciar;
            BtnFinalizar.Enabled = iniciar;
            ComboTempoSincronizar.Enabled = !iniciar;
            // The flag is reset on both start and stop. A cycle left over from before is still
            // waited on, because Callback checks IsBusy.
            Interlocked.Exchange(ref running, 0);
            if (iniciar)
            {
                // The first tick is immediate, then one tick every TimerInterval milliseconds.
                _timer = new System.Threading.Timer(Callback, null, 0, TimerInterval);
            }
            else
            {
                _timer?.Dispose();
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread. Ticks that arrive while a cycle is still running return at
        /// once, also when Finalizar released the flag and the cancelled cycle has not ended yet
        /// (its WorkCompleted releases it again).
        /// </summary>
        public void Callback(Object state)
        {
            //Interlocked só deixa executar o Callback se a variavel estiver em 0, passando-a para 1
            if (Interlocked.CompareExchange(ref running, 1, 0) != 0 || _ucIntegrador.IsBusy()) { return; }

            LbxLog.BeginInvoke(new MethodInvoker(() =>
            {
                LbxLog.Items.Add("Timer. Iniciando nova integração");
                LbxLog.Items.Add("--------------------");
            }));

            _ucIntegrador.DoWork();
        }

        bool CheckExeIsRunning()
        {
            // The list includes this process, so a count above 1 means another instance with this
            // name is running.
            return (Process.GetProcessesByName("IntegracaoB2B").Count() > 1);
        }

        void ObterConfiguracao(bool Iniciar)
        {
            try
            {
                _configuracaoApi = new Services.ServiceConfiguracao().ObterConfiguracao(UrlApiBase);
            }
            catch (Exception ex)
            {
                // Only the message is kept when rethrowing, and Load shows it to the user.
                throw new Exception(ex.Message);
            }
        }

        private void ComboTempoSincronizar_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Items are minute strings. For example, "15" gives 15 * 60 * 1000 = 900000 ms. The
            // combo is disabled while running, so a new value only takes effect on the next start.
            if (ComboTempoSincronizar.SelectedItem != null)
            {
                int novoTempo = Convert.ToInt32(ComboTempoSincronizar.SelectedItem);
                novoTempo = novoTempo * 60 * 1000;
                TimerInterval = novoTempo;
            }
        }

        private void EnviarEmailSincronizacao(string mensagemCorpo)
        {
            using (var httpClient = new HttpClient())
            {
                var email = new { Mensagem = mensagemCorpo, Destinatario = _configuracaoApi.DestinatarioEmail };
                var request = new HttpRequestMessage(HttpMethod.Post, new Uri($"{UrlApiBase}BlingEstoque/EnviarEmailSincronizacao"))
                {
                    Content = JsonContent.Create(email)
                };
                // SendAsync(...).Result blocks the calling thread for up to this timeout.
                httpClient.Timeout = TimeSpan.FromMinutes(10);

                using (var response = httpClient.SendAsync(request).Result)
                {
                    if (response.IsSuccessStatusCode)
                    {
                        JsonSerializer.Deserialize<Common.Models.PortalVelmeNix.ResultIntegracaoPRITAVIK>(response.Content.ReadAsStringAsync().Result);
                        LbxLog.BeginInvoke(new MethodInvoker(() =>
                        {
                            LbxLog.Items.Add("Email enviado com sucesso!");
                        }));
                        return;
                    }

                    string stringData = response.Content.ReadAsStringAsync().Result;
                    LbxLog.BeginInvoke(new MethodInvoker(() =>
                    {
                        LbxLog.Items.Add("Falha ao enviar email " + stringData);
                    }));
                }
            }
        }

        private void NotifyIcon1_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            ShowInTaskbar = true;
            notifyIcon1.Visible = false;
            WindowState = FormWindowState.Normal;
        }
    }
}
