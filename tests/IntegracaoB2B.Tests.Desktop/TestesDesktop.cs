/*
 * End-to-end tests: each one starts an environment for a mode, opens the main form and asserts on
 * the log lines one sync cycle writes to the form's list box. To cancel mid-cycle, the API or the
 * stub is frozen with STOP and later resumed with CONT, and form handlers are invoked through
 * reflection while the request is held. Some tests seed erp.db through sqlite3 or break it on
 * purpose. Disposing the environment waits for the controller to finish.
 */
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
            // Nothing is clicked: the cycle must start by itself once the form loads.
            using (var a = Ambiente.Iniciar("JaldaZo"))
            {
                a.AbrirForm();
                var log = a.EsperarLog("Término da Sincronização");
                // The first three lines must be exactly these, in this order, before the cycle
                // start line at index 3.
                Assert.Equal(new[] { "Sincronicação Iniciada com sucesso!", "Timer. Iniciando nova integração", "--------------------" }, log.Take(3));
                Assert.StartsWith("Inicio da Sincronização", log[3]);
                Assert.DoesNotContain(log, x => x.Contains("Erro na"));
                Assert.EndsWith(" - Integração JaldaZo", a.NaUi(() => a.Form.Text));
                // Single throws unless the configuration panel holds exactly one control of this
                // mode's type.
                var uc = Assert.IsType<UcJaldaZo>(a.NaUi(() => a.Campo<Panel>("panelConfiguracao").Controls.OfType<UcJaldaZo>().Single()));
                // Shows that the settings file from the run folder was read, because only there
                // was the stub address rewritten to the chosen port.
                Assert.Equal(a.UrlPlataformas + "/jaldazo", a.NaUi(() => Ambiente.Campo<Label>(uc, "LblUrlApi").Text));
                Assert.Equal("1", a.NaUi(() => Ambiente.Campo<Label>(uc, "LblIdEmpresa").Text));
                // Sem gerenciador de janelas (Xvfb) a janela não chega a minimizar; fica o ícone da bandeja.
                Assert.True(a.NaUi(() => a.Campo<NotifyIcon>("notifyIcon1").Visible));
                // The double-click handler is invoked directly with null sender and arguments; it
                // must restore the window and hide the tray icon.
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
                // Waits up to 600 × 20 ms = 12 s for the form's API configuration to be loaded, so
                // the pause freezes the cycle's requests and not the configuration load.
                for (int i = 0; i < 600 && (a.Form == null || a.Campo<object>("_configuracaoApi") == null); i++) Thread.Sleep(20);
                a.Sinal("STOP"); // a primeira requisição do ciclo fica presa na API
                // The stage writes this line before its request, so it appears even though the API
                // is frozen.
                a.EsperarLog("Sincronização Produtos iniciada");
                // Gives the first request time to reach the frozen API and block there.
                Thread.Sleep(500);
                a.Chamar("Callback", (object)null); // um tique com o ciclo em curso não começa outro
                a.Chamar("BtnFinalizar_Click", null, null);
                a.Chamar("Callback", (object)null); // nem depois do Finalizar, enquanto o ciclo cancelado não termina
                a.Sinal("CONT");
                var log = a.EsperarLog("Término da Sincronização");
                // A single timer line shows that neither extra Callback started a second cycle.
                Assert.Single(log, "Timer. Iniciando nova integração");
                Assert.Contains("Aguardando Finalização da Operação Atual", log);
                Assert.Contains("Sincronicação Finalizada", log);
                Assert.Contains("Sincronização Cancelada", log);
                // The stock stage never starts, so cancellation takes effect at the next stage
                // boundary.
                Assert.DoesNotContain(log, x => x.StartsWith("Sincronização de Estoque"));
                Assert.True(a.NaUi(() => a.Campo<Button>("BtnIniciar").Enabled));
                var timer = (System.Threading.Timer)typeof(FormPrincipal).GetField("_timer", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                // The assertion passes whether Change throws or returns false, which are the two
                // ways a disposed timer can respond; either way, Finalizar disposed it.
                Assert.Throws<ObjectDisposedException>(() => { if (!timer.Change(-1, -1)) throw new ObjectDisposedException("_timer"); });

                // With the existing mapping, index 5 is one minute, so TimerInterval must hold
                // 60000 ms.
                a.NaUi(() => a.Campo<ComboBox>("ComboTempoSincronizar").SelectedIndex = 5); // "1" minuto
                Assert.Equal(60000L, a.Campo<long>("TimerInterval"));
                // Waits up to 10 s for the cancelled cycle to wind down before Iniciar is pressed.
                for (int i = 0; i < 100 && a.Controle.IsBusy(); i++) Thread.Sleep(100);
                a.Chamar("BtnIniciar_Click", null, null);
                log = a.EsperarLog("Término da Sincronização");
                // Index 0 holding the start message shows that this log belongs to the restarted
                // run.
                Assert.Equal("Sincronicação Iniciada com sucesso!", log[0]);
                Assert.Contains("Sincronização de Estoque encerrada...", log);
            }
        }

        [Fact]
        public void Finalizar_no_LanriZo_para_a_paginacao_de_produtos_e_as_etapas_seguintes()
        {
            using (var a = Ambiente.Iniciar("LanriZo"))
            {
                // Um produto sem NCM é recusado a cada página, e sempre há uma página seguinte.
                a.Sql("LanriZo/Produto/SincronizarEstoque", @"Insert into tbEmpresa(IdEmpresa, IdEmpresaEstoque, IdGrupoPreco) values (1, 1, 1);
                    Insert into prMarca(IdMarca, Descricao) values (1, 'ACME'); Insert into prGrupo(IdGrupo, Descricao) values (1, 'Ferramentas');
                    Insert into prProduto(IdProduto, IdMarca, IdGrupo, Descricao, IdUnidadeVenda) values (3, 1, 1, 'CHAVE C', 'UN');
                    Insert into prProdutoAnuncio(IdProdutoAnuncio, IdProduto, IdPlataforma) values (13, 3, 1);
                    Insert into prPrecoProduto(IdProduto, IdGrupoPreco, FlagPrincipal, PrecoVenda1) values (3, 1, 1, 30);
                    Insert into plSincProduto(IdProduto, IdPlataforma, FlagAtualizado) values (3, 1, 0);");
                a.AbrirForm();
                for (int i = 0; i < 600 && (a.Form == null || a.Campo<object>("_configuracaoApi") == null); i++) Thread.Sleep(20);
                // Same hold as in the previous test: wait for the configuration, freeze the API,
                // press Finalizar mid-request, then resume.
                a.Sinal("STOP");
                a.EsperarLog("Sincronização Produtos iniciada");
                Thread.Sleep(500);
                a.Chamar("BtnFinalizar_Click", null, null);
                a.Sinal("CONT");
                var log = a.EsperarLog("Término da Sincronização");
                // Page 1 is logged once, with the single product lacking NCM as its error; no
                // further page is fetched after Finalizar, although one always exists.
                Assert.Single(log, x => x.StartsWith("Sincronização Produtos: Página: 1 ") && x.Contains("Total Erros: 1"));
                Assert.Single(log, "Sincronização de Produtos Cancelada");
                // The substring bortada matches the aborted message whatever the case of its first
                // letter; neither later stages nor an abort may appear.
                Assert.DoesNotContain(log, x => x.Contains("Estoque") || x.Contains("Pedidos") || x.Contains("bortada"));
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
                // Each page fails with a 500 and is logged; the third failure aborts the stage, so
                // exactly three error lines appear.
                Assert.Equal(3, log.Count(x => x.StartsWith("Erro na sincronização da Página: ") && x.Contains("InternalServerError")));
                Assert.Contains("Operação Abortada. 3 Páginas com erros", log);
            }
        }

        [Fact]
        public void Registros_recusados_de_uma_pagina_nao_contam_como_paginas_com_erro_no_Wix()
        {
            using (var a = Ambiente.Iniciar("Wix"))
            {
                // Página 1: um produto aceito e dois recusados pela loja (nome longo demais).
                a.Sql("Wix/Produto/SincronizarProdutos", @"insert into tbEmpresa (IdEmpresa, Nome, IdEmpresaEstoque, IdGrupoPreco) values (1, 'Loja', 1, 1);
                    insert into prMarca (IdMarca, Descricao) values (1, 'Acme');
                    insert into prProduto (IdProduto, Descricao, PesoBruto, IdMarca) values (1, 'Caneca', 0.5, 1), (2, '" + new string('X', 81) + @"', 0.5, 1), (3, '" + new string('Y', 81) + @"', 0.5, 1);
                    insert into prProdutoAnuncio (IdProduto, IdProdutoAnuncio, IdPlataforma, Titulo) select IdProduto, IdProduto, 1, Descricao from prProduto;
                    insert into prPrecoProduto (IdProduto, FlagPrincipal, IdGrupoPreco, PrecoVenda1) select IdProduto, 1, 1, 10 from prProduto;
                    insert into plSincProduto (IdProduto, IdPlataforma, FlagAtualizado, DataCriacao) select IdProduto, 1, 0, datetime('now') from prProduto;");
                // Only the stub is frozen, so the API has already read page 1 from the database
                // and is blocked sending it to the store.
                a.Sinal("STOP", a.Plataformas); // a página 1 fica presa na loja, já lida do banco
                a.AbrirForm();
                a.EsperarLog("Inicio da Sincronização");
                // Three seconds give the API time to read page 1 and block on the stub before the
                // table is renamed.
                Thread.Sleep(3000);
                // As páginas seguintes falham (500): a consulta dos pendentes não acha mais a tabela de marcas.
                a.Sql(null, "alter table prMarca rename to prMarcaAntiga;");
                a.Sinal("CONT", a.Plataformas);
                var log = a.EsperarLog("Término da Sincronização");
                // Page 1 completes with 1 updated and 2 rejected, which still counts as a
                // successful page.
                Assert.Single(log, x => x.StartsWith("Sincronização Produtos: Página: 1 ") && x.EndsWith("Total Atualizados: 1 - Total Erros: 2"));
                // Splitting "Erro na sincronização da Página: N." on spaces puts N. at index 5;
                // pages 2, 3 and 4 fail, so the page with rejected records is not among the three
                // that cause the abort.
                Assert.Equal(new[] { 2, 3, 4 }, log.Where(x => x.StartsWith("Erro na sincronização da Página: ")).Select(x => int.Parse(x.Split(' ')[5].TrimEnd('.'))));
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
                // Each search starts at the previous match, so the prefixes must appear in the
                // given order, and two consecutive prefixes may match the same line.
                var i = 0;
                foreach (var linha in linhas)
                {
                    i = log.FindIndex(i, x => x.StartsWith(linha));
                    // FindIndex returns -1 when the prefix is missing after the previous match,
                    // and the whole log goes into the failure message.
                    Assert.True(i >= 0, $"Sem '{linha}' na ordem:\n{string.Join("\n", log)}");
                }
                // Besides the order, the cycle must contain no error line and no abort.
                Assert.DoesNotContain(log, x => x.Contains("Erro na") || x.Contains("ERRO") || x.Contains("bortada"));
            }
        }
    }
}
