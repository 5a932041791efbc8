/*
 * Exercises the VelmeNix mode against a platform stub and a seeded ERP database. Pending products
 * are matched to platform products by brand and manufacturer number, stock entries are created or
 * updated, and unmatched products are deactivated. A tax endpoint computes ICMS per item. Iniciar
 * clears the static key and seeds the same catalogue every time, and each test then adds its own
 * queue rows and checks the paged result, the stub's stock entries and the database.
 */
using System.Net.Http.Json;
using System.Text.Json.Nodes;

namespace IntegracaoB2B.Tests
{
    /// <summary>
    /// xUnit runs tests of one collection one at a time, which keeps the static access key from
    /// being reset in the middle of another test.
    /// </summary>
    [Collection("Api")]
    public class VelmeNixTests
    {
        private static Ambiente Iniciar(Action<JsonObject> ajustar = null)
        {
            Portal.VelmeNix.Utils.ChaveAcessoAtual = null;
            var amb = new Ambiente("VelmeNix", ajustar);
            // One platform user and two platform products; ERP product 30 (C30) has no
            // counterpart.
            amb.Carregar("pritavik", "usuarios", new[] { new { username = "integrador", password = "senha-integrador" } });
            amb.Carregar("pritavik", "produtos", new[] { new { id = 501, brand = "R&S", partCode = "F10" }, new { id = 502, brand = "R&S", partCode = "V20" } });
            // Three ERP products of brand 'R&S' are in stock at company 1, and only 10 and 20 have
            // a price. Operation 309 has a fixed ICMS rate of 18, and entity C1 has CNPJ
            // 12345678000199.
            amb.Executar(@"insert into Empresas (Codigo, Nome, EmpresaEstoque, EmpresaListaPreco) values (1, 'Loja', 1, 1);
                insert into Marcas (Codigo, Nome) values ('M1', 'R&S');
                insert into Produtos (Codigo, Descricao, NumFabricante, CodMarca, CodTributacaoSai) values
                    (10, 'Filtro de óleo', 'F10', 'M1', '000'), (20, 'Vela', 'V20', 'M1', '000'), (30, 'Correia', 'C30', 'M1', '000');
                insert into ProdutosAnuncio (CodProduto, CodAnuncio, CodPlataforma, NumFabricante) values (10, 1, 1, 'F10'), (20, 2, 1, 'V20'), (30, 3, 1, 'C30');
                insert into EstoqueProduto (Empresa, CodProduto, QuantEstoque) values (1, 10, 5), (1, 20, 8), (1, 30, 2);
                insert into ListaPreco (Empresa, Codigo, FlagPrincipal) values (1, 1, 1);
                insert into ItemListaPreco (Empresa, CodLista, CodProduto, PrecoVenda1) values (1, 1, 10, 12.5), (1, 1, 20, 7.9);
                insert into Operacoes (Codigo, AliqICMFixo) values (309, 18);
                insert into Entidades (Codigo, RazaoSocial, TipoPessoa, NumCnpj) values ('C1', 'Oficina', 'J', 12345678000199);");
            return amb;
        }

        [Fact]
        public void Integra_produtos_pendentes_criando_e_atualizando_estoque()
        {
            using var amb = Iniciar();
            amb.Executar("insert into SincProduto (CodProduto, CodPlataforma) values (10, 1), (20, 1), (30, 1)");

            var r = amb.Get("VelmeNix/Produto/IntegrarProdutosPendentesIxvinia");
            Assert.True((bool)r["ExisteProximaPagina"]);
            // The first call counts all three and reports a next page; the repeated call below
            // finds none.
            Assert.Equal(3, (int)r["QuantidadeRegistros"]);
            var estoques = amb.Dados("pritavik", "stocks");
            // 10 → 501 with stock 5 and price 12.5, and 20 → 502 with 8 and 7.9. The list is
            // sorted, so the order of creation isn't checked.
            Assert.Equal(new[] { (501, 5, 12.5m), (502, 8, 7.9m) }, estoques.Select(s => ((int)s["productId"], (int)s["quantity"], (decimal)s["price"])).OrderBy(x => x));
            Assert.All(estoques, s => Assert.Equal(7, (int)s["warehouseId"]));
            var anuncio30 = amb.Consultar("select RefTecnica, StatusAtivoSite from ProdutosAnuncio where CodProduto = 30").Single();
            Assert.Equal("Match não encontrado", (string)anuncio30.RefTecnica);
            // Só o produto que a plataforma não tem fica inativo; a marca com "&" vai inteira na busca.
            Assert.Equal(new[] { 30 }, amb.Consultar("select CodProduto from ProdutosAnuncio where StatusAtivoSite = 0").Select(l => (int)l.CodProduto));
            Assert.Empty(amb.Consultar("select * from SincProduto where FlagAtualizado = 0"));
            Assert.False((bool)amb.Get("VelmeNix/Produto/IntegrarProdutosPendentesIxvinia")["ExisteProximaPagina"]);

            // Lowers product 10's stock and queues a stock sync for it.
            amb.Executar("update EstoqueProduto set QuantEstoque = 3 where CodProduto = 10; insert into SincEstoqueProduto (CodProduto, CodPlataforma, EmpresaEstoque) values (10, 1, 1)");
            amb.Get("VelmeNix/Produto/IntegrarProdutosPendentesIxvinia");
            estoques = amb.Dados("pritavik", "stocks");
            // Still two entries: the one for 501 is updated to 3, not added again.
            Assert.Equal(2, estoques.Count);
            Assert.Equal(3, (int)estoques.Single(s => (int)s["productId"] == 501)["quantity"]);
            Assert.Empty(amb.Consultar("select * from SincEstoqueProduto where FlagAtualizado = 0"));
        }

        [Fact]
        public void Login_recusado_termina_a_paginacao_com_a_mensagem()
        {
            // The wrong password comes from the configuration.
            using var amb = Iniciar(c => c["LoginPassword"] = "errada");
            amb.Executar("insert into SincProduto (CodProduto, CodPlataforma) values (10, 1)");
            var r = amb.Get("VelmeNix/Produto/IntegrarProdutosPendentesIxvinia");
            Assert.False((bool)r["ExisteProximaPagina"]);
            Assert.Contains("Falha na autenticação", (string)r["MensagemErro"]);
            // The failed login leaves the queue row pending for a later run.
            Assert.Single(amb.Consultar("select * from SincProduto where FlagAtualizado = 0"));
        }

        [Fact]
        public void Calcula_impostos_por_item_e_recusa_cliente_desconhecido_ou_sem_itens()
        {
            using var amb = Iniciar();
            // Posts an order with freight 10 and returns the parsed reply.
            JsonNode Calcular(string cliente, object itens) => JsonNode.Parse(amb.Api.PostAsJsonAsync("VelmeNix/Produto/CalcularImpostos",
                new { empresa = 1, num_pedido = "P1", cliente, valor_frete = 10m, itens }).Result.Content.ReadAsStringAsync().Result);

            // F10 is 100 × 2 = 200 and V20 is 50, 250 in all. The freight of 10 is shared by
            // value: 8 to F10 and 2 to V20.
            var r = Calcular("12345678000199", new[] { new { item = "F10", pre_unit = 100m, qtde = 2 }, new { item = "V20", pre_unit = 50m, qtde = 1 } });
            Assert.Equal("ok", (string)r["status"]);
            var f10 = r["itens"].AsArray().Single(i => (string)i["item"] == "F10");
            // Sob pt-BR (LANG do README), os valores calculados saem com ponto, como os fixos.
            Assert.Equal("0.000000 0.000000 208.000000 37.440000", $"{f10["st"]} {f10["ipi"]} {f10["base_icms"]} {f10["valor_icms"]}");
            // V20's base is 50 + 2 = 52.
            Assert.Equal("52.000000", (string)r["itens"].AsArray().Single(i => (string)i["item"] == "V20")["base_icms"]);

            // A CNPJ that matches no entity is refused with a message.
            Assert.Equal("Cliente não cadastrado!", (string)Calcular("99999999000191", new[] { new { item = "F10", pre_unit = 1m, qtde = 1 } })["mensagem"]);
            Assert.Equal("Nenhum item encontrado pra calcular imposto", (string)Calcular("12345678000199", new object[0])["mensagem"]);
        }
    }
}
