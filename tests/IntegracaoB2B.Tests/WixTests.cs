/*
 * Tests for the API's Wix product endpoints. Each test builds an Ambiente in Wix mode, seeds the
 * store with Carregar and the database with Executar, calls an endpoint through Get, then checks
 * the returned JSON, the store's data through Dados and the database rows through Consultar. The
 * helpers must run in order: Iniciar, then Produto, then Pendente, because products rely on the
 * company's stock and price group.
 */
using System.Text.Json.Nodes;

namespace IntegracaoB2B.Tests
{
    /// <summary>
    /// Tests in the same xUnit collection never run in parallel, so these tests do not overlap with
    /// other tests that share the "Api" setup.
    /// </summary>
    [Collection("Api")]
    public class WixTests
    {
        /// <summary>A API no modo Wix, com a empresa 1 (estoque 1, grupo de preço 1) e o site da configuração na loja.</summary>
        private static Ambiente Iniciar()
        {
            var amb = new Ambiente("Wix");
            amb.Carregar("wix", "sites", new[] { new { id = "5f0c1e2a-3b4d-4c5e-8f60-718293a4b5c6", apiKey = "chave-api-wix" } });
            // Stock 1 and price group 1 are the ids that Produto and Pendente hard-code, so
            // changing them here means changing them there too.
            amb.Executar("insert into tbEmpresa (IdEmpresa, Nome, IdEmpresaEstoque, IdGrupoPreco) values (1, 'Loja', 1, 1)");
            amb.Executar("insert into prMarca (IdMarca, Descricao) values (1, 'Acme')");
            return amb;
        }

        /// <summary>Produto com anúncio na plataforma 1; preço e estoque só quando dados.</summary>
        private static void Produto(Ambiente amb, int id, string titulo, string refSite, decimal? preco, decimal? estoque)
        {
            // The gross weight of 0.5 and brand 1 are expected later as the store's weight of 0.5
            // and brand "Acme".
            amb.Executar("insert into prProduto (IdProduto, Descricao, PesoBruto, IdMarca) values (@id, @titulo, 0.5, 1)", new { id, titulo });
            // A null refSite marks a product not yet in the store, so syncing creates it and
            // writes the new store id back.
            amb.Executar("insert into prProdutoAnuncio (IdProduto, IdProdutoAnuncio, IdPlataforma, Titulo, RefProdutoSite) values (@id, @id, 1, @titulo, @refSite)", new { id, titulo, refSite });
            if (preco != null)
                amb.Executar("insert into prPrecoProduto (IdProduto, FlagPrincipal, IdGrupoPreco, PrecoVenda1, ValorCustoLiquido) values (@id, 1, 1, @preco, 10)", new { id, preco });
            if (estoque != null)
                amb.Executar("insert into ceEstoqueProduto (IdProduto, IdEmpresaEstoque, QuantEstoque) values (@id, 1, @estoque)", new { id, estoque });
        }

        /// <summary>
        /// Any table name other than "plSincProduto" inserts a stock row for stock 1.
        /// FlagAtualizado 0 marks the row as pending.
        /// </summary>
        private static void Pendente(Ambiente amb, string tabela, int id) =>
            amb.Executar(tabela == "plSincProduto"
                ? "insert into plSincProduto (IdProduto, IdPlataforma, FlagAtualizado, DataCriacao) values (@id, 1, 0, GETDATE())"
                : "insert into plSincEstoque (IdProduto, IdPlataforma, IdEmpresaEstoque, FlagAtualizado, DataCriacao) values (@id, 1, 1, 0, GETDATE())", new { id });

        /// <summary>
        /// Single throws unless exactly one store product has the name, so names in a test must be
        /// unique.
        /// </summary>
        private static JsonObject NaLoja(Ambiente amb, string nome) =>
            amb.Dados("wix", "products").Single(p => (string)p["name"] == nome).AsObject();

        [Fact]
        public void SincronizarProdutos_cria_os_novos_e_atualiza_preco_e_estoque_dos_que_estao_na_loja()
        {
            using var amb = Iniciar();
            // The ids wix-2 and wix-3 match the refSite values of products 2 and 3, so those
            // products are updated rather than created.
            amb.Carregar("wix", "products", new object[]
            {
                new { id = "wix-2", name = "Caneca", productType = "physical", priceData = new { price = 5 } },
                new { id = "wix-3", name = "Prato", productType = "physical", priceData = new { price = 8 } }
            });
            Produto(amb, 1, "Camiseta", null, 49.9m, 12.7m);
            Produto(amb, 2, "Caneca", "wix-2", 19.5m, 4);
            Produto(amb, 3, "Prato", "wix-3", 8, 7);
            // Product 1 has both a product row and a stock row pending, product 2 only a product
            // row, and product 3 only a stock row.
            Pendente(amb, "plSincProduto", 1);
            Pendente(amb, "plSincEstoque", 1);
            Pendente(amb, "plSincProduto", 2);
            Pendente(amb, "plSincEstoque", 3);

            var ret = amb.Get("Wix/Produto/SincronizarProdutos");
            // Four pending rows give a count of 3, so records are counted per product, not per
            // pending row.
            Assert.Equal((true, 3, 3, true), ((bool)ret["Sucesso"], (int)ret["QuantidadeRegistros"], (int)ret["TotalAtualizados"], (bool)ret["ExisteProximaPagina"]));

            Assert.Equal(3, amb.Dados("wix", "products").Count);
            var novo = NaLoja(amb, "Camiseta");
            // The stock of 12.7 is expected as the whole quantity 12 in the store.
            Assert.Equal((49.9m, 10m, 0.5m, "Acme", 12), ((decimal)novo["priceData"]["price"], (decimal)novo["costAndProfitData"]["itemCost"],
                (decimal)novo["weight"], (string)novo["brand"], (int)novo["stock"]["quantity"]));
            // Caneca had only a product row pending, yet both its price (from 5) and its stock are
            // set.
            Assert.Equal((19.5m, 4), ((decimal)NaLoja(amb, "Caneca")["priceData"]["price"], (int)NaLoja(amb, "Caneca")["stock"]["quantity"]));
            // Prato had only a stock row pending, and its price of 8 is unchanged.
            Assert.Equal((8m, 7), ((decimal)NaLoja(amb, "Prato")["priceData"]["price"], (int)NaLoja(amb, "Prato")["stock"]["quantity"]));

            Assert.Equal((string)novo["id"], (string)amb.Consultar("select RefProdutoSite from prProdutoAnuncio where IdProduto = 1").Single().RefProdutoSite);
            // Every pending row in both tables must be cleared after a full success.
            Assert.Equal(0L, (long)amb.Consultar("select (select count(*) from plSincProduto where FlagAtualizado = 0) + (select count(*) from plSincEstoque where FlagAtualizado = 0) as N").Single().N);
            Assert.Empty(amb.Consultar("select * from Cli_LogIntegracaoWix"));

            // Once nothing is pending, a second call reports zero records and no next page.
            ret = amb.Get("Wix/Produto/SincronizarProdutos");
            Assert.Equal((0, false), ((int)ret["QuantidadeRegistros"], (bool)ret["ExisteProximaPagina"]));
        }

        [Fact]
        public void ListarProdutosSite_devolve_os_produtos_da_loja()
        {
            using var amb = Iniciar();
            amb.Carregar("wix", "products", new object[]
            {
                new { id = "wix-1", name = "Caneca", productType = "physical", priceData = new { price = 5 } },
                new { id = "wix-2", name = "Prato", productType = "physical", priceData = new { price = 8 } }
            });

            var ret = amb.Get("Wix/Produto/ListarProdutosSite");

            Assert.Equal((true, 2, false), ((bool)ret["Sucesso"], (int)ret["QuantidadeRegistros"], (bool)ret["ExisteProximaPagina"]));
            // MensagemRetorno carries the store's product listing as JSON text.
            var loja = JsonNode.Parse((string)ret["MensagemRetorno"]);
            Assert.Equal(new[] { "Caneca", "Prato" }, loja["products"].AsArray().Select(p => (string)p["name"]));
            Assert.Equal(2, (int)loja["totalResults"]);
        }

        [Fact]
        public void Produto_recusado_pela_loja_ou_sem_preco_fica_no_log_e_pendente()
        {
            using var amb = Iniciar();
            amb.Carregar("wix", "products", new[] { new { id = "wix-5", name = "Prato", productType = "physical", priceData = new { price = 8 } } });
            // An 81-character title is refused by the store, with an error that mentions
            // product.name.
            Produto(amb, 4, new string('X', 81), null, 10, 1);
            // Without a price row, the update of an existing store product fails at the price
            // step.
            Produto(amb, 5, "Prato", "wix-5", null, 3);
            Pendente(amb, "plSincProduto", 4);
            Pendente(amb, "plSincProduto", 5);

            var ret = amb.Get("Wix/Produto/SincronizarProdutos");

            Assert.Equal((false, 2, 0, false), ((bool)ret["Sucesso"], (int)ret["QuantidadeRegistros"], (int)ret["TotalAtualizados"], (bool)ret["ExisteProximaPagina"]));
            var log = amb.Consultar("select IdOrigem, MensagemErro, FlagSucesso, TipoIntegracao from Cli_LogIntegracaoWix order by IdOrigem");
            Assert.Equal(new[] { "4", "5" }, log.Select(l => (string)l.IdOrigem));
            Assert.StartsWith("Erro ao incluir Produto no site:", (string)log[0].MensagemErro);
            Assert.Contains("product.name", (string)log[0].MensagemErro);
            Assert.StartsWith("Erro ao atualizar Preço do Produto no site:", (string)log[1].MensagemErro);
            // Both failures are logged with FlagSucesso false and TipoIntegracao 1.
            Assert.All(log, l => Assert.Equal((false, 1L), ((bool)l.FlagSucesso, (long)l.TipoIntegracao)));
            Assert.Equal(2L, (long)amb.Consultar("select count(*) as N from plSincProduto where FlagAtualizado = 0").Single().N);
            // A refused creation writes no store id back, so product 4 stays marked as new.
            Assert.Null(amb.Consultar("select RefProdutoSite from prProdutoAnuncio where IdProduto = 4").Single().RefProdutoSite);
            // The failed update leaves the store's price at 8.
            Assert.Equal(8m, (decimal)amb.Dados("wix", "products").Single()["priceData"]["price"]);
        }
    }
}
