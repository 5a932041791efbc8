// Substituto da API da plataforma Obdador, sob o prefixo /obdador do app das plataformas.
// Rotas: POST /obdador/produtos/saveAll (um array de produtos), POST /obdador/solicitantes/save (um cliente)
// e POST /obdador/fornecedor/save (um fornecedor). Toda chamada traz os cabeçalhos "unit" e "key"; só passa o par
// que estiver na coleção "acessos" (carga: [{ "unit": "10", "key": "chave-produtos" }]); senão a resposta é
// { valid: false, mensagem: "Acesso não autorizado" }. O que é aceito fica nas coleções "produtos" (pelo
// idErpEmpresa + idErp), "solicitantes" e "fornecedores" (pelo idErp), com o id dado pela plataforma.
// Recusa, registro a registro, o produto sem nome ou com NCM que não tem 8 dígitos, e o cadastro sem nome ou
// sem CNPJ/CPF (só zeros).
using System.Text.Json.Nodes;

namespace Plataformas
{
    public static class Obdador
    {
        const string Plataforma = "obdador";

        public static void Mapear(WebApplication app, Armazem armazem)
        {
            app.MapPost("/obdador/produtos/saveAll", async (HttpRequest req) =>
            {
                var corpo = await Ler(req);
                if (!Autorizado(armazem, req))
                    return Resposta(false, "Acesso não autorizado", new JsonArray(), new JsonArray(new JsonObject { ["mensagem"] = "Acesso não autorizado" }));
                if (corpo is not JsonArray produtos)
                    return Resposta(false, "Esperado um array de produtos", new JsonArray(), new JsonArray(new JsonObject { ["mensagem"] = "Esperado um array de produtos" }));

                var registros = new JsonArray();
                var erros = new JsonArray();
                foreach (var item in produtos.OfType<JsonObject>())
                {
                    var ncm = Armazem.Texto(item["ncm"]);
                    var erro = string.IsNullOrWhiteSpace(Armazem.Texto(item["nome"])) ? "Nome do produto é obrigatório"
                        : ncm != null && (ncm.Length != 8 || !ncm.All(char.IsDigit)) ? $"NCM inválido: {ncm}"
                        : null;
                    if (erro != null)
                    {
                        registros.Add(new JsonObject { ["valid"] = false, ["idErp"] = item["idErp"]?.DeepClone(), ["id"] = null });
                        erros.Add(new JsonObject { ["idErp"] = item["idErp"]?.DeepClone(), ["mensagem"] = erro });
                        continue;
                    }
                    var salvo = Salvar(armazem, "produtos", item, x => Armazem.Texto(x["idErp"]) == Armazem.Texto(item["idErp"])
                                                                     && Armazem.Texto(x["idErpEmpresa"]) == Armazem.Texto(item["idErpEmpresa"]));
                    registros.Add(new JsonObject { ["valid"] = true, ["idErp"] = item["idErp"]?.DeepClone(), ["id"] = salvo["id"].DeepClone() });
                }
                return Resposta(true, $"{produtos.Count - erros.Count} de {produtos.Count} produtos salvos", registros, erros);
            });

            app.MapPost("/obdador/solicitantes/save", (HttpRequest req) => SalvarEntidade(armazem, req, "solicitantes"));
            app.MapPost("/obdador/fornecedor/save", (HttpRequest req) => SalvarEntidade(armazem, req, "fornecedores"));
        }

        static async Task<IResult> SalvarEntidade(Armazem armazem, HttpRequest req, string colecao)
        {
            var corpo = await Ler(req) as JsonObject;
            if (!Autorizado(armazem, req))
                return Results.Json(new JsonObject { ["valid"] = false, ["mensagem"] = "Acesso não autorizado" }, statusCode: 401);
            if (corpo == null)
                return Results.Json(new JsonObject { ["valid"] = false, ["mensagem"] = "Esperado um objeto" }, statusCode: 400);

            var pessoaFisica = Armazem.Texto(corpo["tipoPessoa"]) == "2";
            var documento = Armazem.Texto(pessoaFisica ? corpo["cpf"] : corpo["cnpj"]) ?? "";
            var erro = string.IsNullOrWhiteSpace(Armazem.Texto(corpo["nome"])) ? "Nome é obrigatório"
                : documento.Length != (pessoaFisica ? 11 : 14) || !documento.All(char.IsDigit) || documento.All(c => c == '0')
                    ? (pessoaFisica ? "CPF inválido" : "CNPJ inválido")
                : null;
            if (erro != null)
                return Results.Json(new JsonObject { ["valid"] = false, ["mensagem"] = erro });

            var salvo = Salvar(armazem, colecao, corpo, x => Armazem.Texto(x["idErp"]) == Armazem.Texto(corpo["idErp"]));
            return Results.Json(new JsonObject { ["valid"] = true, ["mensagem"] = "Cadastro salvo com sucesso", ["id"] = salvo["id"].DeepClone() });
        }

        /// <summary>O mesmo registro (pela chave) é atualizado e guarda o seu id; um novo ganha o próximo id.</summary>
        static JsonObject Salvar(Armazem armazem, string colecao, JsonObject item, Func<JsonObject, bool> mesmo)
        {
            lock (armazem)
            {
                var existente = armazem.Buscar(Plataforma, colecao, mesmo);
                if (existente == null)
                {
                    var novo = item.DeepClone().AsObject();
                    novo.Remove("id");
                    return armazem.Inserir(Plataforma, colecao, novo);
                }
                foreach (var campo in item.Where(c => c.Key != "id").ToList())
                    existente[campo.Key] = campo.Value?.DeepClone();
                return existente;
            }
        }

        static bool Autorizado(Armazem armazem, HttpRequest req) =>
            armazem.Buscar(Plataforma, "acessos", a => Armazem.Texto(a["unit"]) == req.Headers["unit"].ToString()
                                                    && Armazem.Texto(a["key"]) == req.Headers["key"].ToString()) != null;

        static async Task<JsonNode> Ler(HttpRequest req)
        {
            try { return await JsonNode.ParseAsync(req.Body); }
            catch (System.Text.Json.JsonException) { return null; }
        }

        static IResult Resposta(bool valido, string mensagem, JsonArray registros, JsonArray erros) =>
            Results.Json(new JsonObject { ["valid"] = valido, ["mensagem"] = mensagem, ["registros"] = registros, ["erros"] = erros },
                statusCode: valido ? 200 : 400);
    }
}
