/*
 * Drives the Obdador jobs through the API. The sync routes send queued ERP rows to the platform
 * and clear the Sinc* queues. Produto/Estoque and Pedido/GerarPedido are called with a key header
 * and read or write ERP tables. Iniciar seeds the platform's unit 10 keys, company 1 and two
 * fiscal classes. Tests then insert rows, call routes, and compare rows flattened by Linhas and
 * the platform documents. Failures surface in LogIntegracaoECommerce and in rows left pending.
 */
using System.Globalization;
using System.Net;
using System.Text;
using System.Text.Json;

namespace IntegracaoB2B.Tests
{
    /// <summary>
    /// Os trabalhos do modo Obdador pela API (stubs/appsettings/Obdador.json: empresa 1, plataforma 3, unit 10).
    /// A empresa 1 usa o estoque, os custos e a lista de preço da empresa 2.
    /// </summary>
    [Collection("Api")]
    public class ObdadorTests
    {
        /// <summary>
        /// Registers three keys for unit 10. "chave-pedidos", which GerarPedido accepts, is not
        /// among them. ClassFiscais 1 has a dotted NCM and ClassFiscais 2 holds '123', which the
        /// product job rejects.
        /// </summary>
        static Ambiente Iniciar()
        {
            var amb = new Ambiente("Obdador");
            amb.Carregar("obdador", "acessos", new[] { "chave-produtos", "chave-clientes", "chave-fornecedores" }.Select(k => new { unit = "10", key = k }));
            amb.Executar("Insert into Empresas(Codigo, EmpresaEstoque, EmpresaListaPreco) values (1, 2, 2); Insert into ClassFiscais values (1, '8471.30.12'), (2, '123')");
            return amb;
        }

        /// <summary>
        /// Sends a GET when corpo is null and otherwise a POST with corpo serialized as UTF-8 JSON.
        /// The key goes under the header named by cabecalho, so a test can put a wrong key under
        /// the right header.
        /// </summary>
        static HttpResponseMessage Enviar(Ambiente amb, string rota, string cabecalho, string chave, object corpo = null)
        {
            var msg = new HttpRequestMessage(corpo == null ? HttpMethod.Get : HttpMethod.Post, rota) { Content = corpo == null ? null : new StringContent(JsonSerializer.Serialize(corpo), Encoding.UTF8, "application/json") };
            msg.Headers.Add(cabecalho, chave);
            return amb.Api.Send(msg);
        }

        /// <summary>
        /// Flattens each row to its column values joined by '|' in select order. Values use the
        /// invariant culture, so decimals keep a dot and the expected strings don't depend on the
        /// machine's locale.
        /// </summary>
        static string[] Linhas(Ambiente amb, string sql) =>
            amb.Consultar(sql).Select(l => string.Join("|", ((IDictionary<string, object>)l).Values.Select(v => Convert.ToString(v, CultureInfo.InvariantCulture)))).ToArray();

        /// <summary>
        /// Builds the order header for GerarPedido. ValorProdutos 61.81 is the total the item lines
        /// end up summing to.
        /// </summary>
        static object Pedido(string observacao, params object[] itens) => new
        {
            CodEntidade = "C0001", CodOperacao = 5, CodCondPagto = "30D", CodVendInterno = 7, CodStatusPed = 1, CodTransp = "T0001",
            CodTranspRedespacho = "", NumPedidoCliente = "PED-1", Observacao = observacao, ValorProdutos = 61.81, ValorFrete = 10, Itens = itens
        };

        [Fact]
        public void Produtos_pendentes_vao_para_a_plataforma_e_saem_da_fila()
        {
            using var amb = Iniciar();
            amb.Executar(@"Insert into Produtos(Codigo, Descricao, CodClassFiscal, DataCadastro) values (10, 'Parafuso', 1, '2024-01-02 10:00:00'), (11, 'Porca', 1, '2024-01-03'), (12, 'Sem anúncio', 1, '2024-01-04');
                Insert into ProdutosAnuncio(CodProduto, CodAnuncio, CodPlataforma, Descricao, RefComercial) values (10, 1, 3, 'Parafuso sextavado', 'Aço inox'), (11, 1, 3, '', '');
                Insert into SincProduto(CodProduto, CodPlataforma) values (10, 3), (11, 3), (12, 3);
                Insert into ListaPreco(Empresa, Codigo, FlagPrincipal) values (2, 1, 1);
                Insert into ItemListaPreco(Empresa, CodLista, CodProduto, PrecoVenda1) values (2, 1, 10, 19.9), (2, 1, 11, 5.5);
                Insert into EstoqueProduto(Empresa, CodProduto, ValorCustoMedio) values (2, 10, 12.5)");

            // Three products are queued but two are counted. Product 12 has no ad on platform 3,
            // so it is not counted, yet it still leaves the queue.
            var r = amb.Get("Obdador/Produto/SincronizarProdutos");
            Assert.Equal((2, 2, true), ((int)r["QuantidadeRegistros"], (int)r["TotalAtualizados"], (bool)r["ExisteProximaPagina"]));
            var site = amb.Dados("obdador", "produtos").Select(p => $"{p["idErp"]}|{p["id"]}|{p["nome"]}|{p["ncm"]}|{p["custo"]}|{p["precoFinal"]}|{p["observacoes"]}|{p["datahora"]}");
            // nome prefers the ad Descricao and falls back to the product's ("Porca"). The NCM
            // keeps only digits, custo is company 2's ValorCustoMedio or 0.00, and precoFinal
            // comes from company 2's principal list. observacoes is RefComercial with its accent
            // removed, and datahora carries milliseconds.
            Assert.Equal(new[] { "10|1|Parafuso sextavado|84713012|12.50|19.90|Aco inox|2024-01-02 10:00:00.000", "11|2|Porca|84713012|0.00|5.50||2024-01-03 00:00:00.000" }, site.Order());
            // The platform ids 1 and 2 are stored back as RefProdutoSite.
            Assert.Equal(new[] { "10|1", "11|2" }, Linhas(amb, "Select CodProduto, RefProdutoSite from ProdutosAnuncio order by CodProduto"));
            Assert.Empty(amb.Consultar("Select * from SincProduto where FlagAtualizado = 0"));
            // The second call finds nothing queued and reports no next page.
            Assert.False((bool)amb.Get("Obdador/Produto/SincronizarProdutos")["ExisteProximaPagina"]);
        }

        [Fact]
        public void Estoque_disponivel_na_empresa_de_estoque()
        {
            using var amb = Iniciar();
            // Available stock is read in company 2: 10 - 3 reserved = 7, and 5.5 - 0 = 5.5.
            // Product 12 has stock only in company 1, so it gets a 404 with a message.
            amb.Executar("Insert into EstoqueProduto(Empresa, CodProduto, QuantEstoque, QuantReservada) values (2, 10, 10, 3), (2, 11, 5.5, 0), (1, 12, 9, 0)");
            var r = new[] { 10, 11, 12 }.Select(c => Enviar(amb, $"Obdador/Produto/Estoque/{c}", "ProductKey", "chave-produtos"))
                .Select(x => $"{(int)x.StatusCode} {x.Content.ReadAsStringAsync().Result}");
            Assert.Equal(new[] { "200 {\"CodProduto\":10,\"QuantDisponivel\":7.0000,\"Mensagem\":\"Consulta estoque realizada com sucesso!\"}",
                "200 {\"CodProduto\":11,\"QuantDisponivel\":5.5000,\"Mensagem\":\"Consulta estoque realizada com sucesso!\"}",
                "404 {\"CodProduto\":12,\"Mensagem\":\"Produto não encontrado\"}" }, r);
        }

        [Fact]
        public void Clientes_e_fornecedores_pendentes_vao_para_a_plataforma()
        {
            using var amb = Iniciar();
            amb.Executar(@"Insert into Cidades(Codigo, CodIBGE) values (1, 3550308), (2, 3304557);
                Insert into Entidades(Codigo, RazaoSocial, TipoPessoa, NumCnpj, NumInscricao, Telefone2, Bairro, Cep, CodCidade) values
                ('C0001', 'Loja Alfa Ltda', 'J', 1234567000199, '110042490114', '11999998888', 'Centro', '01310100', 1),
                ('C0002', 'José da Silva', 'F', 12345678909, 'MG1234', '', 'Penha', '21020000', 2), ('C0003', 'Sem Documento', 'J', null, '', '', '', '', null),
                ('F0001', 'Fornecedora Beta SA', 'J', 98765432000110, 'ISENTO', '', 'Distrito', '05276000', 1), ('T0001', 'Transportes Gama', 'J', 11222333000181, '123', '', 'Saúde', '20081000', 2);
                Insert into Contatos values (1, 'C0001', 'Maria Compras'), (2, 'C0001', 'Outro'), (3, 'F0001', 'Carlos');
                Insert into SincEntidade(CodEntidade, CodPlataforma) values ('C0001', 3), ('C0002', 3), ('C0003', 3), ('F0001', 3), ('T0001', 3)");

            // The clients route reads C0001, C0002 and C0003. C0003 has a null CNPJ and fails, so
            // Sucesso is false. The suppliers route takes F0001 and T0001.
            var c = amb.Get("Obdador/Entidade/SincronizarClientes");
            var f = amb.Get("Obdador/Entidade/SincronizarFornecedores");
            Assert.Equal((3, 2, false, 2, 2, true), ((int)c["QuantidadeRegistros"], (int)c["TotalAtualizados"], (bool)c["Sucesso"], (int)f["QuantidadeRegistros"], (int)f["TotalAtualizados"], (bool)f["Sucesso"]));
            string Site(string colecao) => string.Join(" ", amb.Dados("obdador", colecao).Select(e =>
                $"{e["idErp"]}|{e["nome"]}|{e["tipoPessoa"]}|{e["cnpj"] ?? e["cpf"]}|{e["ie"] ?? e["rg"]}|{e["contato"]}|{e["celular"]}|{e["bairro"]}|{e["cep"]}|{e["ibge"]}|{e["empresa"]}"));
            // tipoPessoa maps J to 1 and F to 2. CNPJ 1234567000199 is left-padded to 14 digits,
            // and cep loses its leading zero (01310100 becomes 1310100). contato is the entity's
            // first contact, celular comes from Telefone2, accents are removed and empresa is 1.
            Assert.Equal("C0001|Loja Alfa Ltda|1|01234567000199|110042490114|Maria Compras|11999998888|Centro|1310100|3550308|1 C0002|Jose da Silva|2|12345678909|MG1234|||Penha|21020000|3304557|1", Site("solicitantes"));
            Assert.Equal("F0001|Fornecedora Beta SA|1|98765432000110|ISENTO|Carlos||Distrito|5276000|3550308|1 T0001|Transportes Gama|1|11222333000181|123|||Saude|20081000|3304557|1", Site("fornecedores"));
            // All five queue rows are flagged, including the rejected C0003, which is logged as
            // operation 2 with its code as Chave.
            Assert.Empty(amb.Consultar("Select * from SincEntidade where FlagAtualizado = 0"));
            Assert.Equal(new[] { "Entidades|2|CNPJ inválido|C0003" }, Linhas(amb, "Select Tabela, Operacao, Observacoes, Chave from LogIntegracaoECommerce"));
        }

        [Fact]
        public void Pedido_da_plataforma_vira_cotacao_com_itens_lotes_e_observacoes()
        {
            using var amb = Iniciar();
            amb.Executar(@"Insert into Operacoes(Codigo, FlagAliquotaIPI, CodTipoEstoque, CodTipoEstoqueContra) values (5, 1, 1, 2);
                Insert into Cidades(Codigo, Nome, CodEstado, DDD) values (2, 'Rio de Janeiro', 'RJ', '21');
                Insert into Entidades(Codigo, RazaoSocial, Endereco, Telefone1, CodCidade) values ('T0001', 'Transportes Gama', 'Rua do Porto', '2130304040', 2);
                Insert into Produtos(Codigo, Descricao, UnidVenda, NumFabricante, TipoLote) values (10, 'Parafuso', 'UN', 'FAB10', 0), (11, 'Porca', 'PC', '', 2);
                Insert into ListaPreco(Empresa, Codigo, FlagPrincipal, FlagIpiVenda) values (2, 4, 1, 1);
                Insert into ItemListaPreco(Empresa, CodLista, CodProduto, AliqIPI) values (2, 4, 10, 5);
                Insert into EstoqueProduto(Empresa, CodProduto, ValorCustoMedio) values (2, 10, 12.5);
                Insert into Lotes(CodProduto, EmpresaEstoque, CodLote, Localizacao, QuantEstoque, QuantReservada, FlagBloqVenda) values
                  (11, 2, 'L1', 'B02', 3, 0, 0), (11, 2, 'L2', 'A01', 2, 1, 0), (11, 2, 'L3', 'A00', 9, 0, 1), (11, 1, 'L4', 'A00', 9, 0, 0)");

            // The order has a 700-character observation, two known items, and item 999, which has
            // no product and is dropped.
            var r = Enviar(amb, "Obdador/Pedido/GerarPedido", "OrderKey", "chave-pedidos", Pedido(new string('a', 700),
                new { CodProduto = 10, NumSeqItem = 1, Quantidade = 2, Valor = 19.9 }, new { CodProduto = 11, NumSeqItem = 2, Quantidade = 4, Valor = 5.5 },
                new { CodProduto = 999, NumSeqItem = 3, Quantidade = 1, Valor = 1 }));
            Assert.Equal("{\"NumeroPedido\":1,\"Mensagem\":\"Pedido gerado com sucesso\"}", r.Content.ReadAsStringAsync().Result);
            // The header takes TipoPedido 1. The carrier's name, address and phone are copied from
            // T0001, and its DDD, city and state from its Cidades row.
            Assert.Equal(new[] { "1|1|1|C0001|5|30D|7|1|T0001|Transportes Gama|Rua do Porto|21|2130304040|Rio de Janeiro|RJ|PED-1|10.00" },
                Linhas(amb, "Select Empresa, CodPedido, TipoPedido, CodEntidade, CodOperacao, CodCondPagto, CodVendInterno, CodStatusPed, CodTransp, NomeTransp, EnderecoTransp, DDDTransp, TelefoneTransp, CidadeTransp, EstadoTransp, NumPedidoCliente, ValorFrete from Pedidos"));
            // Both lines use stock company 2 and price list 4. Product 10 gets cost 12.5 and IPI 5
            // because both the list and operation 5 enable IPI. 2 × 19.9 = 39.80, yet ValorTotal
            // is 39.81, so the lines add up to ValorProdutos 61.81 (39.81 + 22.00).
            Assert.Equal(new[] { "1|2|10|1|2.0000|19.9000|39.81|1|Parafuso|UN|FAB10|4|12.5000|5.00|0|0", "2|2|11|1|4.0000|5.5000|22.00|2|Porca|PC||1|0.0000|0.00|0|0" },
                Linhas(amb, "Select NumLancamento, EmpresaEstoque, CodProduto, CodPedido, QuantAtendida, ValorUnitario, ValorTotal, NumSeqItem, Descricao, Unidade, NumFabricante, CodListaPreco, ValorCustoMed, AliqIPI, TipoMovimento, FlagMovEstoque from MovEstoque order by NumLancamento"));
            // Product 11 (TipoLote 2) needs 4 units from company 2's unblocked lots in Localizacao
            // order. L2 at A01 gives 2 - 1 = 1 and L1 at B02 gives 3, while the blocked L3 and
            // company 1's L4 are skipped. The stock types come from operation 5.
            Assert.Equal(new[] { "2|1|L2|A01|1.0000|1|2", "2|2|L1|B02|3.0000|1|2" },
                Linhas(amb, "Select NumLancamento, Sequencia, CodLote, Localizacao, QuantAtendida, CodTipoEstoque, CodTipoEstoqueContra from MovEstoqueAux order by Sequencia"));
            // The observation is split into chunks of 600 and 100 characters, both printed on the
            // order and not on the note.
            Assert.Equal(new[] { "1|600|1|0", "2|100|1|0" }, Linhas(amb, "Select Sequencia, Len(Observacao), FlagImpPedido, FlagImpNota from ObsPedidos where CodPedido = 1 order by Sequencia"));
        }

        [Fact]
        public void Fornecedor_recusado_por_chave_errada_segue_pendente()
        {
            // Replaces ProviderKey with a key the platform refuses.
            using var amb = new Ambiente("Obdador", c => c["ProviderKey"] = "chave-vencida");
            amb.Executar("Insert into Entidades(Codigo, RazaoSocial, NumCnpj) values ('F0001', 'Fornecedora Beta SA', 98765432000110); Insert into SincEntidade(CodEntidade, CodPlataforma) values ('F0001', 3)");

            var f = amb.Get("Obdador/Entidade/SincronizarFornecedores");
            // Nothing is sent, Sucesso is false and there is no next page, so the supplier stays
            // queued for a later run.
            Assert.Equal((0, false, false), ((int)f["TotalAtualizados"], (bool)f["Sucesso"], (bool)f["ExisteProximaPagina"]));
            Assert.Single(amb.Consultar("Select * from SincEntidade where FlagAtualizado = 0"));
        }

        [Fact]
        public void Pedido_com_item_que_falha_nao_fica_pela_metade_e_promocao_ativa_vence_a_lista_principal()
        {
            using var amb = Iniciar();
            // Company 2 gets two price lists for product 10: list 4 is the principal one and list
            // 6 is a promotion.
            amb.Executar(@"Insert into Operacoes(Codigo) values (5); Insert into Produtos(Codigo, Descricao) values (10, 'Parafuso');
                Insert into ListaPreco(Empresa, Codigo, FlagPrincipal, FlagPromocao) values (2, 4, 1, 0), (2, 6, 0, 1);
                Insert into ItemListaPreco(Empresa, CodLista, CodProduto) values (2, 4, 10), (2, 6, 10)");
            var pedido = Pedido("obs", new { CodProduto = 10, NumSeqItem = 1, Quantidade = 1, Valor = 61.81 });

            // Sem a empresa de estoque o item não entra, e o cabeçalho também não fica.
            amb.Executar("Update Empresas set EmpresaEstoque = null");
            Assert.Equal(HttpStatusCode.BadRequest, Enviar(amb, "Obdador/Pedido/GerarPedido", "OrderKey", "chave-pedidos", pedido).StatusCode);
            Assert.Empty(amb.Consultar("Select * from Pedidos"));

            amb.Executar("Update Empresas set EmpresaEstoque = 2");
            Assert.Equal(HttpStatusCode.OK, Enviar(amb, "Obdador/Pedido/GerarPedido", "OrderKey", "chave-pedidos", pedido).StatusCode);
            // The item priced from promotion list 6 wins over principal list 4. CodPedido is 2
            // even though the failed attempt left no row.
            Assert.Equal(new[] { "2|6" }, Linhas(amb, "Select P.CodPedido, M.CodListaPreco from Pedidos P join MovEstoque M on M.CodPedido = P.CodPedido"));
        }

        [Fact]
        public void Chave_errada_produto_recusado_e_pedido_sem_produto_conhecido()
        {
            using var amb = Iniciar();
            amb.Executar(@"Insert into Produtos(Codigo, Descricao, CodClassFiscal) values (10, 'Parafuso', 1), (12, 'Arruela', 2);
                Insert into ProdutosAnuncio(CodProduto, CodAnuncio, CodPlataforma) values (12, 1, 3);
                Insert into SincProduto(CodProduto, CodPlataforma) values (12, 3);
                Insert into EstoqueProduto(Empresa, CodProduto, QuantEstoque) values (2, 10, 10)");
            var item = new { CodProduto = 10, NumSeqItem = 1, Quantidade = 1, Valor = 1 };

            // The product key route refuses a different key with 401, and the order route refuses
            // the product key.
            Assert.Equal(HttpStatusCode.Unauthorized, Enviar(amb, "Obdador/Produto/Estoque/10", "ProductKey", "chave-pedidos").StatusCode);
            Assert.Equal(HttpStatusCode.Unauthorized, Enviar(amb, "Obdador/Pedido/GerarPedido", "OrderKey", "chave-produtos", Pedido("", item)).StatusCode);
            // with copies the item with an unknown product. An order with no known item answers
            // 204 and writes no Pedidos or MovEstoque rows.
            Assert.Equal(HttpStatusCode.NoContent, Enviar(amb, "Obdador/Pedido/GerarPedido", "OrderKey", "chave-pedidos", Pedido("", item with { CodProduto = 999 })).StatusCode);
            // Product 12 is read but rejected for NCM '123', giving 1 read and 0 updated. A page
            // with only failures already reports no next page.
            var r = amb.Get("Obdador/Produto/SincronizarProdutos");
            Assert.Equal((1, 0, false), ((int)r["QuantidadeRegistros"], (int)r["TotalAtualizados"], (bool)r["ExisteProximaPagina"]));

            Assert.Empty(amb.Consultar("Select * from Pedidos"));
            Assert.Empty(amb.Consultar("Select * from MovEstoque"));
            Assert.Empty(amb.Dados("obdador", "produtos"));
            Assert.Single(amb.Consultar("Select * from SincProduto where FlagAtualizado = 0"));
            // A transportadora T0001 não está em Entidades: o pedido segue sem os dados dela e o log guarda a chave.
            Assert.Equal(new[] { "Entidades|0|T0001|", "Pedidos|1||Pedido não será criado porque não encontrou itens", "Produtos|1||{\"idErp\":12,\"mensagem\":\"NCM inválido: 123\"}" },
                Linhas(amb, "Select Tabela, Operacao, Chave, Case when Tabela = 'Entidades' then '' else Observacoes end from LogIntegracaoECommerce order by IdLog"));
            // O produto recusado segue pendente, e a rota chamada de novo encerra a paginação do programa.
            Assert.False((bool)amb.Get("Obdador/Produto/SincronizarProdutos")["ExisteProximaPagina"]);
        }
    }
}
