/*
 * Runs one synchronisation pass against the integration web service on a BackgroundWorker and
 * reports progress through the base class's log and completion events. The constructor stores the
 * settings and the service base address and writes the current settings into the labels. DoWork
 * starts the worker, whose handler picks a path from ModoFuncionamento. In OrigemTray mode it
 * pulls product pages by number and then calls the client endpoint once. In any other mode it
 * repeats the product sync until the service reports no further page, then optionally syncs
 * orders. Each step is a blocking HTTP GET whose JSON body becomes a ResultIntegracaoTray.
 */
using IntegracaoB2B.Common.Models.PortalTrayEcommerce;
using System;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Windows.Forms;

namespace IntegracaoB2B.Components.TrayEcommerce
{
    public partial class ucConfigTrayEcommerce : ucIntegrador
    {

        /// <summary>
        /// Read by the constructor for the labels and by the worker to choose the sync path and
        /// whether orders are synced.
        /// </summary>
        private readonly IConfigTrayEcommerce _configTrayEcommerce;
        /// <summary>
        /// Prefix for every request. Endpoint paths are appended by plain concatenation, so the
        /// base must end with a path separator: a base ending in "api" with no slash would produce
        /// "apiTrayEcommerce/...".
        /// </summary>
        private readonly string _urlApiBase;



        public ucConfigTrayEcommerce(IConfigTrayEcommerce configTrayEcommerce, string urlApiBase)
        {
            InitializeComponent();
            _configTrayEcommerce = configTrayEcommerce;
            _urlApiBase = urlApiBase;

            // Escrever na Tela
            labelUrlApiTray.Text = _configTrayEcommerce.UrlApiTray;
            // A null selected price shows a fixed "do not update" text; a value such as 2 shows
            // "Preço 2".
            labelPrecoEspecifico.Text = _configTrayEcommerce.PrecoVendaSelecionado == null ? "Não Atualizar Preço de Venda" : $"Preço {_configTrayEcommerce.PrecoVendaSelecionado.Value}";
            labelIdEmpresa.Text = _configTrayEcommerce.IdEmpresa.ToString();
            // If ModoFuncionamento matches neither value, neither branch runs and the label keeps
            // the placeholder text set in the designer.
            if (_configTrayEcommerce.ModoFuncionamento == IConfigTrayEcommerce.EnumModoFuncionamento.OrigemTray) labelModoFuncionamento.Text = $"Origem Tray"; 
            if (_configTrayEcommerce.ModoFuncionamento == IConfigTrayEcommerce.EnumModoFuncionamento.OrigemWeb) labelModoFuncionamento.Text = $"Origem Web";

        }

        /// <summary>
        /// RunWorkerAsync throws InvalidOperationException if the worker is already running, so
        /// callers should check IsBusy first.
        /// </summary>
        public override void DoWork() => BWTrayECommerce.RunWorkerAsync();
   
        /// <summary>
        /// Only sets CancellationPending; the designer enables WorkerSupportsCancellation. DoWork
        /// checks the flag between steps, so a request already in flight runs to completion or
        /// timeout first.
        /// </summary>
        public override void CancelWork() => BWTrayECommerce.CancelAsync();
  
        public override bool IsBusy() => BWTrayECommerce.IsBusy;

        /// <summary>
        /// Raised after every exit from DoWork, including the early returns, so the host is told
        /// the pass ended whether it finished, was cancelled or aborted.
        /// </summary>
        private void BWTrayECommerce_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            SendWorkCompletedEvent();
        }

        private void BWTrayECommerce_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            // Page counters are incremented before each request, so the first page requested and
            // logged is 1. The totals are accumulated but only the per-page figures are logged.
            var paginaProdutos = 0;
            // Counts failed product pages over the whole pass. It is never reset, so three
            // failures in total abort the pass, even if they are not consecutive. Both product
            // loops share it.
            var errosPaginaOrigemTray = 0;
            var totalProdutos = 0;
            var totalProdutosAtualizados = 0;
            var paginaPedidos = 0;
            var errosPaginaOrigemTrayPedidos = 0;
            var totalPedidos = 0;
            var totalPedidosAtualizados = 0;
            var startTimeSincronizacao = DateTime.Now;
            var startTimeProduto = DateTime.Now;
            var startTimePedido = DateTime.Now;
            var startTimeCliente = DateTime.Now;

            // Both flags start true and nothing changes them, so in OrigemTray mode products and
            // then clients always run.
            var ProcessarProdutosOrigemTray = true;
            var ProcessarClientesOrigemTray = true;
            try
            {
                SendLogEvent("Início da Sincronização: " + startTimeSincronizacao.ToLongTimeString(), true);
                if (_configTrayEcommerce.ModoFuncionamento == IConfigTrayEcommerce.EnumModoFuncionamento.OrigemTray)
                {
                    if (ProcessarProdutosOrigemTray)
                    {
                        // The loop ends only when the service returns ExisteProximaPagina false,
                        // on cancellation, or after the third failed page. A null
                        // ExisteProximaPagina moves on to the next page.
                        while (true)
                        {
                            paginaProdutos++;

                            if (BWTrayECommerce.CancellationPending)
                            {
                                e.Cancel = true;
                                SendLogEvent("Sincronização Cancelada", true);
                                return;
                            }

                            try
                            {
                                var result = ProcessarPaginaOrigemTray(paginaProdutos);
                                if (!string.IsNullOrEmpty(result.MensagemErro))
                                {
                                    // A service-reported error message goes through the same catch
                                    // as transport errors, so it is logged and counted toward the
                                    // abort limit.
                                    throw new Exception(result.MensagemErro);
                                }
                                totalProdutos += result.QuantidadeRegistros;
                                totalProdutosAtualizados += result.CodigosAtualizados.Count;

                                var logMessage = $"Página: {paginaProdutos}: Inicio: {startTimeProduto.ToLongTimeString()} Termino: {DateTime.Now.ToLongTimeString()} ->  ";
                                logMessage += result.CodigosAtualizados.Count > 0 ?
                                    $" {result.CodigosAtualizados.Count} Produtos Atualizados, Códigos: {string.Join(",", result.CodigosAtualizados)}" :
                                     "Nenhum item pendente";

                                SendLogEvent(logMessage, true);

                                // One-second pause between successful pages. The catch path skips
                                // it, so after a failure the next page is requested immediately.
                                System.Threading.Thread.Sleep(1000);

                                if (result.ExisteProximaPagina.HasValue)
                                {
                                    if (!result.ExisteProximaPagina.Value) break;
                                }
                            }
                            catch (Exception ex)
                            {
                                // The failed page is not retried. The loop continues with the next
                                // page number, so a single failure leaves that page unprocessed.
                                // Errors are logged with false as the second argument; success
                                // messages use true.
                                SendLogEvent($"ERRO na Sincronização página {paginaProdutos} Início: {DateTime.Now.ToLongTimeString()} - Mensagem: {ex.Message} ", false);
                                errosPaginaOrigemTray++;
                                if (errosPaginaOrigemTray >= 3)
                                {
                                    SendLogEvent($"Operação Abortada {errosPaginaOrigemTray} Páginas com erro!", false);
                                    // Setting Cancel makes RunWorkerCompletedEventArgs.Cancelled
                                    // true for the completion handler. The finally block still
                                    // logs the end time.
                                    e.Cancel = true;
                                    return;
                                }
                            }
                        }
                    }
                    // Processar Clientes
                    if (ProcessarClientesOrigemTray)
                    {
                        // Reached only when the product loop ended normally through break; the
                        // cancelled and aborted paths return before this.
                        if (BWTrayECommerce.CancellationPending)
                        {
                            e.Cancel = true;
                            SendLogEvent("Sincronização Cancelada", true);
                            return;
                        }
                        try
                        {
                            startTimeCliente = DateTime.Now;
                            // A single request with no paging, so there is no page loop or failure
                            // counter here; any error aborts client processing at once.
                            var result = ProcessarClientes();
                            if (!string.IsNullOrEmpty(result.MensagemErro))
                            {
                                throw new Exception(result.MensagemErro);
                            }

                            var quantidadeRegistros = result.QuantidadeRegistros;
                            var CodigosAtualizadosQuantidade = result.CodigosAtualizados.Count;

                            var logMessage = $"Inicio: { startTimeCliente.ToLongTimeString()} Término: {DateTime.Now.ToLongTimeString()} -> ";
                            logMessage += result.CodigosAtualizados.Count > 0 ?
                                $"{result.CodigosAtualizados.Count} Clientes processados, Códigos: {string.Join(",",result.CodigosAtualizados)}" :
                                 "Nenhum cliente processado";

                            SendLogEvent(logMessage, true);
                                // Client processing is the last OrigemTray step, so this return
                                // ends the pass and the finally block logs the end time.
                                return;
                            
                        }
                        catch (Exception ex)
                        {
                            // Unlike the product errors, this failure is logged with true, and it
                            // still marks the run as cancelled.
                            SendLogEvent($"Operação de clientes abortada: {ex.Message}", true);
                            e.Cancel = true;
                            return;
                        }
                    }
                }
                else
                {
                    // Any ModoFuncionamento other than OrigemTray takes this branch, not only
                    // OrigemWeb.
                    startTimeProduto = DateTime.Now;
                    SendLogEvent("Início Sincronização Produto: " + startTimeProduto.ToLongTimeString(), true);
                    while (true)
                    {
                        paginaProdutos++;

                        if (BWTrayECommerce.CancellationPending)
                        {
                            e.Cancel = true;
                            SendLogEvent("Sincronização Cancelada", true);
                            return;
                        }

                        try
                        {
                            // No page number is passed. The service decides what each call covers,
                            // and paginaProdutos only numbers the log lines. Each call also
                            // authenticates again before syncing.
                            var result = ProcessarProdutosOrigemWeb();

                            // A message from the service counts toward the three-failure limit, as
                            // in the other mode.
                            if (!string.IsNullOrEmpty(result.MensagemErro))
                            {
                                throw new Exception(result.MensagemErro);
                            }
                            else
                            {
                                int quantidadeRegistros = result.QuantidadeRegistros;
                                int CodigosAtualizadosQuantidade = result.CodigosAtualizados.Count;
                                totalProdutos += quantidadeRegistros;
                                totalProdutosAtualizados += CodigosAtualizadosQuantidade;

                                var logMessage = $"Página: {paginaProdutos}: Inicio: {startTimeProduto.ToLongTimeString()} Termino: {DateTime.Now.ToLongTimeString()} ->  ";
                                logMessage += result.CodigosAtualizados.Count > 0 ?
                                    $" {result.CodigosAtualizados.Count} Produtos Atualizados, Códigos: {string.Join(",", result.CodigosAtualizados)}" :
                                     "Nenhum item pendente";

                                SendLogEvent(logMessage, true);
                            }
                            // The pause runs after every successful call, including the last one
                            // before the loop breaks.
                            System.Threading.Thread.Sleep(1000);

                            if (result.ExisteProximaPagina.HasValue)
                            {
                                if (!result.ExisteProximaPagina.Value) break;
                            }
                        }
                        catch (Exception ex)
                        {
                            SendLogEvent($"ERRO na Sincronização página {paginaProdutos} Início: {DateTime.Now.ToLongTimeString()} - Mensagem: {ex.Message} ", false);
                            errosPaginaOrigemTray++;
                            if (errosPaginaOrigemTray >= 3)
                            {
                                SendLogEvent($"Operação Abortada {errosPaginaOrigemTray} Páginas com erro!", false);
                                e.Cancel = true;
                                return;
                            }
                        }
                    }

                    // Processar Pedidos 
                    if (_configTrayEcommerce.SincronizarPedidos)
                    {
                        startTimePedido = DateTime.Now;
                        SendLogEvent("Início Sincronização Pedido: " + startTimePedido.ToLongTimeString(), true);
                        // The cancellation check comes after the start message is logged, so a
                        // cancelled pass still shows the order-sync start line.
                        if (BWTrayECommerce.CancellationPending)
                        {
                            e.Cancel = true;
                            SendLogEvent("Sincronização Cancelada", true);
                            return;
                        }
                        try
                        {
                            var result = ProcessarPedidosTray();
                            if (!string.IsNullOrEmpty(result.MensagemErro))
                            {
                                // Here a service error message is only logged. It does not throw,
                                // count as a failure or set Cancel, so the pass still ends as not
                                // cancelled.
                                SendLogEvent(result.MensagemErro, true);
                            }
                            else
                            {
                                int quantidadeRegistros = result.QuantidadeRegistros;
                                int CodigosAtualizadosQuantidade = result.CodigosAtualizados.Count;
                                totalPedidos += quantidadeRegistros;
                                totalPedidosAtualizados += CodigosAtualizadosQuantidade;

                                // paginaPedidos is not incremented anywhere, so order log lines
                                // always show page 0.
                                var logMessage = $"Página: {paginaPedidos}: Inicio: {startTimePedido.ToLongTimeString()} Termino: {DateTime.Now.ToLongTimeString()} ->  ";
                                logMessage += result.CodigosAtualizados.Count > 0 ?
                                    $" {result.CodigosAtualizados.Count} Pedidos registrados" :
                                     "Nenhum pedido pendente";

                                SendLogEvent(logMessage, true);
                            }
                            // Orders are synced by one call per pass; this return ends the pass.
                            return;
                        }
                        catch (Exception ex)
                        {
                            // The handler returns after the first exception without setting
                            // Cancel. The counter can therefore reach only 1 per pass, and the
                            // three-failure message below is not reached within one pass.
                            SendLogEvent($"ERRO na Sincronização página {paginaPedidos} Início: {DateTime.Now.ToLongTimeString()} - Mensagem: {ex.Message} ", false);
                            errosPaginaOrigemTrayPedidos++;
                            if (errosPaginaOrigemTrayPedidos >= 3)
                            {
                                SendLogEvent($"Operação Abortada {errosPaginaOrigemTrayPedidos} Páginas com erro!", false);
                            }
                            return;
                        }
                        
                    }
                }
            }
            finally
            {
                SendLogEvent("Término da Sincronização: " + DateTime.Now.ToLongTimeString() + " ", true);
            }
        }

        /// <summary>
        /// Requests one product page by number. The body is read before the status check so a
        /// failed response can carry the server's text into the exception. The 100-minute timeout
        /// replaces HttpClient's default of 100 seconds. .Result blocks, but this runs on the
        /// worker thread, not the UI thread.
        /// </summary>
        private ResultIntegracaoTray ProcessarPaginaOrigemTray(int pagina)
        {
            using var client = new HttpClient();
            client.Timeout = TimeSpan.FromMinutes(100);

            // For page 3 the path ends in "Produto/IntegrarProduto/3".
            using var result = client.GetAsync(_urlApiBase + $"TrayEcommerce/Produto/IntegrarProduto/{pagina}").Result;
            var jsonString = result.Content.ReadAsStringAsync().Result;
            if (result.IsSuccessStatusCode)
            {
                // The JSON property names must match ResultIntegracaoTray's property names as they
                // are; no serializer options are passed, so matching is case-sensitive.
                return  JsonSerializer.Deserialize<ResultIntegracaoTray>(jsonString);
            }
            else
            {
                // Non-success statuses become exceptions. In DoWork these are logged and counted
                // as failed pages.
                throw new Exception($"{result.StatusCode} {jsonString}");
            }
        }

        /// <summary>
        /// Makes two calls on one HttpClient: authentication first, then product sync. The
        /// authentication body is read only when it fails, and nothing from its response is copied
        /// into the client or the sync request.
        /// </summary>
        private ResultIntegracaoTray ProcessarProdutosOrigemWeb()
        {
            using var client = new HttpClient();
            client.Timeout = TimeSpan.FromMinutes(100);

            //  Autenticar //
            // The authentication response is disposed before the sync call. If authentication
            // fails, the sync request is never sent.
            using (var resultAutenticacao = client.GetAsync(_urlApiBase + $"TrayEcommerce/ChaveAcesso/Autenticar").Result)
            {
                // If authentication fails, this throws before the sync request is ever sent, and
                // the caller counts it as a failed page.
                if (!resultAutenticacao.IsSuccessStatusCode)
                {
                    var jsonString = resultAutenticacao.Content.ReadAsStringAsync().Result;
                    throw new Exception($"{resultAutenticacao.StatusCode} {jsonString}");
                }
            }

            // The sync request carries no page number. Paging state, if any, lives behind the
            // service, and the caller relies on ExisteProximaPagina to stop.
            using var result = client.GetAsync(_urlApiBase + $"TrayEcommerce/Produto/SincronizarProdutos").Result;
            
            if (result.IsSuccessStatusCode)
            {
                var jsonString = result.Content.ReadAsStringAsync().Result;
                return JsonSerializer.Deserialize<ResultIntegracaoTray>(jsonString);
            }
            else
            {
                var jsonString = result.Content.ReadAsStringAsync().Result;
                throw new Exception($"{result.StatusCode} {jsonString}");
            }
        }

        /// <summary>
        /// Calls the client integration endpoint once, with no authentication call first, and
        /// returns the whole result. Error handling matches ProcessarPaginaOrigemTray.
        /// </summary>
        private ResultIntegracaoTray ProcessarClientes()
        {
            using var client = new HttpClient();
            client.Timeout = TimeSpan.FromMinutes(100);

            using var result = client.GetAsync(_urlApiBase + $"TrayEcommerce/Entidade/IntegrarEntidade").Result;
            var jsonString = result.Content.ReadAsStringAsync().Result;
            if (result.IsSuccessStatusCode)
            {
                return JsonSerializer.Deserialize<ResultIntegracaoTray>(jsonString);
            }
            else
            {
                throw new Exception($"{result.StatusCode} {jsonString}");
            }
        }

        /// <summary>
        /// Follows the same two-step authenticate-then-sync sequence as ProcessarProdutosOrigemWeb,
        /// but against the order endpoint. DoWork calls it at most once per pass.
        /// </summary>
        private ResultIntegracaoTray ProcessarPedidosTray()
        {
            using var client = new HttpClient();
            client.Timeout = TimeSpan.FromMinutes(100);

            //  Autenticar //
            using (var resultAutenticacao = client.GetAsync(_urlApiBase + $"TrayEcommerce/ChaveAcesso/Autenticar").Result)
            {
                if (!resultAutenticacao.IsSuccessStatusCode)
                {
                    var jsonString = resultAutenticacao.Content.ReadAsStringAsync().Result;
                    throw new Exception($"{resultAutenticacao.StatusCode} {jsonString}");
                }
            }

            // Failure statuses throw, and DoWork catches them; a success whose body carries
            // MensagemErro is returned and only logged.
            using var result = client.GetAsync(_urlApiBase + $"TrayEcommerce/Pedido/SincronizarPedidos").Result;
            if (result.IsSuccessStatusCode)
            {
                var jsonString = result.Content.ReadAsStringAsync().Result;
                return JsonSerializer.Deserialize<ResultIntegracaoTray>(jsonString);
            }
            else
            {
                var jsonString = result.Content.ReadAsStringAsync().Result;
                throw new Exception($"{result.StatusCode} {jsonString}");
            }
        }

    }
}
