using System.Data.SqlClient;
using System.Net.Http.Json;
using Dapper;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Builder;

namespace IntegracaoB2B.Tests
{
    /// <summary>Uma API por vez (a porta 1250 é fixa): todos os testes numa coleção só.</summary>
    [CollectionDefinition("Api", DisableParallelization = true)]
    public class ColecaoApi { }

    /// <summary>
    /// A API como o programa a monta (Api.Program.ObterWebhost, appsettings.json na pasta de trabalho), o app das
    /// plataformas em processo no loopback e um banco do ERP novo (erp.db) para cada teste.
    /// </summary>
    public sealed class Ambiente : IDisposable
    {
        public const string UrlPlataformas = "http://127.0.0.1:5080";
        public readonly HttpClient Api = new() { BaseAddress = new Uri("http://127.0.0.1:1250/api/"), Timeout = TimeSpan.FromMinutes(5) };
        public readonly HttpClient Plataformas = new() { BaseAddress = new Uri(UrlPlataformas) };
        private readonly WebApplication _plataformas;
        private readonly IWebHost _api;

        /// <summary>Parte de stubs/appsettings/{modo}.json; <paramref name="ajustar"/> muda a seção do modo.</summary>
        public Ambiente(string modo, Action<JsonObject> ajustar = null, Action<Ambiente> antesDaApi = null)
        {
            var raiz = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../.."));
            var config = JsonNode.Parse(File.ReadAllText(Path.Combine(raiz, "stubs/appsettings", modo + ".json"))).AsObject();
            ajustar?.Invoke(config["ConfiguracaoApi"][modo].AsObject());
            File.WriteAllText("appsettings.json", config.ToJsonString());
            File.Delete("erp.db");
            _plataformas = global::Plataformas.Program.Criar(UrlPlataformas);
            _plataformas.StartAsync().Wait();
            antesDaApi?.Invoke(this);
            _api = global::IntegracaoB2B.Api.Program.ObterWebhost(null);
            _api.StartAsync().Wait();
        }

        public int Executar(string sql, object param = null)
        {
            using var db = new SqlConnection("Data Source=erp.db");
            return db.Execute(sql, param);
        }

        public List<dynamic> Consultar(string sql, object param = null)
        {
            using var db = new SqlConnection("Data Source=erp.db");
            return db.Query(sql, param).ToList();
        }

        public JsonNode Get(string rota) => JsonNode.Parse(Api.GetStringAsync(rota).Result);

        public void Carregar(string plataforma, string colecao, object itens) =>
            Plataformas.PostAsJsonAsync($"/_carga/{plataforma}/{colecao}", itens).Result.EnsureSuccessStatusCode();

        public JsonArray Dados(string plataforma, string colecao) =>
            JsonNode.Parse(Plataformas.GetStringAsync($"/_dados/{plataforma}/{colecao}").Result).AsArray();

        public void Dispose()
        {
            _api?.StopAsync().Wait();
            _api?.Dispose();
            _plataformas.StopAsync().Wait();
            _plataformas.DisposeAsync().AsTask().Wait();
        }
    }
}
