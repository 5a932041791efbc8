/*
 * Runs the JaldaZo product and stock jobs against a seeded ERP and the store data held by
 * Ambiente. Novo seeds one company, three products with brands, groups, prices, barcodes, images
 * and sync rows, and optionally the store's brand and category lists. Produto and Ref then read
 * back the store record by SKU and the id saved in the ERP ad. The remaining tests cover
 * rejections, startup failures and the TesteJson echo route.
 */
using System.Text.Json.Nodes;

namespace IntegracaoB2B.Tests
{
    [Collection("Api")]
    public class JaldaZoTests
    {
        const string Rota = "JaldaZo/Produto/";

        // Produto 10: marca M1 e grupo 1 ainda fora da loja; 20: marca M2 e grupo 2 já na loja; 30: já anunciado (RefProdutoSite 555).
        static Ambiente Novo(bool marcaNaLoja = true, Action<JsonObject> ajustar = null)
        {
            // The ajustar callback lets a test change the JaldaZo settings before the API starts,
            // as the store-URL test does.
            var amb = new Ambiente("JaldaZo", ajustar);
            // SincProduto lists product 10 twice, giving four rows for three products. M2's
            // Observacao 7 and group 2's IdSite 3 count as ids already held by the store, while M1
            // and group 1 have none. List 2 is a promotion that starts on 2024-02-01 08:30.
            amb.Executar(@"INSERT INTO Empresas (Codigo, Nome, EmpresaEstoque, EmpresaListaPreco) VALUES (1, 'Loja', 1, 1);
INSERT INTO Marcas (Codigo, Nome, DescricaoSite, Observacao) VALUES ('M1', 'Marca Um', '', NULL), ('M2', 'Marca Dois', 'Dois', '7');
INSERT INTO Grupos (Codigo, Nome, IdSite) VALUES (1, 'Filtros', NULL), (2, 'Velas', 3);
INSERT INTO ClassFiscais (Codigo, NumClassificacao) VALUES (1, '84212300');
INSERT INTO Produtos (Codigo, Descricao, Aplicacao, NumFabricante, PrazoGarantia, CodMarca, CodGrupo, CodClassFiscal, PesoBruto, Altura, Largura, Comprimento)
 VALUES (10, 'Filtro de oleo', 'Motor 1.0', 'F-10', 3, 'M1', 1, 1, 1.2, 0.1, 0.155, 0.2), (20, 'Vela', NULL, NULL, 0, 'M2', 2, NULL, 0.3, 0.05, 0.05, 0.1),
        (30, 'Filtro de ar', NULL, NULL, 6, 'M1', 1, 1, 2, 0.3, 0.3, 0.1);
INSERT INTO ProdutosAnuncio (CodProduto, CodAnuncio, CodPlataforma, Descricao, RefComercial, NumFabricante, RefProdutoSite, AjustePreco)
 VALUES (10, 1, 1, '', 'Filtro completo', '', NULL, 10), (20, 1, 1, 'Vela ignicao', NULL, NULL, NULL, 0), (30, 1, 1, '', '', '', '555', 0);
INSERT INTO EstoqueProduto (Empresa, CodProduto, QuantEstoque, EstoqueMinimo, DiasEntregaCompra) VALUES (1, 10, 12.5, 2, 4), (1, 20, -3, 0, 1), (1, 30, 7, 1, 2);
INSERT INTO CodigoBarraProdutos (CodProduto, CodigoBarra, FlagPrincipal) VALUES (10, '789002', 0), (10, '789001', 1);
INSERT INTO ListaPreco (Empresa, Codigo, FlagPrincipal, FlagPromocao, DataCriacao, DataValidade) VALUES (1, 1, 1, 0, NULL, NULL), (1, 2, 0, 1, '2024-02-01 08:30', '2099-12-31');
INSERT INTO ItemListaPreco (Empresa, CodLista, CodProduto, PrecoVenda1) VALUES (1, 1, 10, 100.5), (1, 1, 20, 15), (1, 1, 30, 40), (1, 2, 10, 90);
INSERT INTO ImagemProduto (CodProduto, Caminho) VALUES (10, 'a.jpg'), (10, 'b.jpg');
INSERT INTO SincProduto (CodProduto, CodPlataforma) VALUES (10, 1), (10, 1), (20, 1), (30, 1);");
            // Brand 7 for M2 exists in the store only when marcaNaLoja is set; category 3 for
            // group 2 is always loaded.
            if (marcaNaLoja)
                amb.Carregar("jaldazo", "marcas", new[] { new { id = 7, codigo_referencia = "M2", nome = "Dois" } });
            amb.Carregar("jaldazo", "categorias", new[] { new { id = 3, codigo_referencia = "2", nome = "Velas" } });
            return amb;
        }

        /// <summary>
        /// Single throws if the SKU is missing or repeated, so each lookup also checks that the SKU
        /// is unique in the store.
        /// </summary>
        static JsonObject Produto(Ambiente amb, string sku) => amb.Dados("jaldazo", "produtos").Single(p => (string)p["sku"] == sku).AsObject();

        /// <summary>
        /// Reads the store id saved in product cod's ad; it is null while the product has not been
        /// accepted.
        /// </summary>
        static string Ref(Ambiente amb, int cod) => amb.Consultar("SELECT RefProdutoSite FROM ProdutosAnuncio WHERE CodProduto = @cod", new { cod }).Single().RefProdutoSite;

        [Fact]
        public void SincronizarProdutos_cria_marca_e_categoria_envia_e_marca_sincronizados()
        {
            using var amb = Novo();
            // The store already has id 555 as SKU 30, matching the RefProdutoSite of 30's ad.
            amb.Carregar("jaldazo", "produtos", new[] { new { id = 555, sku = "30", nome = "antigo" } });
            var ret = amb.Get(Rota + "SincronizarProdutos");
            // Three distinct products are counted even though SincProduto has four rows.
            Assert.Equal((3, 3, true, true), ((int)ret["QuantidadeRegistros"], (int)ret["TotalAtualizados"], (bool)ret["Sucesso"], (bool)ret["ExisteProximaPagina"]));

            // M1 is created in the store, and the id it receives is saved in Marcas.Observacao.
            var marca = amb.Dados("jaldazo", "marcas").Single(m => (string)m["codigo_referencia"] == "M1");
            Assert.Equal("Marca Um", (string)marca["nome"]);
            Assert.Equal(marca["id"].ToString(), amb.Consultar("SELECT Observacao FROM Marcas WHERE Codigo = 'M1'").Single().Observacao);
            // Group 1 is created as a category, and its new id is saved in Grupos.IdSite.
            var categoria = amb.Dados("jaldazo", "categorias").Single(c => (string)c["codigo_referencia"] == "1");
            Assert.Equal((int)categoria["id"], (int)amb.Consultar("SELECT IdSite FROM Grupos WHERE Codigo = 1").Single().IdSite);

            var p10 = Produto(amb, "10");
            // The name joins NumFabricante, the word FABRICANTE with the brand name, and the
            // description, separated by " - ".
            Assert.Equal("F-10 - FABRICANTE Marca Um - Filtro de oleo", (string)p10["nome"]);
            // Preparation time 4 comes from DiasEntregaCompra, stock 12.5 is sent as 12, the EAN
            // is the principal barcode 789001 rather than the first row, and the description comes
            // from RefComercial.
            Assert.Equal((4, 12, "789001", "84212300", "Filtro completo"), ((int)p10["tempo_preparacao"], (int)p10["quantidade_estoque"], (string)p10["codigo_ean"], (string)p10["codigo_ncm"], (string)p10["descricao"]));
            // The sale price is 100.5 raised by AjustePreco 10%: 100.5 x 1.10 = 110.55. The
            // promotion is list 2's price 90, starting at its DataCriacao.
            Assert.Equal((110.55m, 90m, "2024-02-01 08:30"), ((decimal)p10["precificacao"]["preco_venda"], (decimal)p10["precificacao_promocional"]["preco_promocional"], (string)p10["precificacao_promocional"]["data_inicio"]));
            // A width of 0.155 m is sent as 16 (15.5 cm rounded), and both images go out.
            Assert.Equal((16, 2), ((int)p10["dimensoes"]["largura"], p10["imagens"].AsArray().Count));
            // Product 20's stock of -3 is sent as 0, and its name is the ad's Descricao.
            Assert.Equal((0, "Vela ignicao"), ((int)Produto(amb, "20")["quantidade_estoque"], (string)Produto(amb, "20")["nome"]));
            Assert.Equal("Filtro de ar", (string)Produto(amb, "30")["nome"]);
            Assert.Equal(3, amb.Dados("jaldazo", "produtos").Count);
            // New store ids are written back to RefProdutoSite; 30 keeps 555.
            Assert.Equal((p10["id"].ToString(), Produto(amb, "20")["id"].ToString(), "555"), (Ref(amb, 10), Ref(amb, 20), Ref(amb, 30)));
            // Both duplicate rows for 10 are marked done along with the rest.
            Assert.Empty(amb.Consultar("SELECT * FROM SincProduto WHERE FlagAtualizado = 0"));

            // A second call finds nothing pending and ends paging.
            ret = amb.Get(Rota + "SincronizarProdutos");
            Assert.False((bool)ret["ExisteProximaPagina"]);
        }

        [Fact]
        public void SincronizarProdutos_envia_textos_com_aspas_e_barra_e_a_promocao_com_saldo()
        {
            using var amb = Novo();
            amb.Carregar("jaldazo", "produtos", new[] { new { id = 555, sku = "30", nome = "antigo" } });
            // Puts double quotes and a backslash into brand, group, product and ad text. It also
            // caps list 2 promotions: 10 has sold 2 of 5, and the new promotion for 30 has sold 3
            // of 3.
            amb.Executar(@"UPDATE Marcas SET Nome = 'Marca ""Um""' WHERE Codigo = 'M1';
UPDATE Grupos SET Nome = 'Filtros 3/4""' WHERE Codigo = 1;
UPDATE Produtos SET NumFabricante = 'F\10' WHERE Codigo = 10;
UPDATE ProdutosAnuncio SET Descricao = 'Vela 14"" ignicao' WHERE CodProduto = 20;
UPDATE ItemListaPreco SET QuantPromocao = 5, QuantVendida = 2 WHERE CodLista = 2;
INSERT INTO ItemListaPreco (Empresa, CodLista, CodProduto, PrecoVenda1, QuantPromocao, QuantVendida) VALUES (1, 2, 30, 35, 3, 3);");
            Assert.Equal(3, (int)amb.Get(Rota + "SincronizarProdutos")["TotalAtualizados"]);
            Assert.Equal("Marca \"Um\"", (string)amb.Dados("jaldazo", "marcas").Single(m => (string)m["codigo_referencia"] == "M1")["nome"]);
            Assert.Equal("Filtros 3/4\"", (string)amb.Dados("jaldazo", "categorias").Single(c => (string)c["codigo_referencia"] == "1")["nome"]);
            var p10 = Produto(amb, "10");
            // The backslash and quotes reach both the name and codigoAuxiliar unchanged.
            Assert.Equal(("F\\10 - FABRICANTE Marca \"Um\" - Filtro de oleo", "F\\10"), ((string)p10["nome"], (string)p10["configuracoes"]["codigoAuxiliar"]));
            Assert.Equal("Vela 14\" ignicao", (string)Produto(amb, "20")["nome"]);
            // Promoção limitada: vale enquanto a quantidade vendida não chega à da promoção.
            Assert.Equal(90m, (decimal)p10["precificacao_promocional"]["preco_promocional"]);
            // 30 has sold 3 of its 3 promotional units, so no promotion is sent.
            Assert.Null(Produto(amb, "30")["precificacao_promocional"]);
        }

        [Fact]
        public void Linha_de_sincronizacao_criada_depois_da_leitura_fica_pendente()
        {
            using var amb = Novo();
            amb.Carregar("jaldazo", "produtos", new[] { new { id = 555, sku = "30", nome = "antigo" } });
            // Mais tarde no mesmo dia, depois da leitura do lote.
            var depois = DateTime.Today.AddDays(1).AddMilliseconds(-3);
            // A sync row for 20 and a stock row for 30 are dated after the job reads its batch.
            // The other stock row uses GETDATE(), so it is read.
            amb.Executar(@"INSERT INTO SincProduto (CodProduto, CodPlataforma, DataCriacao) VALUES (20, 1, @depois);
INSERT INTO SincEstoqueProduto (CodProduto, CodPlataforma, EmpresaEstoque, DataCriacao) VALUES (30, 1, 1, GETDATE()), (30, 1, 1, @depois);", new { depois });
            Assert.Equal(3, (int)amb.Get(Rota + "SincronizarProdutos")["TotalAtualizados"]);
            Assert.Equal(1, (int)amb.Get(Rota + "SincronizarEstoque")["TotalAtualizados"]);
            // Only the later row for 20 stays pending; the seeded row is marked done.
            Assert.Equal(new[] { 20 }, amb.Consultar("SELECT CodProduto FROM SincProduto WHERE FlagAtualizado = 0").Select(r => (int)r.CodProduto));
            // The stock row created after the read stays pending, while the earlier one is counted
            // as the single update.
            Assert.Equal(new[] { 30 }, amb.Consultar("SELECT CodProduto FROM SincEstoqueProduto WHERE FlagAtualizado = 0").Select(r => (int)r.CodProduto));
        }

        [Fact]
        public void Recusa_sem_corpo_chega_com_o_status()
        {
            // Endereço da loja com o caminho errado: cada chamada volta 404 sem corpo.
            using var amb = Novo(ajustar: c => c["UrlApiJaldaZo"] = Ambiente.UrlPlataformas + "/loja");
            var ret = amb.Get(Rota + "SincronizarProdutos");
            Assert.Equal((0, false), ((int)ret["TotalAtualizados"], (bool)ret["Sucesso"]));
            // One "Registro não encontrado" per product, joined with commas, followed by an empty
            // list of updated codes.
            Assert.Equal("Registro não encontrado, Registro não encontrado, Registro não encontrado - Códigos Atualizados: ", (string)ret["MensagemRetorno"]);
        }

        [Fact]
        public void SincronizarEstoque_envia_quantidades_da_empresa_de_estoque()
        {
            using var amb = Novo();
            // The store starts with 10 and 30 at zero and 20 at 5, so unchanged values are
            // visible.
            amb.Carregar("jaldazo", "produtos", new[] { new { sku = "10", quantidade_estoque = 0 }, new { sku = "20", quantidade_estoque = 5 }, new { sku = "30", quantidade_estoque = 0 } });
            // Product 20's stock row uses company 2, while the seeded stock exists only in company
            // 1.
            amb.Executar("INSERT INTO SincEstoqueProduto (CodProduto, CodPlataforma, EmpresaEstoque) VALUES (10, 1, 1), (30, 1, 1), (20, 1, 2)");
            var ret = amb.Get(Rota + "SincronizarEstoque");
            // Only the two company-1 rows are read and sent.
            Assert.Equal((2, 2, true), ((int)ret["QuantidadeRegistros"], (int)ret["TotalAtualizados"], (bool)ret["Sucesso"]));
            // 10 goes as 12 (12.5 truncated or rounded), 30 as 7, and 20 keeps the store's 5.
            Assert.Equal((12, 5, 7), ((int)Produto(amb, "10")["quantidade_estoque"], (int)Produto(amb, "20")["quantidade_estoque"], (int)Produto(amb, "30")["quantidade_estoque"]));
            // The company-2 row is left pending, and the following call reports no next page.
            Assert.Equal(new[] { 20 }, amb.Consultar("SELECT CodProduto FROM SincEstoqueProduto WHERE FlagAtualizado = 0").Select(r => (int)r.CodProduto));
            Assert.False((bool)amb.Get(Rota + "SincronizarEstoque")["ExisteProximaPagina"]);
        }

        [Fact]
        public void TesteJson_devolve_o_id_do_json()
        {
            using var amb = new Ambiente("JaldaZo");
            // Posts raw JSON to TesteJson and parses the reply body.
            JsonNode Post(string json) => JsonNode.Parse(amb.Api.PostAsync(Rota + "TesteJson", new StringContent(json, System.Text.Encoding.UTF8, "application/json")).Result.Content.ReadAsStringAsync().Result);
            var ret = Post("{\"id\": 42, \"nome\": \"x\"}");
            Assert.True((bool)ret["Sucesso"]);
            Assert.Contains("Id retornado: 42", (string)ret["MensagemRetorno"]);
            // A non-numeric id gives Sucesso false.
            Assert.False((bool)Post("{\"id\": \"abc\"}")["Sucesso"]);
        }

        [Fact]
        public void Produto_recusado_pela_loja_ou_sem_marca_no_erp_fica_pendente_e_no_log()
        {
            // A M2 consta no ERP como já cadastrada (Observacao 7), mas a loja não a tem: recusa o produto 20.
            using var amb = Novo(marcaNaLoja: false);
            // Points product 30 to a brand that is not in Marcas.
            amb.Executar("UPDATE Produtos SET CodMarca = 'XX' WHERE Codigo = 30");
            var ret = amb.Get(Rota + "SincronizarProdutos");
            // Only product 10 is accepted, so the overall result is a failure.
            Assert.Equal((3, 1, false), ((int)ret["QuantidadeRegistros"], (int)ret["TotalAtualizados"], (bool)ret["Sucesso"]));
            Assert.Equal(new[] { "10" }, amb.Dados("jaldazo", "produtos").Select(p => (string)p["sku"]));
            // DISTINCT because the check is by product, and 20 and 30 stay pending.
            Assert.Equal(new[] { 20, 30 }, amb.Consultar("SELECT DISTINCT CodProduto FROM SincProduto WHERE FlagAtualizado = 0 ORDER BY CodProduto").Select(r => (int)r.CodProduto));
            // A rejected product gets no store id.
            Assert.Null(Ref(amb, 20));
            var log = amb.Consultar("SELECT Tabela, Operacao, Observacoes, Chave FROM LogIntegracaoECommerce ORDER BY IdLog");
            Assert.Equal(2, log.Count);
            // The store rejection is logged against ProdutosAnuncio, with operation 1 and key
            // "product|ad".
            Assert.Equal(("ProdutosAnuncio", 1, "20|1"), ((string)log[0].Tabela, (int)log[0].Operacao, (string)log[0].Chave));
            Assert.Contains("Marca M2 não encontrada", (string)log[0].Observacoes);
            // The brand missing from the ERP is logged with operation 0 and the bare product code
            // as key.
            Assert.Equal((0, "30"), ((int)log[1].Operacao, (string)log[1].Chave));
            Assert.Contains("Marca XX não foi encontrada", (string)log[1].Observacoes);
        }

        [Fact]
        public void Conexao_que_nao_se_descriptografa_impede_a_api_de_iniciar()
        {
            var raiz = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../.."));
            var config = JsonNode.Parse(File.ReadAllText(Path.Combine(raiz, "stubs/appsettings/JaldaZo.json")));
            // Swaps the encrypted connection for plain text, which cannot be decrypted.
            config["ConfiguracaoApi"]["JaldaZo"]["DbConnectionString"] = "Data Source=erp.db";
            File.WriteAllText("appsettings.json", config.ToJsonString());
            var erro = Assert.ThrowsAny<Exception>(() => Api.Program.ObterWebhost(null));
            // The error must name the configuration key whose value failed to decrypt.
            Assert.Contains("Erro ao descriptografar conexão 'ConfiguracaoApi:JaldaZo:DbConnectionString'", erro.Message);
        }
    }
}
