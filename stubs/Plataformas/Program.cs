// Substituto das APIs HTTP das plataformas (Tray, Wix, JaldaZo, Obdador, PRITAVIK/VelmeNix, LanriZo v1 e v2,
// CommercePlus), da web API do ERP e da consulta de CEP, para rodar e testar o integrador nesta máquina.
// Um app só, numa porta de loopback (argumento --urls ou PLATAFORMAS_URL), cada plataforma num prefixo.
// Guarda o estado em memória: o que é postado fica guardado, ganha id, e as listas e consultas respondem
// com o que está guardado. O que a plataforma já teria antes de uma execução entra pela rota de carga
// (POST /_carga/{plataforma}/{colecao}, um array JSON) ou por um arquivo JSON dado na partida
// (--carga arquivo.json, no formato { "plataforma/colecao": [ ... ] }). GET /_dados/{plataforma}/{colecao}
// devolve o que está guardado.
using System.Text.Json.Nodes;

namespace Plataformas
{
    public class Program
    {
        public static void Main(string[] args)
        {
            var url = Environment.GetEnvironmentVariable("PLATAFORMAS_URL") ?? "http://127.0.0.1:5080";
            string carga = null;
            for (int i = 0; i < args.Length - 1; i++)
            {
                if (args[i] == "--urls") url = args[i + 1];
                if (args[i] == "--carga") carga = args[i + 1];
            }
            Criar(url, carga).Run();
        }

        public static WebApplication Criar(string url, string arquivoCarga = null)
        {
            var builder = WebApplication.CreateSlimBuilder();
            builder.WebHost.UseUrls(url);
            builder.Logging.ClearProviders();
            var app = builder.Build();
            var armazem = new Armazem();
            if (arquivoCarga != null)
            {
                var carga = JsonNode.Parse(File.ReadAllText(arquivoCarga)).AsObject();
                foreach (var colecao in carga)
                {
                    var partes = colecao.Key.Split('/');
                    armazem.Carregar(partes[0], partes[1], colecao.Value.AsArray());
                }
            }
            app.MapPost("/_carga/{plataforma}/{colecao}", async (string plataforma, string colecao, HttpRequest req) =>
            {
                var corpo = await JsonNode.ParseAsync(req.Body);
                armazem.Carregar(plataforma, colecao, corpo.AsArray());
                return Results.Ok();
            });
            app.MapGet("/_dados/{plataforma}/{colecao}", (string plataforma, string colecao) =>
                Results.Text(new JsonArray(armazem.Lista(plataforma, colecao).Select(x => x.DeepClone()).ToArray()).ToJsonString(), "application/json"));
            // Cada plataforma mapeia as suas rotas no seu prefixo (um arquivo por plataforma).
            JaldaZo.Mapear(app, armazem);
            Obdador.Mapear(app, armazem);
            Wix.Mapear(app, armazem);
            Tray.Mapear(app, armazem);
            LanriZo.Mapear(app, armazem);
            VelmeNix.Mapear(app, armazem);
            CommercePlus.Mapear(app, armazem);
            ErpWebApi.Mapear(app, armazem);
            Cep.Mapear(app, armazem);
            return app;
        }
    }
}
