// Substituto da API da plataforma JaldaZo, sob o prefixo /jaldazo do app das plataformas.
// Rotas que o portal JaldaZo (Portal.JaldaZo) chama: POST /marcas, POST /categorias, POST /produtos, PUT /produtos/{sku} e
// PUT /produtos/lote/estoque. Coleções do armazém: jaldazo/marcas, jaldazo/categorias, jaldazo/produtos
// (o que a loja já tem entra pela carga). Toda chamada pede os cabeçalhos X-Api-Key e X-User-Email (401).
// Erros respondem { "descricao": "..." }: 400 para JSON inválido; 422 para marca ou categoria sem nome ou
// com codigo_referencia repetido, produto sem sku ou nome, sku repetido, marca ou categoria (pelo
// codigo_referencia) que a loja não tem, e sku desconhecido no lote de estoque; 404 para sku desconhecido no PUT.
using System.Text.Json.Nodes;

namespace Plataformas
{
    public static class JaldaZo
    {
        private const string P = "jaldazo";

        public static void Mapear(WebApplication app, Armazem armazem)
        {
            var grupo = app.MapGroup("/jaldazo");
            grupo.AddEndpointFilter(async (ctx, next) =>
            {
                var cab = ctx.HttpContext.Request.Headers;
                if (string.IsNullOrEmpty(cab["X-Api-Key"]) || string.IsNullOrEmpty(cab["X-User-Email"]))
                    return Erro(401, "Credenciais não informadas");
                return await next(ctx);
            });

            grupo.MapPost("/marcas", (HttpRequest req) => Cadastrar(armazem, "marcas", req));
            grupo.MapPost("/categorias", (HttpRequest req) => Cadastrar(armazem, "categorias", req));

            grupo.MapPost("/produtos", async (HttpRequest req) =>
            {
                var corpo = await Ler(req);
                if (corpo == null) return Erro(400, "JSON inválido");
                var sku = Armazem.Texto(corpo["sku"]);
                if (string.IsNullOrEmpty(sku) || string.IsNullOrEmpty(Armazem.Texto(corpo["nome"])))
                    return Erro(422, "Os campos sku e nome são obrigatórios");
                if (armazem.Buscar(P, "produtos", p => Armazem.Texto(p["sku"]) == sku) != null)
                    return Erro(422, $"Já existe um produto com o sku {sku}");
                var recusa = ValidarReferencias(armazem, corpo);
                if (recusa != null) return recusa;
                corpo.Remove("id");
                return Json(201, armazem.Inserir(P, "produtos", corpo));
            });

            grupo.MapPut("/produtos/lote/estoque", async (HttpRequest req) =>
            {
                var corpo = await Ler(req);
                if (corpo?["dados"] is not JsonArray dados) return Erro(400, "JSON inválido");
                lock (armazem)
                {
                    var itens = dados.Select(d => (d, p: armazem.Buscar(P, "produtos", p => Armazem.Texto(p["sku"]) == Armazem.Texto(d["sku"])))).ToList();
                    var desconhecido = itens.FirstOrDefault(i => i.p == null);
                    if (desconhecido.d != null)
                        return Erro(422, $"Produto com sku {Armazem.Texto(desconhecido.d["sku"])} não encontrado");
                    foreach (var (d, p) in itens)
                        p["quantidade_estoque"] = d["quantidade_estoque"]?.DeepClone();
                    return Json(200, new JsonObject { ["atualizados"] = itens.Count });
                }
            });

            grupo.MapPut("/produtos/{sku}", async (string sku, HttpRequest req) =>
            {
                var corpo = await Ler(req);
                if (corpo == null) return Erro(400, "JSON inválido");
                var produto = armazem.Buscar(P, "produtos", p => Armazem.Texto(p["sku"]) == sku);
                if (produto == null) return Erro(404, $"Produto com sku {sku} não encontrado");
                var recusa = ValidarReferencias(armazem, corpo);
                if (recusa != null) return recusa;
                lock (armazem)
                {
                    foreach (var campo in corpo.Where(c => c.Key != "id" && c.Key != "sku").ToList())
                        produto[campo.Key] = campo.Value?.DeepClone();
                    return Json(200, produto);
                }
            });
        }

        private static async Task<IResult> Cadastrar(Armazem armazem, string colecao, HttpRequest req)
        {
            var corpo = await Ler(req);
            if (corpo == null) return Erro(400, "JSON inválido");
            var codigo = Armazem.Texto(corpo["codigo_referencia"]);
            if (string.IsNullOrWhiteSpace(Armazem.Texto(corpo["nome"])))
                return Erro(422, "O campo nome é obrigatório");
            lock (armazem)
            {
                if (armazem.Buscar(P, colecao, x => Armazem.Texto(x["codigo_referencia"]) == codigo) != null)
                    return Erro(422, $"Já existe um registro com o codigo_referencia {codigo}");
                corpo.Remove("id");
                return Json(201, armazem.Inserir(P, colecao, corpo));
            }
        }

        /// <summary>A marca e as categorias do produto vêm pelo codigo_referencia e precisam existir na loja.</summary>
        private static IResult ValidarReferencias(Armazem armazem, JsonObject produto)
        {
            var marca = Armazem.Texto(produto["marca"]);
            if (marca != null && armazem.Buscar(P, "marcas", m => Armazem.Texto(m["codigo_referencia"]) == marca) == null)
                return Erro(422, $"Marca {marca} não encontrada");
            foreach (var cat in (produto["categorias"] as JsonArray ?? new JsonArray()).Select(Armazem.Texto))
                if (armazem.Buscar(P, "categorias", c => Armazem.Texto(c["codigo_referencia"]) == cat) == null)
                    return Erro(422, $"Categoria {cat} não encontrada");
            return null;
        }

        private static async Task<JsonObject> Ler(HttpRequest req)
        {
            try
            {
                return (await JsonNode.ParseAsync(req.Body)) as JsonObject;
            }
            catch (System.Text.Json.JsonException)
            {
                return null;
            }
        }

        private static IResult Erro(int status, string descricao) => Json(status, new JsonObject { ["descricao"] = descricao });

        private static IResult Json(int status, JsonNode corpo) => Results.Text(corpo.ToJsonString(), "application/json", statusCode: status);
    }
}
