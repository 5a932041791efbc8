/*
 * Starts a throwaway test environment for one mode: a fresh temp folder with that mode's settings,
 * the platforms stub and the API as child processes, and the desktop form hosted on one shared UI
 * thread. Tests drive the form through reflection. Call Iniciar first, then AbrirForm. Dispose
 * waits for the controller to go idle, closes the form, kills the children and deletes the folder.
 * The assembly attribute runs tests one at a time because port 1250, the UI thread and the
 * controller's static events are shared by all of them.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using IntegracaoB2B.Components;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IntegracaoB2B.Tests.Desktop
{
    /// <summary>
    /// Sobe o app das plataformas (stubs/Plataformas) e a API (IntegracaoB2B.Api, porta 1250) como processos filhos, numa pasta
    /// de execução nova com o appsettings.json de stubs/appsettings/&lt;Modo&gt;.json (o banco do ERP, erp.db, nasce
    /// nela), e mostra o FormPrincipal numa thread STA com laço de mensagens (roda sob Xvfb).
    /// </summary>
    public sealed class Ambiente : IDisposable
    {
        /// <summary>
        /// Used by every reflection lookup here, so private and static members of the form and
        /// controls can be reached.
        /// </summary>
        const BindingFlags Todos = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
        /// <summary>
        /// Computed once per test run by walking up from the test binary folder to the first folder
        /// holding the solution file.
        /// </summary>
        static readonly string Raiz = AcharRaiz(AppDomain.CurrentDomain.BaseDirectory);
        /// <summary>
        /// Static so every test shares one STA thread and message loop; it is created lazily by the
        /// first AbrirForm and is never torn down.
        /// </summary>
        static Control _ui;
        /// <summary>
        /// Holds every child started, so Esperar can fail fast when one exits and Dispose can kill
        /// them all.
        /// </summary>
        readonly List<Process> _processos = new List<Process>();
        public string Pasta, UrlPlataformas;
        public Process Api, Plataformas;
        public FormPrincipal Form;

        public static Ambiente Iniciar(string modo, Action<string> prepararPasta = null)
        {
            var a = new Ambiente();
            // If any startup step throws, Dispose kills the children already started and deletes
            // the folder before the exception is rethrown.
            try { a.Subir(modo, prepararPasta); return a; }
            catch { a.Dispose(); throw; }
        }

        void Subir(string modo, Action<string> prepararPasta)
        {
            Pasta = Path.Combine(Path.GetTempPath(), "ib2b-desktop-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Pasta);
            // Port 0 makes the OS pick a free loopback port; the listener is stopped at once so
            // the stub can bind that port itself.
            var l = new TcpListener(IPAddress.Loopback, 0); l.Start();
            UrlPlataformas = "http://127.0.0.1:" + ((IPEndPoint)l.LocalEndpoint).Port; l.Stop();
            var config = File.ReadAllText(Path.Combine(Raiz, "stubs", "appsettings", modo + ".json")).Replace("http://127.0.0.1:5080", UrlPlataformas);
            File.WriteAllText(Path.Combine(Pasta, "appsettings.json"), config);
            // Runs after the settings are written and before any process starts, so a test can
            // plant files in the folder, such as a directory named erp.db.
            prepararPasta?.Invoke(Pasta);
            // Only settings that mention that database key trigger the script, and startup blocks
            // until the database has been recreated.
            if (config.Contains("\"Firebird\"")) Process.Start("bash", $"\"{Path.Combine(Raiz, "stubs", "Firebird", "iniciar.sh")}\" --recriar").WaitForExit();
            // A porta 1250 é fixa: espera que outra API (de outro teste) a solte.
            Esperar(() => Responde("http://127.0.0.1:1250/api/status") == null, 120, "porta 1250 livre");
            Plataformas = Executar("dotnet", $"\"{Path.Combine(Raiz, "stubs", "Plataformas", "bin", "Debug", "net10.0", "Plataformas.dll")}\" --urls {UrlPlataformas} --carga \"{Path.Combine(Raiz, "stubs", "appsettings", "carga.json")}\"", Pasta);
            // A 200 from this path means the stub is serving; a refused connection yields null, so
            // polling simply continues.
            Esperar(() => Responde(UrlPlataformas + "/_dados/x/y") == HttpStatusCode.OK, 60, "Plataformas");
            Api = Executar("dotnet", $"\"{Path.Combine(Raiz, "IntegracaoB2B.Api", "bin", "Debug", "net10.0", "IntegracaoB2B.Api.dll")}\"", Pasta);
            // The API starts only after the stub answers, and gets 90 s to answer its status
            // route.
            Esperar(() => Responde("http://127.0.0.1:1250/api/status") == HttpStatusCode.OK, 90, "API");
        }

        Process Executar(string programa, string argumentos, string pasta)
        {
            // Both streams are read asynchronously, so a chatty child never blocks on a full pipe
            // and its text can be shown when startup fails.
            var psi = new ProcessStartInfo(programa, argumentos) { WorkingDirectory = pasta, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            // The child's HTTP traffic to non-loopback hosts goes through the stub as a proxy,
            // while loopback calls go direct.
            psi.EnvironmentVariables["HTTP_PROXY"] = UrlPlataformas;
            psi.EnvironmentVariables["NO_PROXY"] = "127.0.0.1,localhost";
            var p = new Process { StartInfo = psi };
            var saida = new System.Text.StringBuilder();
            p.OutputDataReceived += (s, e) => { lock (saida) saida.AppendLine(e.Data); };
            p.ErrorDataReceived += (s, e) => { lock (saida) saida.AppendLine(e.Data); };
            p.Start(); p.BeginOutputReadLine(); p.BeginErrorReadLine();
            _processos.Add(p);
            // Replaced on every start, so failure messages carry the output of the most recently
            // started child, which is the API once it has been launched.
            Saida = () => { lock (saida) return saida.ToString(); };
            return p;
        }

        Func<string> Saida = () => "";

        void Esperar(Func<bool> condicao, int segundos, string oque)
        {
            // Polls every 250 ms against the wall clock; with 60 s it gives up after about a
            // minute, or at once when any child has exited.
            var fim = DateTime.Now.AddSeconds(segundos);
            while (!condicao())
            {
                if (DateTime.Now > fim || _processos.Any(p => p.HasExited))
                    throw new Exception($"Não subiu: {oque}. {Saida()}");
                Thread.Sleep(250);
            }
        }

        static HttpStatusCode? Responde(string url)
        {
            // Refusals, 5-second timeouts and other failures all map to null, which callers read
            // as nothing listening.
            try { using (var c = new HttpClient { Timeout = TimeSpan.FromSeconds(5) }) return c.GetAsync(url).Result.StatusCode; }
            catch { return null; }
        }

        /// <summary>Pausa (SIGSTOP) ou retoma (SIGCONT) o processo da API (ou outro), para prender uma requisição do ciclo.</summary>
        public void Sinal(string sinal, Process processo = null) => Process.Start("kill", $"-{sinal} {(processo ?? Api).Id}").WaitForExit();

        /// <summary>
        /// Roda SQL no erp.db da pasta com o sqlite3; antes, a rota dada (se houver) abre a primeira conexão (o substituto
        /// aplica o esquema ao arquivo novo).
        /// </summary>
        public void Sql(string rota, string sql)
        {
            // The reply is ignored; the request only makes the API open erp.db so the schema
            // exists before sqlite3 writes.
            if (rota != null) Responde("http://127.0.0.1:1250/api/" + rota);
            var p = Process.Start(new ProcessStartInfo("sqlite3", "erp.db") { WorkingDirectory = Pasta, UseShellExecute = false, RedirectStandardInput = true });
            p.StandardInput.Write(sql);
            p.StandardInput.Close();
            p.WaitForExit();
            Assert.Equal(0, p.ExitCode);
        }

        /// <summary>Cria e mostra o FormPrincipal na thread da interface, sem esperar o Load.</summary>
        public void AbrirForm()
        {
            if (_ui == null)
            {
                var pronto = new ManualResetEvent(false);
                // The handle is forced before signalling because BeginInvoke needs one;
                // Application.Run then keeps this loop alive for later tests, and the background
                // flag lets the test host exit.
                var t = new Thread(() => { _ui = new Control(); _ui.CreateControl(); _ = _ui.Handle; pronto.Set(); Application.Run(); }) { IsBackground = true };
                t.SetApartmentState(ApartmentState.STA);
                t.Start(); pronto.WaitOne();
            }
            // Os eventos de ucIntegrador são estáticos: o form de um teste anterior sai deles.
            foreach (var nome in new[] { "LogEvent", "CancelWorkEvent", "WorkCompletedEvent" })
                typeof(ucIntegrador).GetField(nome, Todos).SetValue(null, null);
            // Posted without waiting, so Form stays null until the UI thread runs this; EsperarLog
            // treats that as an empty log.
            _ui.BeginInvoke(new MethodInvoker(() => { Form = new FormPrincipal(); Form.Show(); }));
        }

        public T NaUi<T>(Func<T> f)
        {
            var r = _ui.BeginInvoke(f);
            // A UI thread that stays blocked for 60 s fails the test instead of hanging it.
            if (!r.AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(60))) throw new TimeoutException("A interface não respondeu");
            return (T)_ui.EndInvoke(r);
        }

        /// <summary>
        /// Reads the field directly on the calling thread; reads of control properties are wrapped
        /// in NaUi by the callers.
        /// </summary>
        public static T Campo<T>(object obj, string nome) => (T)obj.GetType().GetField(nome, Todos).GetValue(obj);
        public T Campo<T>(string nome) => (T)typeof(FormPrincipal).GetField(nome, Todos).GetValue(Form);
        public object Chamar(string metodo, params object[] args) => NaUi(() => typeof(FormPrincipal).GetMethod(metodo, Todos).Invoke(Form, args));
        public ucIntegrador Controle => Campo<ucIntegrador>("_ucIntegrador");

        public string[] Log() => NaUi(() => Campo<ListBox>("LbxLog").Items.Cast<object>().Select(x => x.ToString()).ToArray());

        /// <summary>Espera uma linha do log que comece com o texto dado, depois da linha <paramref name="depois"/>.</summary>
        public string[] EsperarLog(string inicio, int segundos = 120, int depois = 0)
        {
            var fim = DateTime.Now.AddSeconds(segundos);
            while (true)
            {
                var log = Form == null ? new string[0] : Log();
                // Lines before index depois are ignored for the match; with depois 5, only lines
                // from index 5 onward count, but the whole log is returned.
                if (log.Skip(depois).Any(x => x.StartsWith(inicio))) return log;
                if (DateTime.Now > fim) throw new Exception($"Sem '{inicio}' no log:\n{string.Join("\n", log)}\n{Saida()}");
                Thread.Sleep(200);
            }
        }

        public void Dispose()
        {
            if (Form != null)
                try
                {
                    // Waits up to 600 × 100 ms = 60 s for the controller to stop being busy, then
                    // another 0.5 s, before closing. Teardown errors are swallowed so the
                    // processes are still killed.
                    Chamar("AjustaTela", false);
                    for (int i = 0; i < 600 && Controle != null && Controle.IsBusy(); i++) Thread.Sleep(100);
                    Thread.Sleep(500);
                    NaUi(() => { Form.Close(); Form.Dispose(); return 0; });
                }
                catch { }
            foreach (var p in _processos)
                try { if (!p.HasExited) { p.Kill(); p.WaitForExit(10000); } } catch { }
            try { Directory.Delete(Pasta, true); } catch { }
        }

        /// <summary>
        /// The trailing slash is trimmed because GetDirectoryName on a path ending in a separator
        /// returns that same folder.
        /// </summary>
        static string AcharRaiz(string pasta) =>
            File.Exists(Path.Combine(pasta, "IntegracaoB2B.sln")) ? pasta : AcharRaiz(Path.GetDirectoryName(pasta.TrimEnd('/')));
    }
}
