/*
 * Exercises the store-integration jobs end to end against a fresh environment per test. Each test
 * seeds the ERP database with SQL and loads stub collections for the store and the ERP web API. It
 * then calls one HTTP endpoint and asserts on the returned JSON and on what ended up in the stubs
 * and the database. Iniciar, ProdutosErp, Produto, Pedido and Cliente only build seed data, and
 * tests share nothing except the static access key that Iniciar clears. The paged endpoints report
 * QuantidadeRegistros, ExisteProximaPagina, CodigosAtualizados and MensagemErro, and some tests
 * call them twice to reach the empty last page.
 */
using System.Text.Json.Nodes;
using Portal.TrayEcommerce.Helpers;

namespace IntegracaoB2B.Tests
{
    /// <summary>Os jobs do modo TrayEcommerce (Portal.TrayEcommerce) sobre o banco do ERP, a loja (/tray) e a web API do ERP (/erp).</summary>
    [Collection("Api")]
    public class TrayEcommerceTests
    {
        /// <summary>As chaves da configuração (stubs/appsettings/TrayEcommerce.json) que a loja aceita.</summary>
        private static readonly object[] Consumidores = { new { consumer_key = "chave-consumidor-tray", consumer_secret = "segredo-consumidor-tray", code = "codigo-loja-tray", store_id = "1" } };

        /// <summary>A API num processo novo: sem a chave de acesso que a loja de um teste anterior emitiu.</summary>
        private static Ambiente Iniciar(string modo = "TrayEcommerce", bool comChave = true, Action<JsonObject> ajustar = null)
        {
            // The key is a static field, so it outlives a single test; clearing it here is what
            // lets the refusal in the authentication test happen.
            Utils.ChaveAcessoAtual = null;
            var amb = new Ambiente(modo, ajustar);
            // With comChave false the store knows no consumer, so authentication fails until a
            // test loads Consumidores itself.
            if (comChave)
                amb.Carregar("tray", "consumidores", Consumidores);
            return amb;
        }

        /// <summary>
        /// Seeds company 1, brand ACME and products 10, 11 and 12, each with one active listing on
        /// platform 1. Product 10's listing has no store reference, while 11 and 12 point to store
        /// ids 7 and 8. The ERP values compared later are 10 → price 12.5, cost 5, stock 8; 11 →
        /// 3.2, 1.1, 4; 12 → 2, 1, 5.
        /// </summary>
        private static void ProdutosErp(Ambiente amb)
        {
            amb.Executar(@"insert into tbEmpresa(IdEmpresa, IdEmpresaEstoque, IdGrupoPreco) values(1, 1, 1);
                insert into prMarca(IdMarca, Descricao) values(1, 'ACME');
                insert into prProduto(IdProduto, NumFabricante, IdUnidadeVenda, PesoLiquido, PesoBruto, IdMarca, Altura, Largura, Comprimento)
                  values(10, 'F-10', 'UN', 0.5, 0.6, 1, 0.1, 0.2, 0.3), (11, 'F-11', 'UN', 1, 1.2, 1, 0.1, 0.1, 0.1), (12, 'F-12', 'UN', 1, 1, 1, 0.1, 0.1, 0.1);
                insert into prProdutoAnuncio(IdProdutoAnuncio, IdProduto, IdPlataforma, Titulo, Observacao, Descricao, PalavrasChave, RefProdutoSite, FlagAtivo)
                  values(1, 10, 1, 'Caneta Azul', 'Caneta esferográfica', '', 'caneta', null, 1), (2, 11, 1, 'Lápis Preto', 'Lápis nº 2', '', '', '7', 1),
                        (3, 12, 1, 'Borracha', '', '', '', '8', 1);
                insert into prPrecoProduto(IdProduto, IdGrupoPreco, FlagPrincipal, PrecoVenda1, ValorCustoLiquido) values(10, 1, 1, 12.5, 5), (11, 1, 1, 3.2, 1.1), (12, 1, 1, 2, 1);
                insert into ceEstoqueProduto(IdProduto, IdEmpresaEstoque, QuantEstoque, ValorCustoMed, ValorCustoUlt) values(10, 1, 8, 5, 5), (11, 1, 4, 1, 1), (12, 1, 5, 1, 1);");
        }

        /// <summary>
        /// Every field is a string, stock included, and referencia carries the ERP product id.
        /// </summary>
        private static object Produto(string id, string referencia, string preco, string custo, string estoque) =>
            new { id, reference = referencia, name = "Produto " + id, price = preco, cost_price = custo, stock = estoque };

        [Fact]
        public void Autenticar_guarda_a_chave_e_recusa_chave_desconhecida()
        {
            using var amb = Iniciar(comChave: false);
            // First attempt without any loaded consumer, expected to fail with HTTP 400 and the
            // invalid-key message.
            var recusa = amb.Api.GetAsync("TrayEcommerce/ChaveAcesso/Autenticar").Result;
            Assert.Equal(400, (int)recusa.StatusCode);
            Assert.Contains("Chave de acesso inválida", recusa.Content.ReadAsStringAsync().Result);

            amb.Carregar("tray", "consumidores", Consumidores);
            // After loading the keys, the same endpoint succeeds and keeps the issued key for the
            // calls that follow.
            Assert.Equal("Autenticado com sucesso", amb.Api.GetStringAsync("TrayEcommerce/ChaveAcesso/Autenticar").Result);
            // A chamada seguinte usa a chave guardada: a loja não emite outra.
            Assert.Empty(amb.Get("TrayEcommerce/Entidade/IntegrarEntidade")["CodigosAtualizados"].AsArray());
            Assert.Single(amb.Dados("tray", "tokens"));
        }

        [Fact]
        public void IntegrarProduto_OrigemTray_atualiza_na_loja_o_que_difere_do_erp()
        {
            // In this mode the job pages through the store's products and pushes the ERP values
            // back onto them.
            using var amb = Iniciar("TrayEcommerceOrigemTray");
            ProdutosErp(amb);
            // One store product per case: 7 (ref 11) differs in price and stock, 8 (ref 12)
            // already matches, 9 (ref 10) differs in everything, 20 has no reference and 21
            // references an ERP product that doesn't exist.
            amb.Carregar("tray", "produtos", new[]
            {
                Produto("7", "11", "3.00", "1.10", "0"), Produto("8", "12", "2.00", "1.00", "5"), Produto("9", "10", "1.00", "0", "0"),
                Produto("20", "", "1.00", "1.00", "1"), Produto("21", "999", "1.00", "1.00", "1")
            });

            var pagina = amb.Get("TrayEcommerce/Produto/IntegrarProduto/1");
            Assert.Equal(5, (int)pagina["QuantidadeRegistros"]);
            // Page 1 holds all five records yet still reports a next page; only the empty page 2
            // ends the run.
            Assert.True((bool)pagina["ExisteProximaPagina"]);
            // Codes are ERP ids in store order: store 7 → 11, then store 9 → 10. Store 8 is left
            // out because nothing differs.
            Assert.Equal(new[] { "11", "10" }, pagina["CodigosAtualizados"].AsArray().Select(c => (string)c));
            var loja = amb.Dados("tray", "produtos");
            // Store 7 receives ERP 11's values: price 3.2 formatted as "3.20", cost "1.10" and
            // stock 4.
            Assert.Equal(("3.20", "1.10", "4"), ((string)loja[0]["price"], (string)loja[0]["cost_price"], loja[0]["stock"].ToString()));
            Assert.Equal(("2.00", "5"), ((string)loja[1]["price"], loja[1]["stock"].ToString()));
            // Store 9 had cost "0" and receives ERP 10's cost 5 as "5.00".
            Assert.Equal(("12.50", "5.00", "8"), ((string)loja[2]["price"], (string)loja[2]["cost_price"], loja[2]["stock"].ToString()));
            var logs = amb.Consultar("select IdRegistroTray, Mensagem from Cli_IntegracaoTray where TipoIntegracao = 'Produto' order by IdRegistro");
            // The log is keyed by store id and gets a row for each updated product and for both
            // unmatched ones; the matching product 8 leaves none.
            Assert.Equal(new[] { "7", "9", "20", "21" }, logs.Select(l => (string)l.IdRegistroTray));
            // The last row, for store 21, says that reference 999 was not found.
            Assert.Contains("não foi encontrado", (string)logs[3].Mensagem);

            var fim = amb.Get("TrayEcommerce/Produto/IntegrarProduto/2");
            Assert.Equal((0, false), ((int)fim["QuantidadeRegistros"], (bool)fim["ExisteProximaPagina"]));
        }

        [Theory]
        [InlineData("OrigemWeb")]
        [InlineData("Acelerado")]
        public void SincronizarProdutos_cria_ou_atualiza_na_loja_os_pendentes(string modoFuncionamento)
        {
            // The same expectations run under both ModoFuncionamento values, set in the
            // configuration before the API starts.
            using var amb = Iniciar(ajustar: c => c["ModoFuncionamento"] = modoFuncionamento);
            ProdutosErp(amb);
            // Products 10 and 11 are pending in the product queue, and 11 also in the stock queue.
            // Product 10 gets two images, the first one marked main.
            amb.Executar(@"insert into plSincProduto(IdProduto, IdPlataforma, DataCriacao, FlagAtualizado) values(10, 1, '2026-01-05 10:00:00.250', 0), (11, 1, '2026-01-05 10:00:00', 0);
                insert into plSincEstoque(IdProduto, IdEmpresaEstoque, IdPlataforma, DataCriacao, FlagAtualizado) values(11, 1, 1, '2026-01-05 11:00:00', 0);
                insert into tbImagem(IdImagem, RefTipoOrigem, RefIdOrigem, FlagPrincipal, NomeArquivo)
                  values(1, 1, 10, 1, 'http://img.example/caneta.jpg'), (2, 1, 10, 0, 'http://img.example/caneta-2.jpg');");
            // Only ERP 11 exists in the store, as id 7, so 11 is updated and 10 has to be created.
            amb.Carregar("tray", "produtos", new[] { Produto("7", "11", "3.00", "1.00", "0") });

            var ret = amb.Get("TrayEcommerce/Produto/SincronizarProdutos");
            Assert.Equal(new[] { "10", "11" }, ret["CodigosAtualizados"].AsArray().Select(c => (string)c));
            Assert.True((bool)ret["ExisteProximaPagina"]);
            var loja = amb.Dados("tray", "produtos");
            // The update also rewrites the name from the listing title with its accent removed
            // ('Lápis Preto' → "Lapis Preto").
            Assert.Equal(("3.20", "4", "Lapis Preto"), ((string)loja[0]["price"], loja[0]["stock"].ToString(), (string)loja[0]["name"]));
            var novo = loja[1];
            // The created product is appended after the existing one and takes reference, title,
            // price, brand, manufacturer number and stock from the ERP.
            Assert.Equal(("10", "Caneta Azul", "12.50", "ACME", "F-10", "8"),
                ((string)novo["reference"], (string)novo["name"], (string)novo["price"], (string)novo["brand"], (string)novo["model"], novo["stock"].ToString()));
            Assert.Equal(2, novo["ProductImage"].AsArray().Count);
            // The id the store assigns is written back into the listing's RefProdutoSite, so a
            // later run updates the product instead of creating it again.
            Assert.Equal(novo["id"].ToString(), (string)amb.Consultar("select RefProdutoSite from prProdutoAnuncio where IdProduto = 10")[0].RefProdutoSite);
            // Both queues are cleared, the stock row included.
            Assert.Empty(amb.Consultar("select * from plSincProduto where FlagAtualizado = 0 union all select IdProduto, IdPlataforma, DataCriacao, FlagAtualizado from plSincEstoque where FlagAtualizado = 0"));

            // A second call finds nothing pending: zero records and no next page.
            var nada = amb.Get("TrayEcommerce/Produto/SincronizarProdutos");
            Assert.Equal((0, false), ((int)nada["QuantidadeRegistros"], (bool)nada["ExisteProximaPagina"]));
        }

        [Fact]
        public void IntegrarEntidade_inclui_os_clientes_novos_da_loja()
        {
            using var amb = Iniciar();
            // Cities are stored uppercase without accents, sequence 'C' stands at 41, and the
            // default contributor type is 9. C000007 already holds Carla's CPF digits.
            amb.Executar(@"insert into tbCidade(IdCidade, Nome, IdEstado) values(100, 'SAO PAULO', 'SP'), (101, 'CAMPINAS', 'SP');
                insert into tbTipoEntidade(IdTipoEntidade, SequenciaAtual) values('C', 41);
                insert into ftConfiguracao(IdEmpresa, IdTipoContribuintePadrao) values(1, 9);
                insert into tbEntidade(IdEntidade, IdTipoEntidade, RazaoSocial, TipoPessoa, NumCNPJ) values('C000007', 'C', 'CARLA', 'Fisica', '11122233344');");
            // Type "0" is a person with cpf and type "1" a company with cnpj and company_name.
            // Carla's formatted CPF matches C000007 once the punctuation is removed.
            amb.Carregar("tray", "clientes", new object[]
            {
                new { id = "1", type = "0", name = "Ana Souza", cpf = "123.456.789-01", address = "Rua A", city = "São Paulo", state = "SP" },
                new { id = "2", type = "1", name = "Bruno", company_name = "Papelaria Lima Ltda", cnpj = "12.345.678/0001-90", city = "Campinas", state = "SP" },
                new { id = "3", type = "0", name = "Carla", cpf = "111.222.333-44", city = "Campinas", state = "SP" }
            });
            // Both addresses belong to Ana; the test checks the type "0" one as her billing
            // address.
            amb.Carregar("tray", "enderecos", new[]
            {
                new { id = "50", customer_id = "1", type = "0", address = "Av Brasil", city = "Campinas", state = "SP" },
                new { id = "51", customer_id = "1", type = "1", address = "Rua Entrega", city = "São Paulo", state = "SP" }
            });

            var ret = amb.Get("TrayEcommerce/Entidade/IntegrarEntidade");
            // All three customers are reported, Carla included, although she adds no row.
            Assert.Equal(new[] { "1", "2", "3" }, ret["CodigosAtualizados"].AsArray().Select(c => (string)c));
            var ent = amb.Consultar("select * from tbEntidade order by IdEntidade");
            // New ids continue the sequence: 41 + 1 = 42 for Ana and 43 for Bruno, while Carla
            // keeps C000007.
            Assert.Equal(new[] { "C000007", "C000042", "C000043" }, ent.Select(e => (string)e.IdEntidade));
            // For Ana: CPF digits only, Fisica, and 'São Paulo' matched to city 100 despite the
            // accent. Billing is Av Brasil in Campinas (101), and contributor type 9 comes from
            // ftConfiguracao.
            Assert.Equal("12345678901 Fisica 100 Av Brasil 101 9", $"{ent[1].NumCNPJ} {ent[1].TipoPessoa} {ent[1].IdCidade} {ent[1].LogradouroCob} {ent[1].IdCidadeCob} {ent[1].IdTipoContribuinte}");
            // For Bruno: CNPJ digits only, corporate name taken from company_name rather than
            // name, Juridica, and Campinas (101).
            Assert.Equal("12345678000190 Papelaria Lima Ltda Juridica 101", $"{ent[2].NumCNPJ} {ent[2].RazaoSocial} {ent[2].TipoPessoa} {ent[2].IdCidade}");
        }

        /// <summary>
        /// Every order has the same fixed totals and notes, and each item is wrapped in an object
        /// of its own under ProductsSold.
        /// </summary>
        private static object Pedido(string id, string status, object cliente, params object[] itens) => new
        {
            id, status, status_id = "1", shipment_value = "10.00", partial_total = "28.20", discount = "0.00", taxes = "0.00", total = "38.20",
            total_comission = "0.00", discount_coupon = "0.00", store_note = "Entregar à tarde", customer_note = "Obrigado", Coupon = (object)null,
            Customer = cliente, ProductsSold = itens.Select(i => new { ProductsSold = i }).ToArray()
        };

        /// <summary>
        /// Only one of cpf or cnpj is meant to be filled; nome serves as both name and
        /// company_name.
        /// </summary>
        private static object Cliente(string type, string cpf, string cnpj, string nome) => new
        {
            type, cpf, cnpj, name = nome, company_name = nome, state_inscription = "", address = "Rua A", number = "1", complement = "", neighborhood = "Centro",
            city = "São Paulo", state = "SP", zip_code = "01310-100", phone = "1133334444", cellphone = "", email = "cliente@exemplo.com"
        };

        [Fact]
        public void SincronizarPedidos_gera_no_erp_os_pedidos_novos_da_loja()
        {
            using var amb = Iniciar();
            // C000007 holds Carla's CPF, store product 7 is listed as ERP 11, and store order 103
            // is already integrated as ERP order 900.
            amb.Executar(@"insert into tbEntidade(IdEntidade, IdTipoEntidade, RazaoSocial, TipoPessoa, NumCNPJ) values('C000007', 'C', 'CARLA', 'Fisica', '11122233344');
                insert into prProdutoAnuncio(IdProdutoAnuncio, IdProduto, IdPlataforma, Titulo, RefProdutoSite, FlagAtivo) values(2, 11, 1, 'Lápis', '7', 1);
                insert into Cli_TrayIntegracaoPedido(IdPlataforma, IdPedidoOrigem, IdPedidoGerado) values(1, '103', 900);");
            // INTEGRADO is the status processed orders receive in the store.
            amb.Carregar("tray", "status", new[] { new { id = "4", status = "INTEGRADO" } });
            // An item with an empty reference can only be resolved through its store product_id
            // and the listing.
            var item = (string refe, string idLoja) => new { product_id = idLoja, reference = refe, quantity = "2", price = "12.50" };
            // One order per case: 101 is an existing customer with one referenced item and one
            // lookup item, 102 a new company customer, 103 already integrated, 104 an item that
            // resolves to nothing, and 105 a customer with no document.
            amb.Carregar("tray", "pedidos", new[]
            {
                Pedido("101", "A ENVIAR", Cliente("0", "111.222.333-44", "", "Carla"), item("10", "30"), item("", "7")),
                Pedido("102", "PAGO", Cliente("1", "", "12.345.678/0001-90", "Papelaria Lima"), item("11", "7")),
                Pedido("103", "A ENVIAR", Cliente("0", "111.222.333-44", "", "Carla"), item("10", "30")),
                Pedido("104", "A ENVIAR", Cliente("0", "111.222.333-44", "", "Carla"), item("", "999")),
                Pedido("105", "PAGO", Cliente("0", "", "", "Sem Documento"), item("10", "30"))
            });

            var ret = amb.Get("TrayEcommerce/Pedido/SincronizarPedidos");
            // All five are counted, though only two ERP orders are generated.
            Assert.Equal(5, (int)ret["QuantidadeRegistros"]);
            // Codes are the ids of the generated ERP orders, not the store ids.
            Assert.Equal(new[] { "1", "2" }, ret["CodigosAtualizados"].AsArray().Select(c => (string)c));
            // The errors of 104 and 105 are gathered into one MensagemErro instead of stopping the
            // run.
            Assert.Contains("não encontrar referência dos itens", (string)ret["MensagemErro"]);
            Assert.Contains("CPF/CNPJ da entidade não informado", (string)ret["MensagemErro"]);
            var erp = amb.Dados("erp", "pedidos");
            Assert.Equal(2, erp.Count);
            // Order 101 goes to C000007, found by CPF. Its unreferenced item became ERP 11 through
            // store id 7.
            Assert.Equal(("101", "C000007", 10, 11), ((string)erp[0]["NumPedCliente"], (string)erp[0]["IdEntidade"], (int)erp[0]["Itens"][0]["IdProduto"], (int)erp[0]["Itens"][1]["IdProduto"]));
            // For 102 the customer travels with the order, its CNPJ reduced to digits.
            Assert.Equal(("12345678000190", 1, 2), ((string)erp[1]["Entidade"]["CPF_CNPJ"], (int)erp[1]["IdVendedorInterno"], (int)erp[1]["IdVendedorExterno"]));
            var integrados = amb.Consultar("select IdRegistro, IdPedidoOrigem, IdPedidoGerado from Cli_TrayIntegracaoPedido order by IdRegistro");
            // The pre-existing 103:900 stays first, and 101 and 102 are appended with ERP ids 1
            // and 2.
            Assert.Equal(new[] { "103:900", "101:1", "102:2" }, integrados.Select(i => $"{i.IdPedidoOrigem}:{i.IdPedidoGerado}"));
            // The item rows of the record for 101 keep each line's ERP product, 10 then 11.
            Assert.Equal(new[] { 10, 11 }, amb.Consultar("select IdProdutoIXVINIA from Cli_TrayIntegracaoPedidoItem where IdRegistroPedido = @Id order by IdRegistroItem",
                new { Id = (int)integrados[1].IdRegistro }).Select(i => (int)i.IdProdutoIXVINIA));
            var loja = amb.Dados("tray", "pedidos");
            // 101, 102 and the already integrated 103 become INTEGRADO, while the failed 104 and
            // 105 keep their status.
            Assert.Equal(new[] { "INTEGRADO", "INTEGRADO", "INTEGRADO", "A ENVIAR", "PAGO" }, loja.Select(p => (string)p["status"]));
            // The customer note gets the entity and the ERP order appended: "Obrigado" + " -
            // C000007" + " - Pedido IXVINIA 1".
            Assert.Equal("Obrigado - C000007 - Pedido IXVINIA 1", (string)loja[0]["customer_note"]);
            // The failure of 105 is also logged under its store id.
            Assert.Contains("CPF/CNPJ", (string)amb.Consultar("select Mensagem from Cli_IntegracaoTray where IdRegistroTray = '105'")[0].Mensagem);
        }

        [Fact]
        public void SincronizarNotas_envia_as_notas_dos_pedidos_da_loja()
        {
            using var amb = Iniciar();
            // Two integrated orders (201 → 501, 202 → 502), each with one item and one invoice.
            // The tax rows are crossed, so item 701 on invoice 9001 carries CFOP '5.102' and item
            // 702 carries '6.108'.
            amb.Executar(@"insert into Cli_TrayIntegracaoPedido(IdPlataforma, IdPedidoOrigem, IdPedidoGerado) values(1, '201', 501), (1, '202', 502);
                insert into Cli_TrayIntegracaoPedidoItem(IdRegistroPedido, IdProdutoIXVINIA, IdProdutoSite) values(1, 10, '30'), (2, 11, '7');
                insert into ftPedido(IdPedido, IdEntidade, IdEmpresa) values(501, 'C000007', 1), (502, 'C000007', 1);
                insert into ftPedidoItem(IdPedidoItem, IdPedido, IdProduto) values(601, 501, 10), (602, 502, 11);
                insert into fiNotaFiscal(IdNotaFiscal, IdEmpresa, NumeroDocumento, Serie, DataEmissao, ValorTotalNota, NFeChaveAcesso, ValorProdutos)
                  values(9001, 1, 1234, '1', '2026-02-01', 35, '3526-1234', 25), (9002, 1, 1235, '1', '2026-02-02', 3.2, '3526-1235', 3.2);
                insert into fiNotaFiscalEletronica(IdNotaFiscal, NFeXML) values(9001, @Xml), (9002, '<nfeProc/>');
                insert into fiNotaFiscalPedido(IdNotaFiscal, IdPedido) values(9001, 501), (9002, 502);
                insert into fiNotaFiscalItem(IdNotaFiscalItem, IdNotaFiscal, IdProduto, IdPedidoItem) values(701, 9001, 10, 601), (702, 9002, 11, 602);
                insert into fiNotaFiscalItemImposto(IdNotaFiscalItemImposto, IdNotaFiscalItem, IdCFOP) values(701, 702, '6.108'), (702, 701, '5.102');
                insert into plSincNotaFiscal(IdNotaFiscal, IdPlataforma, DataCriacao, FlagAtualizado) values(9001, 1, '2026-02-01 10:00:00', 0), (9002, 1, '2026-02-02 10:00:00', 0);",
                new { Xml = "<nfeProc versao=\"4.00\">\n<infCpl>Pedido 201\\2026</infCpl></nfeProc>" });
            // The store knows both orders and already has the invoice of 202, with the same key as
            // 9002.
            amb.Carregar("tray", "pedidos", new[] { new { id = "201" }, new { id = "202" } });
            amb.Carregar("tray", "notas", new[] { new { order_id = "202", issue_date = "2026-02-02", number = "1235", serie = "1", value = "3.20", key = "3526-1235" } });

            Assert.Equal("", (string)amb.Get("TrayEcommerce/Pedido/SincronizarNotas")["MensagemErro"]);
            var notas = amb.Dados("tray", "notas");
            // Only 201's invoice is added; 202's isn't sent again.
            Assert.Equal(2, notas.Count);
            // The XML sent for 9001 loses its line break and has its double quotes turned into
            // single ones, while the backslash stays. CFOP '5.102' is sent as "5102" with store
            // product 30 recorded for ERP 10, and value 35 becomes "35.00".
            Assert.Equal(("201", "2026-02-01", "1234", "35.00", "<nfeProc versao='4.00'><infCpl>Pedido 201\\2026</infCpl></nfeProc>", "30", "5102"),
                ((string)notas[1]["order_id"], (string)notas[1]["issue_date"], (string)notas[1]["number"], (string)notas[1]["value"], (string)notas[1]["xml_danfe"],
                 (string)notas[1]["ProdutoCfop"][0]["product_id"], (string)notas[1]["ProdutoCfop"][0]["cfop"]));
            // Both queue rows are cleared, 9002's included, though nothing was sent for it.
            Assert.Empty(amb.Consultar("select * from plSincNotaFiscal where FlagAtualizado = 0"));
            // Each integrated order records its invoice id and company as control fields.
            Assert.Equal(new[] { "9001:1", "9002:1" }, amb.Consultar("select CodControle, EmpresaControle from Cli_TrayIntegracaoPedido order by IdRegistro").Select(p => $"{p.CodControle}:{p.EmpresaControle}"));
        }

        [Fact]
        public void ObterToken_devolve_o_token_da_web_api_do_erp_com_o_usuario_da_configuracao()
        {
            // Overrides the ERP web API user in the configuration.
            using var amb = Iniciar(ajustar: c => c["UsuarioApiIxvinia"] = "integracao_loja_2");
            // Position 1 of CodigosAtualizados carries the token prefixed with "Token=".
            var codigos = amb.Get("TrayEcommerce/Pedido/ObterToken")["CodigosAtualizados"].AsArray();
            var token = amb.Dados("erp", "tokens").Single();
            // The token is the one the ERP stub issued, and it was requested for the configured
            // user.
            Assert.Equal(("Token=" + (string)token["access_token"], "integracao_loja_2"), ((string)codigos[1], (string)token["username"]));
        }
    }
}
