// Substituto da API da Tray, sob o prefixo /tray do app das plataformas.
// Coleções (plataforma "tray"), carregadas pela rota de carga antes de uma execução:
//   consumidores  {consumer_key, consumer_secret, code, store_id}: as chaves que /auth aceita;
//   produtos      o Product da loja (id, reference, price, cost_price, stock, name, ...);
//   clientes      o Customer (id, type, name, cpf, cnpj, ..., city, state);
//   enderecos     o CustomerAddress (id, customer_id, type "0" cobrança / "1" entrega, address, ..., city, state);
//   status        {id, status}: os status de pedido da loja (PUT de status_id troca o nome em "status");
//   pedidos       o Order completo (id, status, status_id, shipment_value, ..., Customer, ProductsSold);
//   notas         o OrderInvoice (id, order_id, issue_date, number, serie, value, key, ...).
// O que é postado vai para as mesmas coleções (tokens guarda as chaves de acesso emitidas). A Tray devolve todo
// valor como texto; as listas paginam com {paging:{total, page, offset, limit, maxLimit}} (offset = (page-1)*limit,
// uma página além do fim vem vazia). Erros: {code, name, message, causes:[...]}.
using System.Globalization;
using System.Text.Json.Nodes;

namespace Plataformas
{
    public static class Tray
    {
        private const string P = "tray";

        public static void Mapear(WebApplication app, Armazem armazem)
        {
            app.MapPost("/tray/auth", async (HttpRequest req) =>
            {
                var form = await req.ReadFormAsync();
                var consumidor = armazem.Buscar(P, "consumidores", c =>
                    Armazem.Texto(c["consumer_key"]) == form["consumer_key"] &&
                    Armazem.Texto(c["consumer_secret"]) == form["consumer_secret"] &&
                    Armazem.Texto(c["code"]) == form["code"]);
                if (consumidor == null)
                    return Erro(401, "Unauthorized", "Chave de acesso inválida", "consumer_key, consumer_secret ou code inválido");
                return Chave(armazem, Armazem.Texto(consumidor["store_id"]) ?? "1", 201);
            });

            app.MapGet("/tray/auth", (HttpRequest req) =>
            {
                var token = armazem.Buscar(P, "tokens", t => Armazem.Texto(t["refresh_token"]) == req.Query["refresh_token"]);
                if (token == null)
                    return Erro(401, "Unauthorized", "Refresh token inválido", "refresh_token inválido");
                return Chave(armazem, Armazem.Texto(token["store_id"]), 200);
            });

            app.MapGet("/tray/products", (HttpRequest req) =>
                Autorizado(armazem, req) ?? Pagina(req, armazem.Lista(P, "produtos"), "Products", "Product"));

            app.MapPost("/tray/products", async (HttpRequest req) =>
            {
                var recusa = Autorizado(armazem, req);
                if (recusa != null) return recusa;
                var produto = (await JsonNode.ParseAsync(req.Body))?["Product"]?.AsObject();
                var faltando = new[] { "name", "price" }.Where(c => string.IsNullOrWhiteSpace(Armazem.Texto(produto?[c]))).ToList();
                if (produto == null || faltando.Count > 0)
                    return Erro(400, "Bad Request", "Dados inválidos", faltando.Select(c => $"Campo {c} obrigatório").ToArray());
                produto.Remove("id");
                var novo = armazem.Inserir(P, "produtos", (JsonObject)produto.DeepClone());
                return Results.Json(new JsonObject { ["message"] = "Created", ["id"] = Armazem.Texto(novo["id"]), ["code"] = 201 }, statusCode: 201);
            });

            app.MapPut("/tray/products/{id}", async (string id, HttpRequest req) =>
            {
                var recusa = Autorizado(armazem, req);
                if (recusa != null) return recusa;
                var produto = armazem.Buscar(P, "produtos", p => Armazem.Texto(p["id"]) == id);
                if (produto == null)
                    return Erro(404, "Not Found", "Produto não encontrado", $"Produto {id} não encontrado");
                Mesclar(produto, (await JsonNode.ParseAsync(req.Body))?["Product"]?.AsObject());
                return Results.Json(new JsonObject { ["message"] = "Saved", ["id"] = id, ["code"] = 200 });
            });

            app.MapPost("/tray/products/{id}/images", async (string id, HttpRequest req) =>
            {
                var recusa = Autorizado(armazem, req);
                if (recusa != null) return recusa;
                var produto = armazem.Buscar(P, "produtos", p => Armazem.Texto(p["id"]) == id);
                if (produto == null)
                    return Erro(404, "Not Found", "Produto não encontrado", $"Produto {id} não encontrado");
                var imagens = (await JsonNode.ParseAsync(req.Body))?["Images"]?.AsObject();
                var urls = imagens?.Where(i => i.Key.StartsWith("picture_source_")).Select(i => Armazem.Texto(i.Value)).ToList() ?? new();
                if (urls.Count == 0 || urls.Any(u => !Uri.IsWellFormedUriString(u, UriKind.Absolute)))
                    return Erro(400, "Bad Request", "Dados inválidos", "picture_source inválido");
                lock (produto)
                    produto["ProductImage"] = new JsonArray(urls.Select(u => (JsonNode)new JsonObject { ["http"] = u, ["https"] = u }).ToArray());
                return Results.Json(new JsonObject { ["message"] = "Created", ["id"] = id, ["code"] = 201 }, statusCode: 201);
            });

            app.MapGet("/tray/customers", (HttpRequest req) =>
                Autorizado(armazem, req) ?? Pagina(req, armazem.Lista(P, "clientes").Select(c => ComEnderecos(armazem, c)).ToList(), "Customers", "Customer"));

            app.MapGet("/tray/customers/{id}", (string id, HttpRequest req) =>
            {
                var recusa = Autorizado(armazem, req);
                if (recusa != null) return recusa;
                var cliente = armazem.Buscar(P, "clientes", c => Armazem.Texto(c["id"]) == id);
                if (cliente == null)
                    return Erro(404, "Not Found", "Cliente não encontrado", $"Cliente {id} não encontrado");
                return Results.Json(new JsonObject { ["Customer"] = Textos(ComEnderecos(armazem, cliente)) });
            });

            app.MapGet("/tray/customers/addresses/{id}", (string id, HttpRequest req) =>
            {
                var recusa = Autorizado(armazem, req);
                if (recusa != null) return recusa;
                var endereco = armazem.Buscar(P, "enderecos", e => Armazem.Texto(e["id"]) == id);
                if (endereco == null)
                    return Erro(404, "Not Found", "Endereço não encontrado", $"Endereço {id} não encontrado");
                return Results.Json(Textos(endereco));
            });

            app.MapGet("/tray/orders", (HttpRequest req) =>
            {
                var recusa = Autorizado(armazem, req);
                if (recusa != null) return recusa;
                var status = req.Query["status"].ToString();
                var pedidos = armazem.Lista(P, "pedidos").Where(o => status == "" || Armazem.Texto(o["status"]) == status).ToList();
                return Pagina(req, pedidos, "Orders", "Order");
            });

            app.MapGet("/tray/orders/{id}/complete", (string id, HttpRequest req) =>
            {
                var recusa = Autorizado(armazem, req);
                if (recusa != null) return recusa;
                var pedido = armazem.Buscar(P, "pedidos", o => Armazem.Texto(o["id"]) == id);
                if (pedido == null)
                    return Erro(404, "Not Found", "Pedido não encontrado", $"Pedido {id} não encontrado");
                return Results.Json(new JsonObject { ["Order"] = Textos(pedido) });
            });

            app.MapPut("/tray/orders/{id}", async (string id, HttpRequest req) =>
            {
                var recusa = Autorizado(armazem, req);
                if (recusa != null) return recusa;
                var pedido = armazem.Buscar(P, "pedidos", o => Armazem.Texto(o["id"]) == id);
                if (pedido == null)
                    return Erro(404, "Not Found", "Pedido não encontrado", $"Pedido {id} não encontrado");
                var dados = (await JsonNode.ParseAsync(req.Body))?["Order"]?.AsObject();
                var statusId = Armazem.Texto(dados?["status_id"]);
                if (statusId != null)
                {
                    var status = armazem.Buscar(P, "status", s => Armazem.Texto(s["id"]) == statusId);
                    if (status == null)
                        return Erro(400, "Bad Request", "Dados inválidos", $"Status {statusId} não existe");
                    dados["status"] = Armazem.Texto(status["status"]);
                }
                Mesclar(pedido, dados);
                return Results.Json(new JsonObject { ["message"] = "Saved", ["id"] = id, ["code"] = 200 });
            });

            app.MapGet("/tray/orders/{id}/invoices", (string id, HttpRequest req) =>
            {
                var recusa = Autorizado(armazem, req);
                if (recusa != null) return recusa;
                if (armazem.Buscar(P, "pedidos", o => Armazem.Texto(o["id"]) == id) == null)
                    return Erro(404, "Not Found", "Pedido não encontrado", $"Pedido {id} não encontrado");
                var notas = armazem.Lista(P, "notas").Where(n => Armazem.Texto(n["order_id"]) == id)
                    .Select(n => (JsonNode)new JsonObject { ["OrderInvoice"] = Textos(n) }).ToArray();
                return Results.Json(new JsonObject { ["OrderInvoices"] = new JsonArray(notas) });
            });

            app.MapPost("/tray/orders/{id}/invoices", async (string id, HttpRequest req) =>
            {
                var recusa = Autorizado(armazem, req);
                if (recusa != null) return recusa;
                if (armazem.Buscar(P, "pedidos", o => Armazem.Texto(o["id"]) == id) == null)
                    return Erro(404, "Not Found", "Pedido não encontrado", $"Pedido {id} não encontrado");
                var nota = (await JsonNode.ParseAsync(req.Body))?.AsObject();
                var faltando = new[] { "issue_date", "number", "serie", "value", "key" }.Where(c => string.IsNullOrWhiteSpace(Armazem.Texto(nota?[c]))).ToList();
                if (nota == null || faltando.Count > 0)
                    return Erro(400, "Bad Request", "Dados inválidos", faltando.Select(c => $"Campo {c} obrigatório").ToArray());
                nota.Remove("id");
                nota["order_id"] = id;
                var nova = armazem.Inserir(P, "notas", (JsonObject)nota.DeepClone());
                return Results.Json(new JsonObject { ["message"] = "Created", ["id"] = Armazem.Texto(nova["id"]), ["code"] = 201 }, statusCode: 201);
            });
        }

        /// <summary>Emite uma chave de acesso da loja, válida por 3 horas.</summary>
        private static IResult Chave(Armazem armazem, string loja, int codigo)
        {
            var agora = DateTime.Now;
            var token = armazem.Inserir(P, "tokens", new JsonObject
            {
                ["access_token"] = Guid.NewGuid().ToString("N"),
                ["refresh_token"] = Guid.NewGuid().ToString("N"),
                ["expira"] = agora.AddHours(3).ToString("o"),
                ["store_id"] = loja
            });
            return Results.Json(new JsonObject
            {
                ["code"] = codigo,
                ["message"] = "Autorizado",
                ["access_token"] = Armazem.Texto(token["access_token"]),
                ["refresh_token"] = Armazem.Texto(token["refresh_token"]),
                ["date_expiration_access_token"] = agora.AddHours(3).ToString("yyyy-MM-dd HH:mm:ss"),
                ["date_expiration_refresh_token"] = agora.AddDays(30).ToString("yyyy-MM-dd HH:mm:ss"),
                ["date_activated"] = agora.ToString("yyyy-MM-dd HH:mm:ss"),
                ["api_host"] = "",
                ["store_id"] = int.Parse(loja)
            }, statusCode: codigo);
        }

        /// <summary>Null quando o access_token da consulta é uma chave emitida e ainda válida; senão a recusa 401.</summary>
        private static IResult Autorizado(Armazem armazem, HttpRequest req)
        {
            var token = armazem.Buscar(P, "tokens", t => Armazem.Texto(t["access_token"]) == req.Query["access_token"]);
            if (token != null && DateTime.Parse(Armazem.Texto(token["expira"]), null, DateTimeStyles.RoundtripKind) > DateTime.Now)
                return null;
            return Erro(401, "Unauthorized", "Token inválido ou expirado", "access_token inválido");
        }

        /// <summary>
        /// Only page and limit are read here; orders are pre-filtered by status, and any other
        /// query filter is ignored, so the whole collection is paged. Tray's list endpoints also
        /// narrow results by the filter fields they receive.
        /// </summary>
        private static IResult Pagina(HttpRequest req, List<JsonObject> itens, string nomeLista, string nomeItem)
        {
            int.TryParse(req.Query["page"], out var pagina);
            int.TryParse(req.Query["limit"], out var limite);
            pagina = Math.Max(pagina, 1);
            limite = limite <= 0 ? 30 : Math.Min(limite, 50);
            var pagItens = itens.Skip((pagina - 1) * limite).Take(limite)
                .Select(i => (JsonNode)new JsonObject { [nomeItem] = Textos(i) }).ToArray();
            return Results.Json(new JsonObject
            {
                ["paging"] = new JsonObject
                {
                    ["total"] = itens.Count, ["page"] = pagina, ["offset"] = (pagina - 1) * limite, ["limit"] = limite, ["maxLimit"] = 50
                },
                [nomeLista] = new JsonArray(pagItens)
            });
        }

        /// <summary>O cliente com a lista dos ids dos seus endereços (CustomerAddress).</summary>
        private static JsonObject ComEnderecos(Armazem armazem, JsonObject cliente)
        {
            var copia = (JsonObject)cliente.DeepClone();
            var id = Armazem.Texto(cliente["id"]);
            copia["CustomerAddress"] = new JsonArray(armazem.Lista(P, "enderecos").Where(e => Armazem.Texto(e["customer_id"]) == id)
                .Select(e => (JsonNode)new JsonObject { ["id"] = Armazem.Texto(e["id"]) }).ToArray());
            return copia;
        }

        private static void Mesclar(JsonObject destino, JsonObject dados)
        {
            if (dados == null) return;
            lock (destino)
                foreach (var campo in dados.ToList())
                    destino[campo.Key] = campo.Value?.DeepClone();
        }

        /// <summary>Cópia com todo valor simples em texto, como a Tray devolve.</summary>
        private static JsonNode Textos(JsonNode no)
        {
            switch (no)
            {
                case JsonObject obj:
                    lock (obj)
                        return new JsonObject(obj.Select(c => KeyValuePair.Create(c.Key, Textos(c.Value))));
                case JsonArray lista:
                    return new JsonArray(lista.Select(Textos).ToArray());
                case null:
                    return null;
                default:
                    return JsonValue.Create(no.ToString());
            }
        }

        private static IResult Erro(int codigo, string nome, string mensagem, params string[] causas) =>
            Results.Json(new JsonObject
            {
                ["code"] = codigo, ["name"] = nome, ["message"] = mensagem,
                ["causes"] = new JsonArray(causas.Select(c => (JsonNode)JsonValue.Create(c)).ToArray())
            }, statusCode: codigo);
    }
}
