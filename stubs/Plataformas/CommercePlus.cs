// Substituto da API da CommercePlus, sob o prefixo /commerceplus do app das plataformas, e da consulta de CEP
// que o modo CommercePlus faz no host fixo api-server.example:88 (alcançado pelo HTTP_PROXY: o Kestrel recebe a
// requisição na forma absoluta e a rota casa pelo caminho e pelo host).
// Coleções (carga por /_carga/commerceplus/...):
//  - acessos: {User, Password}; toda chamada à API leva esses cabeçalhos, e um par que não está lá responde 401.
//  - pedidos: os pedidos da loja, como a API os devolve ({idpedido, tid, dt, status, situacao, canal, cliente{...},
//    itens[...], ...}); GET /pedidos?pagina=&dtinicial=&dtfinal=&status=&integradoerp=&situacao= devolve a página
//    (TamanhoPagina por página) dos que atendem aos filtros (dt no intervalo dd-MM-yyyy; integradoerp 0 = sem iderp);
//    PUT /pedidos/{idpedido} grava o iderp ({"iderp"}) ou os dados da nota ({"situacao":"faturado", chavenfe, numnfe,
//    serienfe, xmlnfe}; a chave da NF-e tem 44 dígitos).
//  - produtos: o catálogo; POST /produtos cadastra (sku, nome e preco > 0 obrigatórios; SKU repetido responde
//    "SKU já cadastrado" com o produto_id existente), PUT /precos e PUT /estoques atualizam em lote pelo sku
//    (um sku desconhecido recusa o lote inteiro).
//  - ceps: {Cep, Cidade, Uf}; GET http://api-server.example:88/producao/webapi/api/cep/{cep} devolve {Cidade, Uf}
//    (o CEP é comparado pelos dígitos); um CEP que não está lá responde 404.
// As respostas da API são {success, message[, produto_id]}, com status 200 quando a loja processa o pedido.
using System.Globalization;
using System.Text.Json.Nodes;

namespace Plataformas
{
    public static class CommercePlus
    {
        private const string Plataforma = "commerceplus";
        public const int TamanhoPagina = 20;

        public static void Mapear(WebApplication app, Armazem armazem)
        {
            var api = app.MapGroup("/commerceplus").AddEndpointFilter(async (contexto, proximo) =>
            {
                var cabecalhos = contexto.HttpContext.Request.Headers;
                string usuario = cabecalhos["User"], senha = cabecalhos["Password"];
                if (armazem.Buscar(Plataforma, "acessos", a => Armazem.Texto(a["User"]) == usuario && Armazem.Texto(a["Password"]) == senha) == null)
                    return Resposta(false, "Usuário ou senha inválidos", 401);
                return await proximo(contexto);
            });

            api.MapGet("/pedidos", (HttpRequest req) =>
            {
                var q = req.Query;
                int.TryParse(q["pagina"], out var pagina);
                pagina = Math.Max(pagina, 1);
                var inicio = Data(q["dtinicial"]) ?? DateTime.MinValue;
                var fim = Data(q["dtfinal"]) ?? DateTime.MaxValue;
                lock (armazem)
                {
                    var pedidos = armazem.Lista(Plataforma, "pedidos").Where(p =>
                    {
                        var dt = Data(Armazem.Texto(p["dt"]));
                        return dt?.Date >= inicio && dt?.Date <= fim
                            && Igual(q["status"], Armazem.Texto(p["status"]))
                            && Igual(q["situacao"], Armazem.Texto(p["situacao"]))
                            && Igual(q["integradoerp"], p["iderp"] == null ? "0" : "1");
                    }).Skip((pagina - 1) * TamanhoPagina).Take(TamanhoPagina).Select(p => p.DeepClone());
                    return Results.Text(new JsonArray(pedidos.ToArray()).ToJsonString(), "application/json");
                }
            });

            api.MapPut("/pedidos/{idpedido}", async (string idpedido, HttpRequest req) =>
            {
                var corpo = await Ler(req) as JsonObject;
                if (corpo == null)
                    return Resposta(false, "Corpo inválido", 400);
                lock (armazem)
                {
                    var pedido = armazem.Buscar(Plataforma, "pedidos", p => Armazem.Texto(p["idpedido"]) == idpedido);
                    if (pedido == null)
                        return Resposta(false, $"Pedido {idpedido} não encontrado", 404);
                    if (corpo["iderp"] != null)
                    {
                        pedido["iderp"] = Armazem.Texto(corpo["iderp"]);
                        return Resposta(true, $"Pedido {idpedido} integrado ao ERP");
                    }
                    var situacao = Armazem.Texto(corpo["situacao"]);
                    if (string.IsNullOrEmpty(situacao))
                        return Resposta(false, "Informe iderp ou situacao");
                    var chave = Armazem.Texto(corpo["chavenfe"]) ?? "";
                    if (situacao == "faturado" && (chave.Length != 44 || !chave.All(char.IsDigit)))
                        return Resposta(false, $"Chave da NF-e inválida: '{chave}'");
                    pedido["situacao"] = situacao;
                    foreach (var campo in new[] { "chavenfe", "numnfe", "serienfe", "xmlnfe" })
                        pedido[campo] = corpo[campo]?.DeepClone();
                    return Resposta(true, $"Pedido {idpedido} {situacao}");
                }
            });

            api.MapPost("/produtos", async (HttpRequest req) =>
            {
                var produto = await Ler(req) as JsonObject;
                if (produto == null)
                    return Resposta(false, "Corpo inválido", 400);
                var sku = Armazem.Texto(produto["sku"]);
                var faltam = new List<string>();
                if (string.IsNullOrWhiteSpace(sku)) faltam.Add("sku");
                if (string.IsNullOrWhiteSpace(Armazem.Texto(produto["nome"]))) faltam.Add("nome");
                if (!(Numero(produto["preco"]) > 0)) faltam.Add("preco");
                if (faltam.Count > 0)
                    return Resposta(false, "Campo(s) obrigatório(s) não informado(s): " + string.Join(", ", faltam));
                lock (armazem)
                {
                    var existente = armazem.Buscar(Plataforma, "produtos", p => Armazem.Texto(p["sku"]) == sku);
                    if (existente != null)
                        return Resposta(false, $"SKU já cadastrado: {sku}", 200, existente["produto_id"]?.DeepClone());
                    // O id segue o maior produto_id do catálogo (também dos produtos carregados).
                    produto["produto_id"] = armazem.Lista(Plataforma, "produtos").Select(p => (long)(Numero(p["produto_id"]) ?? 0)).DefaultIfEmpty(0).Max() + 1;
                    armazem.Inserir(Plataforma, "produtos", produto, "produto_id");
                    return Resposta(true, "Produto cadastrado com sucesso", 200, produto["produto_id"].DeepClone());
                }
            });

            api.MapPut("/precos", (HttpRequest req) => AtualizarLote(armazem, req, "preços", (produto, item) =>
            {
                produto["preco"] = item["preco"]?.DeepClone();
                produto["precopromo"] = item["precopromo"]?.DeepClone();
            }));

            api.MapPut("/estoques", (HttpRequest req) => AtualizarLote(armazem, req, "estoques", (produto, item) =>
                produto["estoque"] = item["quantity"]?.DeepClone()));

            app.MapGet("/producao/webapi/api/cep/{cep}", (string cep) =>
            {
                var digitos = Digitos(cep);
                var endereco = armazem.Buscar(Plataforma, "ceps", c => Digitos(Armazem.Texto(c["Cep"])) == digitos);
                if (string.IsNullOrEmpty(digitos) || endereco == null)
                    return Results.Json(new { Message = $"CEP {cep} não encontrado." }, statusCode: 404);
                var resposta = new JsonObject { ["Cidade"] = Armazem.Texto(endereco["Cidade"]), ["Uf"] = Armazem.Texto(endereco["Uf"]) };
                return Results.Text(resposta.ToJsonString(), "application/json");
            }).RequireHost("api-server.example:88");
        }

        /// <summary>PUT de um lote [{sku, ...}]: todos os skus precisam estar no catálogo.</summary>
        private static async Task<IResult> AtualizarLote(Armazem armazem, HttpRequest req, string nome, Action<JsonObject, JsonObject> aplicar)
        {
            if (await Ler(req) is not JsonArray lote || lote.Count == 0)
                return Resposta(false, "Lote vazio ou inválido", 400);
            lock (armazem)
            {
                var pares = lote.Select(i => (item: i as JsonObject, produto: armazem.Buscar(Plataforma, "produtos",
                    p => Armazem.Texto(p["sku"]) == Armazem.Texto(i?["sku"])))).ToList();
                var desconhecidos = pares.Where(p => p.produto == null).Select(p => Armazem.Texto(p.item?["sku"])).ToList();
                if (desconhecidos.Count > 0)
                    return Resposta(false, "SKU não encontrado: " + string.Join(", ", desconhecidos));
                foreach (var (item, produto) in pares)
                    aplicar(produto, item);
                return Resposta(true, $"{pares.Count} {nome} atualizado(s)");
            }
        }

        private static IResult Resposta(bool sucesso, string mensagem, int status = 200, JsonNode produtoId = null)
        {
            var corpo = new JsonObject { ["success"] = sucesso, ["message"] = mensagem };
            if (produtoId != null)
                corpo["produto_id"] = produtoId;
            return Results.Text(corpo.ToJsonString(), "application/json", statusCode: status);
        }

        private static async Task<JsonNode> Ler(HttpRequest req)
        {
            try
            {
                return await JsonNode.ParseAsync(req.Body);
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static bool Igual(string filtro, string valor) =>
            string.IsNullOrEmpty(filtro) || string.Equals(filtro, valor, StringComparison.OrdinalIgnoreCase);

        private static DateTime? Data(string texto)
        {
            if (string.IsNullOrWhiteSpace(texto))
                return null;
            texto = texto.Replace("\\", "");
            var formatos = new[] { "dd-MM-yyyy", "dd/MM/yyyy", "dd/MM/yyyy HH:mm:ss", "dd/MM/yyyy HH:mm", "yyyy-MM-dd", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-ddTHH:mm:ss" };
            return DateTime.TryParseExact(texto, formatos, CultureInfo.InvariantCulture, DateTimeStyles.None, out var data) ? data : null;
        }

        private static decimal? Numero(JsonNode no) =>
            decimal.TryParse(Armazem.Texto(no), NumberStyles.Number, CultureInfo.InvariantCulture, out var valor) ? valor : null;

        private static string Digitos(string texto) => new string((texto ?? "").Where(char.IsDigit).ToArray());
    }
}
