// Substituto da API de lojas Wix (Stores v1/v2), sob o prefixo /wix do app das plataformas.
// Só as rotas que o portal Wix (Portal.Wix) chama: cadastro, alteração e consulta de produtos (v1) e estoque (v2).
// Autenticação como na Wix com chave de API: cabeçalho Authorization com a chave crua e wix-site-id com o id
// do site; os sites e as suas chaves entram pela carga (coleção wix/sites: { "id": <site>, "apiKey": <chave> }).
// Os produtos da loja ficam em wix/products (ids GUID), como a loja os devolve. Recusas vêm dos dados: campos
// que a loja não aceita (nome vazio ou com mais de 80 caracteres, preço ausente ou não positivo, marca com mais
// de 50 caracteres, peso ou custo negativos) dão 400 com o corpo de erro da Wix.
using System.Text.Json.Nodes;

namespace Plataformas
{
    public static class Wix
    {
        private const string P = "wix";
        // Produto sem opções tem uma única variante, com este id
        private const string VariantePadrao = "00000000-0000-0000-0000-000000000000";

        public static void Mapear(WebApplication app, Armazem armazem)
        {
            var wix = app.MapGroup("/wix");
            wix.AddEndpointFilter(async (ctx, next) =>
            {
                var req = ctx.HttpContext.Request;
                string chave = req.Headers.Authorization, site = req.Headers["wix-site-id"];
                var cadastro = armazem.Buscar(P, "sites", s => Armazem.Texto(s["id"]) == site);
                if (string.IsNullOrEmpty(chave) || string.IsNullOrEmpty(site) || cadastro == null || Armazem.Texto(cadastro["apiKey"]) != chave)
                    return Erro(401, "UNAUTHENTICATED", "Authorization or wix-site-id header missing or invalid");
                return await next(ctx);
            });

            wix.MapPost("/stores/v1/products", async (HttpRequest req) =>
            {
                var produto = (await JsonNode.ParseAsync(req.Body))?["product"] as JsonObject;
                var erro = produto == null ? "product is required" : Validar(produto, true);
                if (erro != null)
                    return Erro(400, "INVALID_ARGUMENT", erro);
                var novo = (JsonObject)produto.DeepClone();
                novo["id"] = Guid.NewGuid().ToString();
                novo["stock"] ??= new JsonObject { ["trackInventory"] = false, ["inStock"] = true };
                novo["lastUpdated"] = DateTime.UtcNow.ToString("O");
                armazem.Inserir(P, "products", novo);
                return Json(200, new JsonObject { ["product"] = novo.DeepClone() });
            });

            wix.MapMethods("/stores/v1/products/{id}", new[] { "PATCH" }, async (string id, HttpRequest req) =>
            {
                var existente = armazem.Buscar(P, "products", p => Armazem.Texto(p["id"]) == id);
                if (existente == null)
                    return Erro(404, "NOT_FOUND", $"Product {id} not found");
                var produto = (await JsonNode.ParseAsync(req.Body))?["product"] as JsonObject;
                var erro = produto == null ? "product is required" : Validar(produto, false);
                if (erro != null)
                    return Erro(400, "INVALID_ARGUMENT", erro);
                foreach (var campo in produto.ToList())
                    existente[campo.Key] = campo.Value?.DeepClone();
                existente["lastUpdated"] = DateTime.UtcNow.ToString("O");
                return Json(200, new JsonObject { ["product"] = existente.DeepClone() });
            });

            wix.MapMethods("/stores/v2/inventoryItems/product/{id}", new[] { "PATCH" }, async (string id, HttpRequest req) =>
            {
                var existente = armazem.Buscar(P, "products", p => Armazem.Texto(p["id"]) == id);
                if (existente == null)
                    return Erro(404, "NOT_FOUND", $"Product {id} not found");
                var item = (await JsonNode.ParseAsync(req.Body))?["inventoryItem"] as JsonObject;
                var variante = (item?["variants"] as JsonArray)?.FirstOrDefault() as JsonObject;
                if (variante == null || Armazem.Texto(variante["variantId"]) != VariantePadrao)
                    return Erro(400, "INVALID_ARGUMENT", "inventoryItem.variants must hold the product's variant");
                var controla = item["trackQuantity"]?.GetValue<bool>() ?? false;
                var quantidade = variante["quantity"]?.GetValue<int>();
                if (controla && quantidade == null)
                    return Erro(400, "INVALID_ARGUMENT", "variants.quantity is required when trackQuantity is true");
                existente["stock"] = controla
                    ? new JsonObject { ["trackInventory"] = true, ["quantity"] = quantidade, ["inStock"] = quantidade > 0 }
                    : new JsonObject { ["trackInventory"] = false, ["inStock"] = variante["inStock"]?.GetValue<bool>() ?? true };
                existente["lastUpdated"] = DateTime.UtcNow.ToString("O");
                return Json(200, new JsonObject());
            });

            wix.MapPost("/stores/v1/products/query", async (HttpRequest req) =>
            {
                var paginacao = (await JsonNode.ParseAsync(req.Body))?["query"]?["paging"];
                int limite = paginacao?["limit"]?.GetValue<int>() ?? 100, inicio = paginacao?["offset"]?.GetValue<int>() ?? 0;
                if (limite < 0 || limite > 100 || inicio < 0)
                    return Erro(400, "INVALID_ARGUMENT", "paging.limit must be between 0 and 100");
                var todos = armazem.Lista(P, "products");
                var pagina = todos.Skip(inicio).Take(limite).Select(p => p.DeepClone()).ToArray();
                return Json(200, new JsonObject
                {
                    ["products"] = new JsonArray(pagina),
                    ["metadata"] = new JsonObject { ["items"] = pagina.Length, ["offset"] = inicio },
                    ["totalResults"] = todos.Count
                });
            });
        }

        /// <summary>Os campos que a loja recusa; no cadastro, nome, tipo e preço são obrigatórios.</summary>
        private static string Validar(JsonObject produto, bool cadastro)
        {
            var nome = produto["name"]?.ToString();
            if ((cadastro || produto.ContainsKey("name")) && string.IsNullOrWhiteSpace(nome))
                return "product.name is required";
            if (nome?.Length > 80)
                return "product.name must not be longer than 80 characters";
            var tipo = produto["productType"]?.ToString();
            if ((cadastro || tipo != null) && tipo != "physical" && tipo != "digital")
                return "product.productType must be physical or digital";
            if (cadastro || produto.ContainsKey("priceData"))
            {
                var preco = produto["priceData"]?["price"];
                if (preco == null || preco.GetValue<decimal>() <= 0)
                    return "product.priceData.price must be greater than 0";
            }
            if (produto["brand"]?.ToString().Length > 50)
                return "product.brand must not be longer than 50 characters";
            if (produto["weight"]?.GetValue<decimal>() < 0)
                return "product.weight must not be negative";
            if (produto["costAndProfitData"]?["itemCost"]?.GetValue<decimal>() < 0)
                return "product.costAndProfitData.itemCost must not be negative";
            return null;
        }

        private static IResult Json(int status, JsonNode corpo) =>
            Results.Text(corpo.ToJsonString(), "application/json", null, status);

        private static IResult Erro(int status, string codigo, string mensagem) =>
            Json(status, new JsonObject
            {
                ["message"] = mensagem,
                ["details"] = new JsonObject { ["applicationError"] = new JsonObject { ["code"] = codigo, ["description"] = mensagem } }
            });
    }
}
