// Substituto das APIs v1 e v2 da plataforma LanriZo, sob o prefixo /lanrizo do app das plataformas.
// Acesso: só passa quem estiver na coleção "acessos" (carga: [{ "email": "...", "senha": "...", "token": "..." }]);
// a v1 lê email e senha do formulário, a v2 do cabeçalho Authorization: Basic base64(email:senha); as duas, o token
// do cabeçalho X-Client. Fora disso: 401 {message}.
// v1: POST /lanrizo/v1/produtos (form email, senha, produtos = texto de um array JSON) guarda cada produto na coleção
//     "produtos" pelo SKU; recusa (400 {message}) o lote todo se um produto vem sem SKU, sem Titulo ou sem NCM
//     de 8 dígitos. Em toda rota, um corpo que não é JSON válido recebe 400, no formato de erro da rota.
// v2: GET /lanrizo/v2/integracoes lista a coleção "integracoes" ({registros}). POST /produtos/{integracao}/precos e
//     /produtos/{integracao}/estoque ({produtos:[{SKU, Preco | Estoque}]}) guardam nas coleções "precos" e "estoque"
//     por integração e SKU; integração ou SKU desconhecidos: 404 {message}.
//     GET /pedidos/lista?dataIni&dataFim&integracao lista os pedidos da coleção "pedidos" (carga: o objeto que
//     /dados devolve, com "data" yyyy-MM-dd HH:mm:ss) dessa integração e período; GET
//     /pedidos/{pedido}/integracao/{integracao}/dados devolve {registros:[pedido]} (404 {error:{code, message}}).
//     POST /pedidos/{pedido}/integracao/{integracao} (a nota do pedido) guarda a nota em "notas" e põe o status
//     enviado no pedido; pedido desconhecido ou sem nf/chaveNFE: 404/400 {message}.
//     POST /clientes/integracao ({codigo, documento, nome, ie}) guarda o cliente em "clientes" pelo documento e
//     responde o id em texto puro; sem documento ou nome, 400 [{"Message": "..."}, ...] (um por campo que falta).
//     POST /pedidos ({cliente, codigo, produtos}) guarda o pedido do ERP em "pedidos_erp" e responde {id, chave}
//     (chave = codigo); cliente desconhecido ou pedido sem produtos: 400 {message}.
using System.Globalization;
using System.Text;
using System.Text.Json.Nodes;

namespace Plataformas
{
    public static class LanriZo
    {
        const string P = "lanrizo";

        public static void Mapear(WebApplication app, Armazem armazem)
        {
            app.MapPost("/lanrizo/v1/produtos", async (HttpRequest req) =>
            {
                var form = await req.ReadFormAsync();
                if (!Autorizado(armazem, req, form["email"], form["senha"]))
                    return NaoAutorizado();
                if (Json(form["produtos"].ToString()) is not JsonArray produtos || produtos.Count == 0)
                    return Erro(400, "Nenhum produto informado ou JSON inválido");
                foreach (var produto in produtos.OfType<JsonObject>())
                {
                    var ncm = Armazem.Texto(produto["Ncm"]) ?? "";
                    var erro = string.IsNullOrWhiteSpace(Armazem.Texto(produto["SKU"])) ? "SKU obrigatório"
                        : string.IsNullOrWhiteSpace(Armazem.Texto(produto["Titulo"])) ? "Título obrigatório"
                        : ncm.Length != 8 || !ncm.All(char.IsDigit) ? $"NCM inválido: '{ncm}'"
                        : null;
                    if (erro != null)
                        return Erro(400, $"Produto {Armazem.Texto(produto["SKU"])}: {erro}");
                }
                foreach (var produto in produtos.OfType<JsonObject>())
                    Salvar(armazem, "produtos", (JsonObject)produto.DeepClone(), x => Armazem.Texto(x["SKU"]) == Armazem.Texto(produto["SKU"]));
                return Results.Json(new JsonObject { ["message"] = $"{produtos.Count} produto(s) recebido(s)" });
            });

            app.MapGet("/lanrizo/v2/integracoes", (HttpRequest req) =>
                !AutorizadoV2(armazem, req) ? NaoAutorizado()
                : Results.Json(new JsonObject { ["registros"] = Copia(armazem.Lista(P, "integracoes")) }));

            app.MapPost("/lanrizo/v2/produtos/{integracao}/precos", (string integracao, HttpRequest req) => SalvarPorIntegracao(armazem, req, integracao, "precos"));
            app.MapPost("/lanrizo/v2/produtos/{integracao}/estoque", (string integracao, HttpRequest req) => SalvarPorIntegracao(armazem, req, integracao, "estoque"));

            app.MapGet("/lanrizo/v2/pedidos/lista", (HttpRequest req) =>
            {
                if (!AutorizadoV2(armazem, req))
                    return NaoAutorizado();
                var ini = DateTime.ParseExact(req.Query["dataIni"], "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                var fim = DateTime.ParseExact(req.Query["dataFim"], "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                var integracao = req.Query["integracao"].ToString();
                var registros = new JsonArray();
                foreach (var pedido in armazem.Lista(P, "pedidos").ToList())
                {
                    var data = DateTime.ParseExact(Armazem.Texto(pedido["data"]), "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                    if (Armazem.Texto(pedido["integracao_id"]) == integracao && data >= ini && data <= fim)
                        registros.Add(new JsonObject { ["integracao_id"] = pedido["integracao_id"].DeepClone(), ["pedido_id"] = Armazem.Texto(pedido["pedido_id"]) });
                }
                return Results.Json(new JsonObject { ["quantidade"] = registros.Count, ["registros"] = registros });
            });

            app.MapGet("/lanrizo/v2/pedidos/{pedido}/integracao/{integracao}/dados", (string pedido, string integracao, HttpRequest req) =>
            {
                if (!AutorizadoV2(armazem, req))
                    return NaoAutorizado();
                var achado = BuscarPedido(armazem, pedido, integracao);
                if (achado == null)
                    return Results.Json(new JsonObject { ["error"] = new JsonObject { ["code"] = 404, ["message"] = $"Pedido {pedido} não encontrado na integração {integracao}" } }, statusCode: 404);
                return Results.Json(new JsonObject { ["registros"] = new JsonArray(achado.DeepClone()) });
            });

            app.MapPost("/lanrizo/v2/pedidos/{pedido}/integracao/{integracao}", async (string pedido, string integracao, HttpRequest req) =>
            {
                var nota = await Corpo(req);
                if (!AutorizadoV2(armazem, req))
                    return NaoAutorizado();
                if (nota == null)
                    return Erro(400, "JSON inválido");
                var achado = BuscarPedido(armazem, pedido, integracao);
                if (achado == null)
                    return Erro(404, $"Pedido {pedido} não encontrado na integração {integracao}");
                if (string.IsNullOrWhiteSpace(Armazem.Texto(nota["nf"])) || string.IsNullOrWhiteSpace(Armazem.Texto(nota["chaveNFE"])))
                    return Erro(400, "Número e chave da nota são obrigatórios");
                nota["pedido_id"] = pedido;
                nota["integracao_id"] = integracao;
                armazem.Inserir(P, "notas", nota);
                lock (achado)
                    achado["status"] = Armazem.Texto(nota["status"]);
                return Results.Json(new JsonObject { ["message"] = "Nota recebida" });
            });

            app.MapPost("/lanrizo/v2/clientes/integracao", async (HttpRequest req) =>
            {
                var cliente = await Corpo(req);
                if (!AutorizadoV2(armazem, req))
                    return Results.Text("[{\"Message\": \"Não autorizado\"}]", "application/json", statusCode: 401);
                var documento = Armazem.Texto(cliente?["documento"]);
                var erros = cliente == null ? new[] { "JSON inválido" } : new[] {
                    string.IsNullOrWhiteSpace(documento) || !documento.All(char.IsDigit) ? "O documento (CPF/CNPJ) do cliente é obrigatório" : null,
                    string.IsNullOrWhiteSpace(Armazem.Texto(cliente["nome"])) ? "O nome do cliente é obrigatório" : null }.Where(e => e != null).ToArray();
                if (erros.Length > 0)
                    return Results.Text(new JsonArray(erros.Select(e => (JsonNode)new JsonObject { ["Message"] = e }).ToArray()).ToJsonString(), "application/json", statusCode: 400);
                var salvo = Salvar(armazem, "clientes", cliente, x => Armazem.Texto(x["documento"]) == documento);
                return Results.Text(Armazem.Texto(salvo["id"]), "text/plain");
            });

            app.MapPost("/lanrizo/v2/pedidos", async (HttpRequest req) =>
            {
                var pedido = await Corpo(req);
                if (!AutorizadoV2(armazem, req))
                    return NaoAutorizado();
                if (pedido == null)
                    return Erro(400, "JSON inválido");
                var clientes = pedido["cliente"] is JsonArray lista ? lista.Select(Armazem.Texto).ToList() : new List<string> { Armazem.Texto(pedido["cliente"]) };
                var desconhecido = clientes.FirstOrDefault(c => armazem.Buscar(P, "clientes", x => Armazem.Texto(x["id"]) == c) == null);
                if (clientes.Count == 0 || desconhecido != null)
                    return Erro(400, $"Cliente {desconhecido} não cadastrado");
                if (pedido["produtos"] is not JsonArray produtos || produtos.Count == 0)
                    return Erro(400, "Pedido sem produtos");
                pedido.Remove("id");
                var salvo = armazem.Inserir(P, "pedidos_erp", pedido);
                return Results.Json(new JsonObject { ["id"] = salvo["id"].DeepClone(), ["chave"] = Armazem.Texto(pedido["codigo"]) });
            });
        }

        static async Task<IResult> SalvarPorIntegracao(Armazem armazem, HttpRequest req, string integracao, string colecao)
        {
            var corpo = await Corpo(req);
            if (!AutorizadoV2(armazem, req))
                return NaoAutorizado();
            if (corpo?["produtos"] is not JsonArray)
                return Erro(400, "JSON inválido");
            if (armazem.Buscar(P, "integracoes", x => Armazem.Texto(x["integracao_id"]) == integracao) == null)
                return Erro(404, $"Integração {integracao} não encontrada");
            foreach (var item in corpo["produtos"].AsArray().OfType<JsonObject>())
            {
                var sku = Armazem.Texto(item["SKU"]);
                if (armazem.Buscar(P, "produtos", x => Armazem.Texto(x["SKU"]) == sku) == null)
                    return Erro(404, $"Produto {sku} não encontrado");
                var copia = (JsonObject)item.DeepClone();
                copia["integracao_id"] = integracao;
                Salvar(armazem, colecao, copia, x => Armazem.Texto(x["SKU"]) == sku && Armazem.Texto(x["integracao_id"]) == integracao);
            }
            return Results.Json(new JsonObject { ["message"] = "Atualizado" });
        }

        /// <summary>Troca o registro que casa com o filtro (mantendo o id) ou insere um novo.</summary>
        static JsonObject Salvar(Armazem armazem, string colecao, JsonObject obj, Func<JsonObject, bool> filtro)
        {
            var lista = armazem.Lista(P, colecao);
            lock (lista)
            {
                var atual = lista.FirstOrDefault(filtro);
                if (atual == null)
                    return armazem.Inserir(P, colecao, obj);
                obj["id"] = atual["id"].DeepClone();
                lista[lista.IndexOf(atual)] = obj;
                return obj;
            }
        }

        static JsonObject BuscarPedido(Armazem armazem, string pedido, string integracao) =>
            armazem.Buscar(P, "pedidos", x => Armazem.Texto(x["pedido_id"]) == pedido && Armazem.Texto(x["integracao_id"]) == integracao);

        static bool Autorizado(Armazem armazem, HttpRequest req, string email, string senha)
        {
            var token = req.Headers["X-Client"].ToString();
            return armazem.Buscar(P, "acessos", x => Armazem.Texto(x["email"]) == email && Armazem.Texto(x["senha"]) == senha && Armazem.Texto(x["token"]) == token) != null;
        }

        static bool AutorizadoV2(Armazem armazem, HttpRequest req)
        {
            var autorizacao = req.Headers.Authorization.ToString();
            if (!autorizacao.StartsWith("Basic "))
                return false;
            var partes = Encoding.UTF8.GetString(Convert.FromBase64String(autorizacao.Substring(6))).Split(':', 2);
            return partes.Length == 2 && Autorizado(armazem, req, partes[0], partes[1]);
        }

        /// <summary>O corpo como objeto JSON; null quando não é um JSON válido.</summary>
        static async Task<JsonObject> Corpo(HttpRequest req) => Json(await new StreamReader(req.Body).ReadToEndAsync()) as JsonObject;

        static JsonNode Json(string texto)
        {
            try
            {
                return JsonNode.Parse(texto);
            }
            catch (System.Text.Json.JsonException)
            {
                return null;
            }
        }

        static JsonArray Copia(List<JsonObject> lista)
        {
            lock (lista)
                return new JsonArray(lista.Select(x => x.DeepClone()).ToArray());
        }

        static IResult NaoAutorizado() => Erro(401, "Não autorizado");

        static IResult Erro(int status, string mensagem) => Results.Json(new JsonObject { ["message"] = mensagem }, statusCode: status);
    }
}
