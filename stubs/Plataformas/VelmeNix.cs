// Substituto da API PRITAVIK (modo VelmeNix), sob o prefixo /pritavik do app das plataformas.
// Usuários (coleção "usuarios": username, password) e produtos do catálogo (coleção "produtos": id, brand, partCode)
// vêm da carga; o login dá um token que as outras rotas exigem; os estoques postados ficam guardados.
using System.Text.Json.Nodes;

namespace Plataformas
{
    public static class VelmeNix
    {
        private const string P = "pritavik";

        public static void Mapear(WebApplication app, Armazem armazem)
        {
            app.MapPost("/pritavik/oauth/token", async (HttpRequest req) =>
            {
                var form = await req.ReadFormAsync();
                var usuario = armazem.Buscar(P, "usuarios", u => (string)u["username"] == form["username"] && (string)u["password"] == form["password"]);
                if (form["grant_type"] != "password" || usuario == null)
                    return Results.Json(new { error = "invalid_grant", error_description = "Usuário ou senha inválidos" }, statusCode: 400);
                var token = armazem.Inserir(P, "tokens", new JsonObject { ["access_token"] = Guid.NewGuid().ToString("N") });
                return Results.Json(new { access_token = (string)token["access_token"], token_type = "bearer", expires_in = 3600 });
            });

            var api = app.MapGroup("/pritavik").AddEndpointFilter(async (ctx, next) =>
            {
                var auth = ctx.HttpContext.Request.Headers.Authorization.ToString();
                if (!auth.StartsWith("Bearer ") || armazem.Buscar(P, "tokens", t => (string)t["access_token"] == auth[7..]) == null)
                    return Results.Json(new { error = "invalid_token", error_description = "Token inválido" }, statusCode: 401);
                return await next(ctx);
            });

            api.MapGet("/products/find", (string brand, string composition, string partCode) =>
            {
                var produto = armazem.Buscar(P, "produtos", p => string.Equals((string)p["brand"], brand, StringComparison.OrdinalIgnoreCase) && (string)p["partCode"] == partCode);
                return produto == null
                    ? Results.Json(new { status = 404, message = "Product not found" }, statusCode: 404)
                    : Results.Json(new { id = (long)produto["id"] });
            });

            api.MapGet("/stocks/find/{productId:long}", (long productId) =>
            {
                var estoques = armazem.Lista(P, "stocks").Where(s => (long)s["productId"] == productId).Select(s => new { id = (long)s["id"] }).ToList();
                return estoques.Count == 0
                    ? Results.Json(new { status = 404, message = "Stock not found" }, statusCode: 404)
                    : Results.Json(new { stock = estoques });
            });

            api.MapPost("/stocks", async (HttpRequest req) =>
            {
                var estoque = (await JsonNode.ParseAsync(req.Body)).AsObject();
                estoque.Remove("id");
                var erros = Validar(estoque);
                if (armazem.Buscar(P, "produtos", p => (long)p["id"] == (long?)estoque["productId"]) == null)
                    erros.Add("productId: product not found");
                if (erros.Count > 0)
                    return Results.Json(new { status = 400, message = string.Join("\n", erros) }, statusCode: 400);
                return Results.Json(new { id = (long)armazem.Inserir(P, "stocks", estoque)["id"] }, statusCode: 201);
            });

            api.MapPut("/stocks/{id:long}", async (long id, HttpRequest req) =>
            {
                var estoque = armazem.Buscar(P, "stocks", s => (long)s["id"] == id);
                if (estoque == null)
                    return Results.Json(new { status = 404, message = "Stock not found" }, statusCode: 404);
                var novo = (await JsonNode.ParseAsync(req.Body)).AsObject();
                var erros = Validar(novo);
                if (erros.Count > 0)
                    return Results.Json(new { status = 400, message = string.Join("\n", erros) }, statusCode: 400);
                foreach (var campo in novo.ToList())
                    if (campo.Key != "id" && campo.Key != "productId")
                        estoque[campo.Key] = campo.Value?.DeepClone();
                return Results.Json(new { id });
            });
        }

        private static List<string> Validar(JsonObject estoque)
        {
            var erros = new List<string>();
            if (estoque["quantity"] == null || (decimal)estoque["quantity"] < 0) erros.Add("quantity: must be zero or more");
            if (string.IsNullOrEmpty((string)estoque["partCode"])) erros.Add("partCode: required");
            return erros;
        }
    }
}
