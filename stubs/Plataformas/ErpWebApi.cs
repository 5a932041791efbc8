// Substituto da web API do ERP (UrlApiIntegracaoIxvinia: /token, /v1/faturamento/pedido/add), sob o prefixo /erp do app das plataformas.
// POST /erp/token (form grant_type=password, username, password) emite um token Bearer ({access_token}); sem
// usuário ou senha responde {error, error_description}. POST /erp/v1/faturamento/pedido/add (Authorization:
// Bearer <token>) recebe o pedido (IdEmpresa, IdEntidade ou Entidade {CPF_CNPJ, RazaoSocial, ...}, IdCondPagto,
// IdOperacao, valores, NumPedCliente, CodOrigem, Observacoes, Itens [{IdProduto, QuantPedida, ValorBruto,
// PercDesconto}]), guarda-o na coleção erp/pedidos com o IdPedido que gera (a entidade nova vai para erp/entidades,
// com um código C000001...) e responde {pedido:{IdPedido, IdEmpresa, IdEntidade, ValorProdutos, ValorTotalPedido}};
// o que falta ou não vale responde 400 {mensagem}; token desconhecido, 401 {Message}.
using System.Globalization;
using System.Text.Json.Nodes;

namespace Plataformas
{
    public static class ErpWebApi
    {
        private const string P = "erp";

        public static void Mapear(WebApplication app, Armazem armazem)
        {
            app.MapPost("/erp/token", async (HttpRequest req) =>
            {
                var form = await req.ReadFormAsync();
                // Any non-empty username and password get a token in this stub, and the password
                // is never compared. An OAuth 2.0 password grant server checks the pair and
                // answers invalid_grant when it does not match.
                if (form["grant_type"] != "password" || string.IsNullOrEmpty(form["username"]) || string.IsNullOrEmpty(form["password"]))
                    return Results.Json(new JsonObject { ["error"] = "invalid_grant", ["error_description"] = "Usuário ou senha não informados." }, statusCode: 400);
                var token = armazem.Inserir(P, "tokens", new JsonObject
                {
                    ["access_token"] = Guid.NewGuid().ToString("N"),
                    ["username"] = form["username"].ToString(),
                    ["origem"] = form["origem"].ToString()
                });
                // The response announces expires_in as 86399 seconds, but no expiry is stored or
                // checked, so a token here is accepted for as long as the process runs. An OAuth
                // 2.0 server refuses a bearer token after its announced lifetime.
                return Results.Json(new JsonObject { ["access_token"] = Armazem.Texto(token["access_token"]), ["token_type"] = "bearer", ["expires_in"] = 86399 });
            });

            app.MapPost("/erp/v1/faturamento/pedido/add", async (HttpRequest req) =>
            {
                var autorizacao = req.Headers.Authorization.ToString();
                if (!autorizacao.StartsWith("Bearer ") ||
                    armazem.Buscar(P, "tokens", t => Armazem.Texto(t["access_token"]) == autorizacao.Substring(7)) == null)
                    return Results.Json(new JsonObject { ["Message"] = "Authorization has been denied for this request." }, statusCode: 401);

                var pedido = (await JsonNode.ParseAsync(req.Body))?.AsObject();
                var recusa = Validar(pedido);
                if (recusa != null)
                    return Results.Json(new JsonObject { ["mensagem"] = recusa }, statusCode: 400);

                var idEntidade = Armazem.Texto(pedido["IdEntidade"]);
                if (string.IsNullOrEmpty(idEntidade))
                {
                    var dados = pedido["Entidade"].AsObject();
                    var documento = Armazem.Texto(dados["CPF_CNPJ"]);
                    var entidade = armazem.Buscar(P, "entidades", e => Armazem.Texto(e["CPF_CNPJ"]) == documento);
                    if (entidade == null)
                    {
                        entidade = armazem.Inserir(P, "entidades", (JsonObject)dados.DeepClone(), "Sequencia");
                        entidade["IdEntidade"] = "C" + Armazem.Texto(entidade["Sequencia"]).PadLeft(6, '0');
                    }
                    idEntidade = Armazem.Texto(entidade["IdEntidade"]);
                }

                var valorProdutos = pedido["Itens"].AsArray().Sum(i =>
                    Valor(i["QuantPedida"]) * Valor(i["ValorBruto"]) * (1 - Valor(i["PercDesconto"]) / 100));
                var valorTotal = valorProdutos - Valor(pedido["ValorDescProdutos"]) + Valor(pedido["ValorFrete"]) + Valor(pedido["ValorSeguro"])
                                 + Valor(pedido["ValorDespesas"]) + Valor(pedido["ValorOutrasDespesas"]);

                var guardado = (JsonObject)pedido.DeepClone();
                guardado.Remove("IdPedido");
                guardado["IdEntidade"] = idEntidade;
                guardado["ValorProdutos"] = valorProdutos;
                guardado["ValorTotalPedido"] = valorTotal;
                guardado = armazem.Inserir(P, "pedidos", guardado, "IdPedido");

                return Results.Json(new JsonObject
                {
                    ["pedido"] = new JsonObject
                    {
                        ["IdPedido"] = guardado["IdPedido"].DeepClone(),
                        ["IdEmpresa"] = pedido["IdEmpresa"].DeepClone(),
                        ["IdEntidade"] = idEntidade,
                        ["ValorProdutos"] = valorProdutos,
                        ["ValorTotalPedido"] = valorTotal
                    }
                });
            });
        }

        /// <summary>O motivo da recusa, ou null quando o pedido traz o que o ERP exige.</summary>
        private static string Validar(JsonObject pedido)
        {
            if (pedido == null)
                return "Pedido não informado.";
            if (Valor(pedido["IdEmpresa"]) <= 0)
                return "Empresa não informada.";
            if (string.IsNullOrEmpty(Armazem.Texto(pedido["IdEntidade"])))
            {
                if (pedido["Entidade"] is not JsonObject entidade)
                    return "Entidade não informada.";
                if (string.IsNullOrWhiteSpace(Armazem.Texto(entidade["CPF_CNPJ"])))
                    return "CPF/CNPJ da entidade não informado.";
                if (string.IsNullOrWhiteSpace(Armazem.Texto(entidade["RazaoSocial"])))
                    return "Razão social da entidade não informada.";
            }
            if (pedido["Itens"] is not JsonArray itens || itens.Count == 0)
                return "Pedido sem itens.";
            foreach (var item in itens)
            {
                if (Valor(item?["IdProduto"]) <= 0)
                    return "Item sem produto.";
                if (Valor(item["QuantPedida"]) <= 0)
                    return $"Quantidade inválida no produto {Armazem.Texto(item["IdProduto"])}.";
            }
            return null;
        }

        private static decimal Valor(JsonNode no) =>
            decimal.TryParse(Armazem.Texto(no), NumberStyles.Number, CultureInfo.InvariantCulture, out var valor) ? valor : 0;
    }
}
