/*
 * Runs the LanriZo jobs end to end through the API. Each test builds a fresh Ambiente with one
 * platform access and integrations 1 and 2 seeded, fills ERP tables with SQL, and calls a route
 * with Get. It then checks the returned counters, the documents the lanrizo and erp collections
 * received, and the flags and logs left in the database. Work reaches each job through plSinc*
 * queue rows with FlagAtualizado 0. A second call after fixing the data shows which rows stay
 * pending.
 */
using System.Text.Json.Nodes;

namespace IntegracaoB2B.Tests
{
    [Collection("Api")]
    public class LanriZoTests
    {
        /// <summary>
        /// Lets the JSON literals use single quotes by swapping every ' for " before parsing, so a
        /// value here can never hold a real apostrophe.
        /// </summary>
        static JsonNode J(string json) => JsonNode.Parse(json.Replace('\'', '"'));

        /// <summary>
        /// ajustar is handed to Ambiente to change the configuration, as the ProcessarPedidos test
        /// does. The two integrations seeded here matter because the price, stock and note jobs
        /// work per integration.
        /// </summary>
        static Ambiente Novo(Action<JsonObject> ajustar = null)
        {
            var amb = new Ambiente("LanriZo", ajustar);
            amb.Carregar("lanrizo", "acessos", J("[{'email':'integracao@loja.example','senha':'senha-lanrizo','token':'token-lanrizo'}]"));
            amb.Carregar("lanrizo", "integracoes", J("[{'integracao_id':1,'descricao_plataforma':'Loja A','plataforma_id':10,'plataforma':'A'}," +
                                                     "{'integracao_id':2,'descricao_plataforma':'Loja B','plataforma_id':20,'plataforma':'B'}]"));
            return amb;
        }

        /// <summary>
        /// ERP catalog fixture. Empresa 1 takes stock from empresa estoque 1 and prices from grupo
        /// 1. Product 1 has an empty ad title and no RefProdutoSite, product 2 already has
        /// RefProdutoSite '2', and product 3 has no NCM classification. Group 2 sits under group 1,
        /// and product 1 also has 50 units in empresa estoque 2, which must not be sent.
        /// </summary>
        static void Produtos(Ambiente amb)
        {
            amb.Executar(@"Insert into tbEmpresa(IdEmpresa, IdEmpresaEstoque, IdGrupoPreco) values (1, 1, 1);
                Insert into prMarca(IdMarca, Descricao) values (1, 'ACME');
                Insert into prGrupo(IdGrupo, Descricao, IdGrupoPai) values (1, 'Ferramentas', null), (2, 'Manuais', 1);
                Insert into prClassificacaoNCM(IdClassificacao, CodigoNCM, CEST) values (1, '82054000', '');
                Insert into prProduto(IdProduto, IdMarca, IdGrupo, IdClassificacao, Descricao, IdUnidadeVenda, NumFabricante, Largura, Comprimento, Altura, PesoLiquido)
                     values (1, 1, 2, 1, 'CHAVE A', 'UN', 'F1', 10, 20, 5, 1.5), (2, 1, 2, 1, 'CHAVE B', 'UN', 'F2', 10, 20, 5, 2), (3, 1, 2, null, 'CHAVE C', 'UN', 'F3', 1, 1, 1, 1);
                Insert into prProdutoAnuncio(IdProdutoAnuncio, IdProduto, IdPlataforma, RefProdutoSite, Titulo) values (11, 1, 1, null, ''), (12, 2, 1, '2', 'Chave B'), (13, 3, 1, null, null);
                Insert into prPrecoProduto(IdProduto, IdGrupoPreco, FlagPrincipal, ValorCustoBruto, PrecoVenda1, PrecoVenda5) values (1, 1, 1, 5, 10, 12), (2, 1, 1, 6, 20, 22), (3, 1, 1, 7, 30, 33);
                Insert into ceEstoqueProduto(IdProduto, IdEmpresaEstoque, QuantEstoque) values (1, 1, 7), (2, 1, 3), (1, 2, 50);");
        }

        [Fact]
        public void SincronizarProdutos_envia_produtos_e_precos_e_registra_a_recusa()
        {
            using var amb = Novo();
            Produtos(amb);
            amb.Executar("Insert into plSincProduto(IdProduto, IdPlataforma, FlagAtualizado) values (1, 1, 0), (2, 1, 0), (3, 1, 0)");
            // Título com polegada, descrição com aspas tipográficas e a última imagem sem arquivo.
            amb.Executar(@"Update prProdutoAnuncio Set Titulo = 'Chave B 1/2""', Descricao = 'Chave “cromo”' where IdProdutoAnuncio = 12;
                Insert into tbImagem(RefTipoOrigem, RefIdOrigem, NomeArquivo) values (1, 2, 'b1.jpg'), (1, 2, '')");

            // Three queue rows are read but only two are sent, because product 3 has no NCM.
            // ExisteProximaPagina stays true while a page still finds rows.
            var r = amb.Get("LanriZo/Produto/SincronizarProdutos");
            Assert.Equal((3, 2, true), ((int)r["QuantidadeRegistros"], (int)r["TotalAtualizados"], (bool)r["ExisteProximaPagina"]));
            var produtos = amb.Dados("lanrizo", "produtos");
            Assert.Equal(new[] { "1", "2" }, produtos.Select(p => (string)p["SKU"]));
            // Product 1's empty ad title falls back to the product Descricao. Categoria joins
            // parent and child groups with " > ". Preco is PrecoVenda1 with two decimals, and
            // Estoque 7 comes only from empresa estoque 1, not the 50 in empresa estoque 2.
            Assert.Equal(("CHAVE A", "Ferramentas > Manuais", "10.00", "7"), ((string)produtos[0]["Titulo"], (string)produtos[0]["Categoria"], (string)produtos[0]["Preco"], (string)produtos[0]["Estoque"]));
            // The inch mark survives in the title, the typographic quotes become straight ones,
            // and the image with an empty file name is dropped, leaving a single url.
            Assert.Equal(("Chave B 1/2\"", "Chave \"cromo\"", "b1.jpg"), ((string)produtos[1]["Titulo"], (string)produtos[1]["Descricao"], (string)produtos[1]["Imagens"].AsArray().Single()["url"]));
            // Só o produto que já tinha RefProdutoSite leva o preço aos marketplaces (1 = PrecoVenda1, 2 = PrecoVenda5).
            Assert.Equal(new[] { "1:2:20.00", "2:2:22.00" }, amb.Dados("lanrizo", "precos").Select(p => $"{p["integracao_id"]}:{p["SKU"]}:{p["Preco"]}"));
            // After the send, product 1's ad holds RefProdutoSite "1". A missing RefProdutoSite is
            // what kept it out of the price push above.
            Assert.Equal("1", amb.Consultar("Select RefProdutoSite from prProdutoAnuncio where IdProdutoAnuncio = 11")[0].RefProdutoSite);
            Assert.Equal(new[] { 1, 2 }, amb.Consultar("Select IdProduto from plSincProduto where FlagAtualizado = 1 order by IdProduto").Select(x => (int)x.IdProduto));
            // The rejected product leaves exactly one log row, with TipoIntegracao 0, its own id
            // as IdRegistroEnviado and an NCM message. Its queue row stays at FlagAtualizado 0.
            var log = amb.Consultar("Select * from Cli_LogIntegracaoLanriZo").Single();
            Assert.Equal((0, "3"), ((int)log.TipoIntegracao, (string)log.IdRegistroEnviado));
            Assert.Contains("NCM", (string)log.MensagemErro);

            // Once product 3 has a classification, the next call sends only that product. The call
            // after that finds an empty queue and returns 0 rows with ExisteProximaPagina false,
            // which is what ends paging.
            amb.Executar("Update prProduto Set IdClassificacao = 1 where IdProduto = 3");
            Assert.Equal(1, (int)amb.Get("LanriZo/Produto/SincronizarProdutos")["TotalAtualizados"]);
            r = amb.Get("LanriZo/Produto/SincronizarProdutos");
            Assert.Equal((0, false), ((int)r["QuantidadeRegistros"], (bool)r["ExisteProximaPagina"]));
        }

        [Fact]
        public void SincronizarEstoque_envia_o_estoque_a_cada_integracao()
        {
            using var amb = Novo();
            Produtos(amb);
            amb.Carregar("lanrizo", "produtos", J("[{'SKU':'1'},{'SKU':'2'}]"));
            // One queue row belongs to empresa estoque 2. Only the two rows matching empresa 1's
            // IdEmpresaEstoque are processed, giving counters of 2 and 2.
            amb.Executar("Insert into plSincEstoque(IdProduto, IdPlataforma, IdEmpresaEstoque, FlagAtualizado) values (1, 1, 1, 0), (2, 1, 1, 0), (1, 1, 2, 0)");

            var r = amb.Get("LanriZo/Produto/SincronizarEstoque");
            Assert.Equal((2, 2, true), ((int)r["QuantidadeRegistros"], (int)r["TotalAtualizados"], (bool)r["Sucesso"]));
            // Each of the two integrations receives both SKUs, so there are four entries. They are
            // sorted because the send order is not asserted. The quantities 7 and 3 are empresa
            // estoque 1's.
            Assert.Equal(new[] { "1:1:7", "1:2:3", "2:1:7", "2:2:3" },
                amb.Dados("lanrizo", "estoque").Select(e => $"{e["integracao_id"]}:{e["SKU"]}:{e["Estoque"]}").OrderBy(x => x));
            // Flagged rows become "empresa:produto" and unflagged rows become "empresa:0", so the
            // result shows that the empresa estoque 2 row stays pending.
            Assert.Equal(new[] { "1:1", "1:2", "2:0" },
                amb.Consultar("Select IdProduto, IdEmpresaEstoque, FlagAtualizado from plSincEstoque order by IdEmpresaEstoque, IdProduto")
                   .Select(x => $"{x.IdEmpresaEstoque}:{(x.FlagAtualizado ? x.IdProduto : 0)}"));
        }

        [Fact]
        public void SincronizarPedidos_cadastra_clientes_e_envia_pedidos_do_erp()
        {
            using var amb = Novo();
            // Four customers: a 14-digit CNPJ, an 11-digit CPF, one with no document, and one with
            // neither a document nor a name.
            amb.Executar(@"Insert into tbEntidade(IdEntidade, NumCNPJ, NumInscricaoEstadual, RazaoSocial) values ('C000001', '12345678000199', '123', 'ACME LTDA'), ('C000002', '12345678901', '', 'JOSE'), ('C000003', '', '', 'SEM DOC'), ('C000004', '', '', '');
                Insert into ftPedido(IdPedido, IdEmpresa, IdEntidade) values (100, 1, 'C000001'), (101, 1, 'C000002'), (102, 1, 'C000003'), (103, 1, 'C000004');
                Insert into ftPedidoItem(IdPedidoItem, IdPedido, IdProduto, QuantPedida, ValorBruto) values (1, 100, 1, 2, 10.5), (2, 100, 2, 1, 20), (3, 101, 1, 1, 10.5), (4, 102, 1, 1, 10.5), (5, 103, 1, 1, 10.5);
                Insert into plSincPedido(IdPedido, IdPlataforma, FlagAtualizado) values (100, 1, 0), (101, 1, 0), (102, 1, 0), (103, 1, 0)");

            // Four orders are read and two are sent. Sucesso is false because two customer
            // registrations failed, which also holds back their orders.
            var r = amb.Get("LanriZo/Pedido/SincronizarPedidos");
            Assert.Equal((4, 2, false), ((int)r["QuantidadeRegistros"], (int)r["TotalAtualizados"], (bool)r["Sucesso"]));
            var clientes = amb.Dados("lanrizo", "clientes");
            Assert.Equal(new[] { "12345678000199", "12345678901" }, clientes.Select(c => (string)c["documento"]));
            var pedidos = amb.Dados("lanrizo", "pedidos_erp");
            Assert.Equal(new[] { "100", "101" }, pedidos.Select(p => (string)p["codigo"]));
            // Order 100 carries the platform id returned for its customer and both items. Its
            // valor_unitario of 10.5 is formatted as "10.50".
            Assert.Equal(((int)clientes[0]["id"], 2, "10.50"), ((int)pedidos[0]["cliente"], pedidos[0]["produtos"].AsArray().Count, (string)pedidos[0]["produtos"][0]["valor_unitario"]));
            // Sent orders are logged under the order id, with the platform order number (1, 2) as
            // IdRegistroGerado. Failed customer registrations are logged under the entity code,
            // with FlagSucesso false and 0.
            var logs = amb.Consultar("Select CodOrigem, FlagSucesso, IdRegistroGerado, MensagemErro from tbLogIntegracao where TipoIntegracao = 0 order by IdLogIntegracao");
            Assert.Equal(new[] { "100:True:1", "101:True:2", "C000003:False:0", "C000004:False:0" }, logs.Select(l => $"{l.CodOrigem}:{l.FlagSucesso}:{l.IdRegistroGerado}"));
            Assert.Contains("documento", (string)logs[2].MensagemErro);
            // Os erros do cadastro de um cliente vão juntos a um só log, sem os do pedido anterior.
            Assert.Equal(logs[2].MensagemErro + ", O nome do cliente é obrigatório", logs[3].MensagemErro);

            // Com os cadastros completos, só os dois pendentes seguem, e a execução toda é um sucesso.
            amb.Executar("Update tbEntidade Set NumCNPJ = '11122233344', RazaoSocial = 'ANA' where IdEntidade = 'C000003'; Update tbEntidade Set NumCNPJ = '55566677788', RazaoSocial = 'RUI' where IdEntidade = 'C000004'");
            // After the fix, only orders 102 and 103 are still pending. pedidos_erp then ends up
            // with all four codes in sending order.
            r = amb.Get("LanriZo/Pedido/SincronizarPedidos");
            Assert.Equal((2, 2, true), ((int)r["QuantidadeRegistros"], (int)r["TotalAtualizados"], (bool)r["Sucesso"]));
            Assert.Equal(new[] { "100", "101", "102", "103" }, amb.Dados("lanrizo", "pedidos_erp").Select(p => (string)p["codigo"]));
        }

        [Fact]
        public void ProcessarPedidos_importa_os_pedidos_da_plataforma_pela_api_do_erp()
        {
            using var amb = Novo(c => c["UsuarioApiIxvinia"] = "integracao_loja");
            // O fornecedor com o documento da compradora não é o cliente do pedido.
            amb.Executar("Insert into tbEntidade(IdEntidade, IdTipoEntidade, NumCNPJ, RazaoSocial) values ('C000010', 'C', '12345678000199', 'ACME LTDA'), ('F000001', 'F', '98765432100', 'FORNECEDOR')");
            // Orders default to the current time. Order 5003 carries a much older date and is left
            // out, so six loaded orders give five processed.
            var hoje = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            // Builds one platform order as single-quoted JSON for J. The totals and both items are
            // fixed; only the id, integration, status, buyer document, first item quantity and
            // date vary.
            string Pedido(string id, int integracao, string status, string documento, string qtde, string data = null) =>
                $"{{'pedido_id':'{id}','integracao_id':{integracao},'data':'{data ?? hoje}','status':'{status}','observacoes':'','total_frete':'10.50'," +
                "'total_sem_frete':'41.00','total_desconto':'1.00','total_cupom':'0','total_acrescimo':'0','total_pedido':'50.50','plataforma':{'nome':'Loja'}," +
                "'pagamentos':[{'forma':'Pix'}],'entrega':{},'produtos':[{'sku_erp':'1','qtde':'" + qtde + "','valor_unitario':'10.50','sequencia':1,'descricao':'CHAVE A'}," +
                "{'sku_erp':'2','qtde':'1','valor_unitario':'20','sequencia':2,'descricao':'CHAVE B'}],'comprador':{'documento':'" + documento + "','rg_ie':'','nome':'Maria da Silva'," +
                "'endereco':'Rua A','numero':'10','complemento':'','bairro':'Centro','cidade':'São Paulo','uf':'sp','cep':'01001-000','fone':'','celular':'11999990000','email':'m@x.example'}}";
            // Cases: 5001's buyer document matches only a supplier, 5002's matches customer
            // C000010, 5003 is old, 7001 is cancelled, 7002 has an empty document and 7003 has
            // quantity 0.
            amb.Carregar("lanrizo", "pedidos", J("[" + string.Join(",", Pedido("5001", 1, "Aprovado", "98765432100", "1"), Pedido("5002", 1, "Aprovado", "12345678000199", "2"),
                Pedido("5003", 1, "Aprovado", "98765432100", "1", "2020-01-01 10:00:00"), Pedido("7001", 2, "Cancelado", "98765432100", "1"),
                Pedido("7002", 2, "Aprovado", "", "1"), Pedido("7003", 2, "Aprovado", "98765432100", "0")) + "]"));

            // Five orders are processed and three counted: 5001, 5002 and the cancelled 7001. 7001
            // is logged as a success with IdRegistroGerado 0 and never reaches the ERP API.
            var r = amb.Get("LanriZo/Pedido/ProcessarPedidos");
            Assert.Equal((5, 3, false), ((int)r["QuantidadeRegistros"], (int)r["TotalAtualizados"], (bool)r["Sucesso"]));
            var pedidos = amb.Dados("erp", "pedidos");
            // CodOrigem is pedido_id, "|" and integracao_id, which keeps equal platform ids from
            // different integrations apart.
            Assert.Equal(new[] { "5001|1", "5002|1" }, pedidos.Select(p => (string)p["CodOrigem"]));
            // 5001 gets a new Entidade built from the 11-digit document with TipoPessoa "F".
            // total_frete '10.50' becomes 10.5, and total_desconto becomes ValorDescProdutos 1.
            Assert.Equal(("98765432100", "F", 10.5m, 1m), ((string)pedidos[0]["Entidade"]["CPF_CNPJ"], (string)pedidos[0]["Entidade"]["TipoPessoa"], (decimal)pedidos[0]["ValorFrete"], (decimal)pedidos[0]["ValorDescProdutos"]));
            // 5002 refers to the existing customer by IdEntidade and sends no Entidade block.
            Assert.Equal(("C000010", (JsonNode)null, 2), ((string)pedidos[1]["IdEntidade"], pedidos[1]["Entidade"], pedidos[1]["Itens"].AsArray().Count));
            var logs = amb.Consultar("Select CodOrigem, FlagSucesso, IdRegistroGerado, MensagemErro from tbLogIntegracao order by CodOrigem");
            Assert.Equal(new[] { "5001|1:True:1", "5002|1:True:2", "7001|2:True:0", "7002|2:False:0", "7003|2:False:0" }, logs.Select(l => $"{l.CodOrigem}:{l.FlagSucesso}:{l.IdRegistroGerado}"));
            Assert.Contains("CPF/CNPJ", (string)logs[3].MensagemErro);
            Assert.Contains("Quantidade", (string)logs[4].MensagemErro);
            // The whole run leaves exactly one row in Cli_LogIntegracaoLanriZo, with
            // TipoIntegracao 3.
            Assert.Equal(3, (int)amb.Consultar("Select TipoIntegracao from Cli_LogIntegracaoLanriZo").Single().TipoIntegracao);
            // O token da API do ERP é pedido com o usuário da configuração.
            Assert.Equal("integracao_loja", (string)amb.Dados("erp", "tokens").Single()["username"]);

            // Os já integrados e o cancelado não voltam à API do ERP.
            Assert.Equal(2, (int)amb.Get("LanriZo/Pedido/ProcessarPedidos")["QuantidadeRegistros"]);
            // The two counted in the second run are 7002 and 7003, which fail again, so the ERP
            // still holds only two orders.
            Assert.Equal(2, amb.Dados("erp", "pedidos").Count);
        }

        [Fact]
        public void SincronizarNotas_envia_as_notas_dos_pedidos_da_plataforma()
        {
            using var amb = Novo();
            // The platform knows order 5001 on integration 1 and order 7001 on integration 2, both
            // Aprovado, so their status can change.
            amb.Carregar("lanrizo", "pedidos", J("[{'pedido_id':'5001','integracao_id':1,'status':'Aprovado'},{'pedido_id':'7001','integracao_id':2,'status':'Aprovado'}]"));
            // O pedido 100, enviado do ERP, recebeu na plataforma o id 1, o mesmo número do pedido do ERP gerado pelo 5001|1.
            amb.Executar(@"Insert into tbLogIntegracao(IdUsuario, DataIntegracao, TipoIntegracao, FlagSucesso, MensagemErro, DadosEntrada, IdRegistroGerado, CodOrigem)
                     values (0, GetDate(), 0, 1, '', '', 1, '100'), (0, GetDate(), 0, 1, '', '', 1, '5001|1'), (0, GetDate(), 0, 1, '', '', 2, '7001|2'), (0, GetDate(), 0, 1, '', '', 3, '101');
                Insert into tbEntidade(IdEntidade, NumCNPJ, NumInscricaoEstadual, RazaoSocial) values ('C000001', '1', 'ISENTO', 'MARIA'), ('T000001', '2', '', 'EXPRESSO ""SUL""');
                Insert into fiNotaFiscal(IdNotaFiscal, IdEmpresa, Serie, NumeroDocumento, Especie, DataEmissao, NFeChaveAcesso, IdEntidade, IdTransportadora, TipoMovimento)
                     values (901, 1, '1', 1001, 'NFE', '2026-03-05', '35260300000000000000550010000010011000000001', 'C000001', 'T000001', 2),
                            (902, 1, '1', 1002, 'NFE', '2026-03-06', '35260300000000000000550010000010021000000002', 'C000001', 'T000001', 2),
                            (903, 1, '1', 1003, 'NFE', '2026-03-07', '35260300000000000000550010000010031000000003', 'C000001', 'T000001', 2),
                            (904, 1, '1', 1004, 'NFE', '2026-03-07', '35260300000000000000550010000010041000000004', 'C000001', 'T000001', 2);
                Insert into fiNotaFiscalPedido(IdNotaFiscal, IdPedido) values (901, 1), (902, 2), (903, 3), (904, 4);
                Insert into fiNotaFiscalEletronica(IdNotaFiscal, NFeXML, TipoProtocolo) values (901, '<a/>', 1), (902, '<b/>', 1), (903, '<c/>', 1), (904, '<d/>', 1);
                Insert into plSincNotaFiscal(IdNotaFiscal, IdPlataforma, FlagAtualizado) values (901, 1, 0), (902, 1, 0), (903, 1, 0), (904, 1, 0)");

            // All four notes count as updated. Two are sent, while 903 and 904 are only flagged,
            // since neither maps to a log whose CodOrigem has the "pedido|integração" form.
            var r = amb.Get("LanriZo/Pedido/SincronizarNotas");
            Assert.Equal((4, 4, true), ((int)r["QuantidadeRegistros"], (int)r["TotalAtualizados"], (bool)r["Sucesso"]));
            // 903 (pedido enviado do ERP à plataforma) e 904 (sem log) não vieram da plataforma: marcadas sem envio.
            var notas = amb.Dados("lanrizo", "notas");
            // pedido_id is the part before "|" in the matching log's CodOrigem, nf is
            // NumeroDocumento, and data is written day/month/year.
            Assert.Equal(new[] { "5001:1001:05/03/2026:PGEvPg==", "7001:1002:06/03/2026:PGIvPg==" }, notas.Select(n => $"{n["pedido_id"]}:{n["nf"]}:{n["data"]}:{n["xmlNFE"]}"));
            // An IE of "ISENTO" passes through unchanged, and the carrier name keeps its double
            // quotes.
            Assert.Equal(("ISENTO", "EXPRESSO \"SUL\""), ((string)notas[0]["ie"], (string)notas[0]["transportadora"]));
            // Sending a note moves the platform order's status to Faturado.
            Assert.All(amb.Dados("lanrizo", "pedidos"), p => Assert.Equal("Faturado", (string)p["status"]));
            Assert.Equal(4, amb.Consultar("Select IdNotaFiscal from plSincNotaFiscal where FlagAtualizado = 1").Count);

            // Duas notas de pedidos que a plataforma não tem: cada log leva só a recusa da sua.
            amb.Executar(@"Insert into tbLogIntegracao(IdUsuario, DataIntegracao, TipoIntegracao, FlagSucesso, MensagemErro, DadosEntrada, IdRegistroGerado, CodOrigem)
                     values (0, GetDate(), 0, 1, '', '', 5, '8001|1'), (0, GetDate(), 0, 1, '', '', 6, '8002|1');
                Insert into fiNotaFiscal(IdNotaFiscal, IdEmpresa, Serie, NumeroDocumento, Especie, DataEmissao, NFeChaveAcesso, IdEntidade, IdTransportadora, TipoMovimento)
                     values (905, 1, '1', 1005, 'NFE', '2026-03-08', '35260300000000000000550010000010051000000005', 'C000001', 'T000001', 2),
                            (906, 1, '1', 1006, 'NFE', '2026-03-08', '35260300000000000000550010000010061000000006', 'C000001', 'T000001', 2);
                Insert into fiNotaFiscalPedido(IdNotaFiscal, IdPedido) values (905, 5), (906, 6);
                Insert into fiNotaFiscalEletronica(IdNotaFiscal, NFeXML, TipoProtocolo) values (905, '<e/>', 1), (906, '<f/>', 1);
                Insert into plSincNotaFiscal(IdNotaFiscal, IdPlataforma, FlagAtualizado) values (905, 1, 0), (906, 1, 0)");
            // Notes 905 and 906 map to orders 8001 and 8002, which the platform does not have, so
            // the counters are 2 read, 0 updated and Sucesso false. Each failure is logged with
            // TipoIntegracao 1 and its order's CodOrigem.
            r = amb.Get("LanriZo/Pedido/SincronizarNotas");
            Assert.Equal((2, 0, false), ((int)r["QuantidadeRegistros"], (int)r["TotalAtualizados"], (bool)r["Sucesso"]));
            Assert.Equal(new[] { "8001|1:Pedido 8001 não encontrado na integração 1", "8002|1:Pedido 8002 não encontrado na integração 1" },
                amb.Consultar("Select CodOrigem, MensagemErro from tbLogIntegracao where TipoIntegracao = 1 order by IdLogIntegracao").Select(l => $"{l.CodOrigem}:{l.MensagemErro}"));
        }
    }
}
