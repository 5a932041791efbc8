using System.Reflection;
using IntegracaoB2B.Components.JaldaZo;

namespace IntegracaoB2B.Tests.Desktop
{
    /// <summary>O programa de mesa (build net48, no Mono) contra a API real, filha deste processo, sobre os substitutos.</summary>
    public class TestesDesktop
    {
        [Fact]
        public void Inicio_le_a_configuracao_mostra_o_controle_do_modo_e_roda_o_ciclo()
        {
            using (var a = Ambiente.Iniciar("JaldaZo"))
            {
                a.AbrirForm();
                var log = a.EsperarLog("Término da Sincronização");
                Assert.Equal(new[] { "Sincronicação Iniciada com sucesso!", "Timer. Iniciando nova integração", "--------------------" }, log.Take(3));
                Assert.StartsWith("Inicio da Sincronização", log[3]);
                Assert.DoesNotContain(log, x => x.Contains("Erro na"));
                Assert.EndsWith(" - Integração JaldaZo", a.NaUi(() => a.Form.Text));
                var uc = Assert.IsType<UcJaldaZo>(a.NaUi(() => a.Campo<Panel>("panelConfiguracao").Controls.OfType<UcJaldaZo>().Single()));
                Assert.Equal(a.UrlPlataformas + "/jaldazo", a.NaUi(() => Ambiente.Campo<Label>(uc, "LblUrlApi").Text));
                Assert.Equal("1", a.NaUi(() => Ambiente.Campo<Label>(uc, "LblIdEmpresa").Text));
                // Sem gerenciador de janelas (Xvfb) a janela não chega a minimizar; fica o ícone da bandeja.
                Assert.True(a.NaUi(() => a.Campo<NotifyIcon>("notifyIcon1").Visible));
                a.Chamar("NotifyIcon1_MouseDoubleClick", null, null);
                Assert.Equal(FormWindowState.Normal, a.NaUi(() => a.Form.WindowState));
                Assert.True(a.NaUi(() => a.Form.ShowInTaskbar && !a.Campo<NotifyIcon>("notifyIcon1").Visible));
                Assert.Single(a.Log(), x => x.StartsWith("Inicio da Sincronização")); // o Load roda uma vez só
            }
        }

        [Fact]
        public void Finalizar_cancela_o_ciclo_na_proxima_etapa_e_Iniciar_recomeca_com_o_intervalo_escolhido()
        {
            using (var a = Ambiente.Iniciar("JaldaZo"))
            {
                a.AbrirForm();
                for (int i = 0; i < 600 && (a.Form == null || a.Campo<object>("_configuracaoApi") == null); i++) Thread.Sleep(20);
                a.Sinal("STOP"); // a primeira requisição do ciclo fica presa na API
                a.EsperarLog("Sincronização Produtos iniciada");
                Thread.Sleep(500);
                a.Chamar("Callback", (object)null); // um tique com o ciclo em curso não começa outro
                a.Chamar("BtnFinalizar_Click", null, null);
                a.Chamar("Callback", (object)null); // nem depois do Finalizar, enquanto o ciclo cancelado não termina
                a.Sinal("CONT");
                var log = a.EsperarLog("Término da Sincronização");
                Assert.Single(log, "Timer. Iniciando nova integração");
                Assert.Contains("Aguardando Finalização da Operação Atual", log);
                Assert.Contains("Sincronicação Finalizada", log);
                Assert.Contains("Sincronização Cancelada", log);
                Assert.DoesNotContain(log, x => x.StartsWith("Sincronização de Estoque"));
                Assert.True(a.NaUi(() => a.Campo<Button>("BtnIniciar").Enabled));
                var timer = (System.Threading.Timer)typeof(FormPrincipal).GetField("_timer", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                Assert.Throws<ObjectDisposedException>(() => { if (!timer.Change(-1, -1)) throw new ObjectDisposedException("_timer"); });

                a.NaUi(() => a.Campo<ComboBox>("ComboTempoSincronizar").SelectedIndex = 5); // "1" minuto
                Assert.Equal(60000L, a.Campo<long>("TimerInterval"));
                for (int i = 0; i < 100 && a.Controle.IsBusy(); i++) Thread.Sleep(100);
                a.Chamar("BtnIniciar_Click", null, null);
                log = a.EsperarLog("Término da Sincronização");
                Assert.Equal("Sincronicação Iniciada com sucesso!", log[0]);
                Assert.Contains("Sincronização de Estoque encerrada...", log);
            }
        }

        [Fact]
        public void Erro_da_API_fica_no_log_e_a_etapa_aborta_depois_de_tres_falhas()
        {
            // Com erp.db sendo uma pasta, o banco não abre e a rota do Wix responde 500.
            using (var a = Ambiente.Iniciar("Wix", pasta => Directory.CreateDirectory(Path.Combine(pasta, "erp.db"))))
            {
                a.AbrirForm();
                var log = a.EsperarLog("Término da Sincronização");
                Assert.Equal(3, log.Count(x => x.StartsWith("Erro na sincronização da Página: ") && x.Contains("InternalServerError")));
                Assert.Contains("Operação Abortada. 3 Páginas com erros", log);
            }
        }

        [Theory]
        [InlineData("VelmeNix", "Início da Sincronização", "Página: 1: ", "Término da Sincronização")]
        [InlineData("TrayEcommerceOrigemTray", "Página: 1: ", "Inicio: ", "Término da Sincronização")]
        [InlineData("TrayEcommerce", "Início Sincronização Produto", "Página: 1: ", "Término da Sincronização")]
        [InlineData("CommercePlus", "Sincronização Produto: Página: 1 ", "Sincronização Estoque: Página: 1 ", "Sincronização Pedidos: Página: 1 ", "Sincronização Notas: Página: 1 ", "Término da Sincronização")]
        [InlineData("CommercePlusFirebird", "Sincronização Produto: Página: 1 ", "Sincronização Estoque: Página: 1 ", "Sincronização Pedidos: Página: 1 ", "Sincronização Notas: Página: 1 ", "Término da Sincronização")]
        [InlineData("Obdador", "Sincronização Produtos: Página: 1 ", "Sincronização Clientes: Página: 1 ", "Sincronização Fornecedores: Página: 1 ", "Término da Sincronização")]
        [InlineData("Wix", "Sincronização Produtos: Página: 1 ", "Término da Sincronização")]
        [InlineData("JaldaZo", "Sincronização Produtos: Página: 1 ", "Sincronização Produtos encerrada...", "Sincronização Estoque: Página: 1 ", "Sincronização de Estoque encerrada...", "Término da Sincronização")]
        [InlineData("LanriZo", "Sincronização Produtos: Página: 1 ", "Sincronização Estoque: Página: 1 ", "Sincronização Pedidos: Página: 0 ", "Sincronização Notas: Página: 0 ", "Término da Sincronização")]
        public void Ciclo_do_modo(string modo, params string[] linhas)
        {
            using (var a = Ambiente.Iniciar(modo))
            {
                a.AbrirForm();
                var log = a.EsperarLog("Término da Sincronização").ToList();
                var i = 0;
                foreach (var linha in linhas)
                {
                    i = log.FindIndex(i, x => x.StartsWith(linha));
                    Assert.True(i >= 0, $"Sem '{linha}' na ordem:\n{string.Join("\n", log)}");
                }
                Assert.DoesNotContain(log, x => x.Contains("Erro na") || x.Contains("ERRO") || x.Contains("bortada"));
            }
        }
    }
}
