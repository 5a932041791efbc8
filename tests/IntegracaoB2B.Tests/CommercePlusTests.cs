/*
 * Drives the CommercePlus jobs through the API routes and checks two things: the store data held
 * by Ambiente, and the rows left in the ERP tables. Each theory runs once against the SQL Server
 * path and once against Firebird. The nested Erp class decides which connection the seed inserts
 * and the check queries use, so each test body is the same for both backends. Catalogo, built with
 * Inserir, holds the seed rows the tests share. Pedido builds a full order JSON from a few fields.
 * Each Erp is disposed through using, which disposes its Ambiente.
 */
using System.Diagnostics;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Text.Json.Nodes;
using Dapper;
using FirebirdSql.Data.FirebirdClient;
using IntegracaoB2B.Common.Helpers;

namespace IntegracaoB2B.Tests
{
    /// <summary>
    /// Os jobs do modo CommercePlus pela API, sobre o substituto do SQL Server (erp.db) e sobre o Firebird 3 do Debian
    /// (cada teste chama stubs/Firebird/iniciar.sh --recriar: servidor no ar e um banco novo), com os casos de erro
    /// que o código trata: comissão zero, SKU desconhecido, pedido sem número, produto recusado pela loja, acesso recusado
    /// pela loja e nenhuma ativação do ERP.
    /// </summary>
    [Collection("Api")]
    public class CommercePlusTests
    {
        /// <summary>
        /// Goes five directories up from the test output folder to reach the repository root, where
        /// the stubs folder with iniciar.sh and the Firebird settings file is found.
        /// </summary>
        private static readonly string Raiz = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../.."));
        /// <summary>
        /// Evaluated once when the type is initialized, so every order built by Pedido carries the
        /// same local timestamp in dt, with no time zone.
        /// </summary>
        private static readonly string Hoje = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

        /// <summary>A consulta de CEP vai ao host fixo api-server.example:88: o proxy do processo o leva ao substituto.</summary>
        [ModuleInitializer]
        internal static void HostsFixosNoSubstituto()
        {
            // On Linux, HttpClient's default proxy reads these variables on first use. A module
            // initializer runs before any test code, so every later request without its own proxy
            // goes through Ambiente.UrlPlataformas, while loopback hosts go direct.
            Environment.SetEnvironmentVariable("HTTP_PROXY", Ambiente.UrlPlataformas);
            Environment.SetEnvironmentVariable("NO_PROXY", "127.0.0.1,localhost");
        }

        /// <summary>Um insert por linha de valores, na tabela com a lista de colunas dada.</summary>
        private static string[] Inserir(string tabela, params string[] linhas) => linhas.Select(v => $"insert into {tabela} values ({v})").ToArray();

        /// <summary>
        /// Shared seed data. Two companies both use price list 1. Products 101 to 104 each have an
        /// ad on platform 7, and 103's ad already holds ProductId 55. List 1 prices 101 to 103 but
        /// not 104, and promotion list 2 prices 101 at 9.9. Stock exists for 101 in both companies
        /// and for 102 in company 1. SelectMany flattens the per-table arrays in the order written.
        /// </summary>
        private static readonly string[] Catalogo = new[]
        {
            Inserir("Empresas (Codigo, Nome, EmpresaEstoque, EmpresaListaPreco)", "1, 'Loja', 1, 1", "2, 'Depósito', 2, 1"),
            Inserir("Marcas (Codigo, Nome, DescricaoSite)", "'M1', 'Marca Um', ''"),
            Inserir("ClassFiscais (Codigo, NumClassificacao)", "10, '85171231'"),
            Inserir("Produtos (Codigo, Descricao, NumFabricante, PrazoGarantia, CodMarca, CodClassFiscal, PesoLiquido, PesoBruto, Altura, Largura, Comprimento, UnidVenda, EmbVenda)",
                "101, 'Café Solúvel 200g', 'FAB101', 12, 'M1', 10, 0.2, 0.25, 0.15, 0.08, 0.08, 'UN', 1", "102, 'Chá Verde', '', 0, 'M1', 10, 0, 0, 0, 0, 0, 'UN', 1",
                "103, 'Açúcar 1kg', '', 0, 'M1', 10, 0, 0, 0, 0, 0, 'UN', 1", "104, 'Sem preço', '', 0, 'M1', 10, 0, 0, 0, 0, 0, 'UN', 1"),
            Inserir("ProdutosAnuncio (CodProduto, CodAnuncio, CodPlataforma, StatusAtivoSite, Descricao, RefComercial, NumFabricante, IdCategoriaSite, RefProdutoSite)",
                "101, 1, 7, 1, '', 'Café solúvel em pó', '', 'Bebidas;Café', ''", "102, 1, 7, 1, 'Chá Verde Premium', 'Chá', 'MPN102', 'Bebidas', ''",
                "103, 1, 7, 1, '', 'Açúcar', '', '', '{ \"ProductId\": 55 }'", "104, 1, 7, 1, '', '', '', '', ''"),
            Inserir("ListaPreco (Empresa, Codigo, Descricao, FlagPrincipal, FlagPromocao)", "1, 1, 'Principal', 1, 0", "1, 2, 'Promoção', 0, 1"),
            Inserir("ItemListaPreco (Empresa, CodLista, CodProduto, PrecoVenda1, FlagPromocao)", "1, 1, 101, 10.5, 0", "1, 1, 102, 20, 0", "1, 1, 103, 5.99, 0", "1, 2, 101, 9.9, 1"),
            Inserir("EstoqueProduto (Empresa, CodProduto, QuantEstoque)", "1, 101, 30", "2, 101, 5", "1, 102, 2"),
            Inserir("CodigoBarraProdutos (CodProduto, CodigoBarra, FlagPrincipal)", "101, '7891234567890', 1"),
            Inserir("ImagemProduto (CodProduto, Sequencia, Caminho)", "101, 1, '/fotos/101.jpg'", "101, 2, '/fotos/101-b.jpg'"),
            Inserir("ProdutoAnuncioImagem (CodProduto, CodAnuncio, SequenciaImagem)", "101, 1, 1", "101, 1, 2"),
        }.SelectMany(x => x).ToArray();

        /// <summary>
        /// Four queued products. 103 already has store id 55, so it only gets a price update. 101
        /// and 102 are created and receive ids 56 and 57. 104 has no price, so the store rejects it
        /// and the overall result is a failure.
        /// </summary>
        [Theory, InlineData("SqlServer"), InlineData("Firebird")]
        public void Produtos_sem_id_da_loja_sao_cadastrados_e_os_demais_tem_precos_enviados_em_lote(string banco)
        {
            using var erp = new Erp(banco);
            // Queues all four products for platform 7; these SincProduto rows are what the route
            // reads as pending.
            erp.Executar(Catalogo, Inserir("SincProduto (CodProduto, CodPlataforma)", "101, 7", "102, 7", "103, 7", "104, 7"));
            // The store already holds SKU 103 under produto_id 55, the id in its ad, at a stale
            // price of 5.00.
            erp.Amb.Carregar("commerceplus", "produtos", JsonNode.Parse("[{\"sku\":\"103\",\"produto_id\":55,\"nome\":\"Açúcar\",\"preco\":\"5.00\"}]"));

            var r = erp.Amb.Get("CommercePlus/Produto/SincronizarProdutos");
            // Four rows read and three counted as updated: the two creations plus 103, whose price
            // goes out in the batch.
            Assert.Equal((4, 3, false), ((int)r["QuantidadeRegistros"], (int)r["TotalAtualizados"], (bool)r["Sucesso"]));
            // O produto sem preço é recusado pela loja e fica pendente, com a mensagem dela.
            Assert.Contains("preco", (string)r["MensagemRetorno"]);

            // Keyed by SKU in store order: 103 was already there, 101 and 102 were appended, and
            // 104 was never stored.
            var loja = erp.Amb.Dados("commerceplus", "produtos").ToDictionary(p => (string)p["sku"]);
            Assert.Equal(new[] { "103", "101", "102" }, loja.Keys);
            var cafe = loja["101"];
            // The name is the product description upper-cased with accents removed. Prices are
            // 10.50 from list 1 and 9.90 from promotion list 2. Stock 18 follows the percentage
            // rule shown in the stock test: (30 + 5) x 50% = 17.5, sent as 18. Height "15" is
            // Altura 0.15 x 100.
            Assert.Equal(("CAFE SOLUVEL 200G", "Marca Um", "10.50", "9.90", 18, "7891234567890", "85171231", "15"),
                ((string)cafe["nome"], (string)cafe["marca"], (string)cafe["preco"], (string)cafe["precopromo"], (int)cafe["estoque"], (string)cafe["ean"], (string)cafe["ncm"], (string)cafe["altura"]));
            Assert.Equal(new[] { "http://127.0.0.1:5080/imagens/101.jpg", "http://127.0.0.1:5080/imagens/101-b.jpg" }, cafe["fotos"].AsArray().Select(f => (string)f["url"]));
            // IdCategoriaSite "Bebidas;Café" is split on the semicolon, giving one category entry
            // per part.
            Assert.Equal(new[] { "Bebidas", "Café" }, cafe["categorizacao"].AsArray().Select(c => (string)c["categoria"]));
            // For 102 the ad's Descricao is used as the name exactly as written, not upper-cased,
            // and the ad's NumFabricante is sent as mpn.
            Assert.Equal(("Chá Verde Premium", "MPN102"), ((string)loja["102"]["nome"], (string)loja["102"]["mpn"]));
            // The stale 5.00 on 103 is replaced by its list-1 price, 5.99.
            Assert.Equal("5.99", (string)loja["103"]["preco"]);

            // New store ids are written back into RefProdutoSite as a JSON object with ProductId;
            // 103 keeps 55 and 104 stays empty.
            Assert.Equal(new[] { "101:{ \"ProductId\": 56 }", "102:{ \"ProductId\": 57 }", "103:{ \"ProductId\": 55 }", "104:" },
                erp.Consultar("select CodProduto, RefProdutoSite from ProdutosAnuncio order by CodProduto").Select(l => $"{l["CodProduto"]}:{l["RefProdutoSite"]}"));
            // FlagAtualizado 0 keeps the rejected 104 queued for a later run.
            Assert.Equal(new[] { "101:1", "102:1", "103:1", "104:0" }, erp.Consultar("select CodProduto, FlagAtualizado from SincProduto order by CodProduto")
                .Select(l => $"{l["CodProduto"]}:{Convert.ToInt32(l["FlagAtualizado"])}"));
            // One log per created product and one per rejected product, which carries the store's
            // message listing the missing field. The price batch gets a single entry with an empty
            // record id.
            Assert.Equal(new[] { "PrecoProduto::1 preços atualizado(s)", "Produto:101:Produto cadastrado com sucesso", "Produto:102:Produto cadastrado com sucesso",
                "Produto:104:Campo(s) obrigatório(s) não informado(s): preco" },
                erp.Consultar("select TipoIntegracao, IdRegistroIxvinia, Mensagem from IntegracaoB2B_CommercePlusLog").Select(l => $"{l["TipoIntegracao"]}:{l["IdRegistroIxvinia"]}:{l["Mensagem"]}").Order());

            // Só com o recusado pendente, a rota chamada de novo encerra a paginação do programa.
            Assert.False((bool)erp.Amb.Get("CommercePlus/Produto/SincronizarProdutos")["ExisteProximaPagina"]);
            // Com o preço, o produto entra na próxima chamada; sem nada pendente, a paginação também termina.
            erp.Executar(Inserir("ItemListaPreco (Empresa, CodLista, CodProduto, PrecoVenda1)", "1, 1, 104, 7"));
            // With a list-1 price of 7 now inserted for 104, the next run sends it and counts
            // exactly one update.
            Assert.Equal(1, (int)erp.Amb.Get("CommercePlus/Produto/SincronizarProdutos")["TotalAtualizados"]);
            // Nothing is left pending, so the job reports that there is no next page.
            Assert.False((bool)erp.Amb.Get("CommercePlus/Produto/SincronizarProdutos")["ExisteProximaPagina"]);
        }

        [Theory, InlineData("SqlServer"), InlineData("Firebird")]
        public void Estoque_das_empresas_configuradas_vai_em_lote_com_percentual_e_minimo(string banco)
        {
            using var erp = new Erp(banco);
            // Gives 101 and 102 store ids 56 and 57. The queue then holds: 101 in company 1, 102
            // in company 2, 103 in company 3 (not configured), and 104 in company 1 with no store
            // id.
            erp.Executar(Catalogo, new[] { "update ProdutosAnuncio set RefProdutoSite = '{ \"ProductId\": 56 }' where CodProduto = 101",
                "update ProdutosAnuncio set RefProdutoSite = '{ \"ProductId\": 57 }' where CodProduto = 102" },
                Inserir("SincEstoqueProduto (CodProduto, CodPlataforma, EmpresaEstoque)", "101, 7, 1", "102, 7, 2", "103, 7, 3", "104, 7, 1"));
            // The store starts with 101 without a stock field and 102 at 9, so the checks below
            // show that both values were overwritten.
            erp.Amb.Carregar("commerceplus", "produtos", JsonNode.Parse("[{\"sku\":\"101\",\"produto_id\":56},{\"sku\":\"102\",\"produto_id\":57,\"estoque\":9}]"));

            var r = erp.Amb.Get("CommercePlus/Produto/SincronizarEstoque");
            // Three rows are read because the company-3 row is not among the configured companies.
            // Two reach the store, since 104 has no id.
            Assert.Equal((3, 2), ((int)r["QuantidadeRegistros"], (int)r["TotalAtualizados"]));
            // 101: (30 + 5) x 50% = 17,5 -> 18; 102: 2 x 50% = 1 < mínimo 2 -> 0; a empresa 3 não está na lista.
            Assert.Equal(new[] { "101:18", "102:0" }, erp.Amb.Dados("commerceplus", "produtos").Select(p => $"{p["sku"]}:{p["estoque"]}"));
            // 103's row is never read, so it stays pending. 104 is marked done even though nothing
            // was sent; its reason goes to the log.
            Assert.Equal(new[] { "101:1", "102:1", "103:0", "104:1" }, erp.Consultar("select CodProduto, FlagAtualizado from SincEstoqueProduto order by CodProduto")
                .Select(l => $"{l["CodProduto"]}:{Convert.ToInt32(l["FlagAtualizado"])}"));
            // The batch summary is logged with 102 as its record id, next to 104's skip reason.
            Assert.Equal(new[] { "102:2 estoques atualizado(s)", "104:Produto não teve o estoque atualizado porque Anúncio não tem Id do Site" },
                erp.Consultar("select IdRegistroIxvinia, Mensagem from IntegracaoB2B_CommercePlusLog").Select(l => $"{l["IdRegistroIxvinia"]}:{l["Mensagem"]}").Order());
        }

        /// <summary>
        /// Formats with at most two decimals in the invariant culture and drops trailing zeros, so
        /// decimal columns compare the same on either backend. For example, 21.00 becomes "21" and
        /// 17.970 becomes "17.97".
        /// </summary>
        private static string N(object valor) => Convert.ToDecimal(valor).ToString("0.##", CultureInfo.InvariantCulture);

        /// <summary>
        /// Builds an approved order on the site channel whose situacao is aguardando. The customer
        /// gets cpf when tipo is PF and cnpj otherwise, and custofrete repeats precofrete. Each
        /// item string "sku qty price" is split on spaces: "101 2 10.50" gives sku 101, skucp
        /// CP-101, qtd 2 and precounit 10.50. Values are inserted without escaping, so they must
        /// not contain quotes.
        /// </summary>
        private static JsonNode Pedido(string id, string tipo, string documento, string uf, string cep, string comissao, string total, string produtos, string frete, params string[] itens) =>
            JsonNode.Parse($@"{{""idpedido"":""{id}"",""tid"":""TID-{id}"",""dt"":""{Hoje}"",""dtentrega"":"""",""status"":""aprovado"",""situacao"":""aguardando"",
                ""canal"":""site"",""conta"":""loja"",""mlfull"":""0"",""precototal"":""{total}"",""precoprodutos"":""{produtos}"",""precodesconto"":""0"",""precotaxas"":""0"",
                ""precofrete"":""{frete}"",""custofrete"":""{frete}"",""comissao"":""{comissao}"",""observacao"":""Pedido {id}"",
                ""cliente"":{{""tipo"":""{tipo}"",""{(tipo == "PF" ? "cpf" : "cnpj")}"":""{documento}"",""nome"":""Cliente {id}"",""email"":""c{id}@exemplo.com"",""telefone"":""(11) 3333-{id}"",
                ""endereco"":{{""idendereco"":""1"",""uf"":""{uf}"",""logradouro"":""Rua {id}"",""numero"":""10"",""bairro"":""Centro"",""cep"":""{cep}""}}}},
                ""itens"":[{string.Join(",", itens.Select(i => i.Split(' ')).Select(i => $@"{{""sku"":""{i[0]}"",""skucp"":""CP-{i[0]}"",""qtd"":""{i[1]}"",""precounit"":""{i[2]}""}}"))}]}}");

        /// <summary>
        /// Five orders on page 1. The one without idpedido is skipped, 5003 has zero commission and
        /// is refused, and 5004 is already registered as ERP order 77. Only 5001 (the existing PF
        /// customer) and 5002 (a new PJ customer from Rio) become ERP orders.
        /// </summary>
        [Theory, InlineData("SqlServer"), InlineData("Firebird")]
        public void Pedidos_aprovados_geram_cliente_pedido_itens_e_o_numero_do_erp_na_loja(string banco)
        {
            using var erp = new Erp(banco);
            // Seeds a sale operation and IBGE codes for São Paulo and Rio, but a Cidades row only
            // for São Paulo. Also seeds carrier 900, entity 999 and customer 1000 with the CPF the
            // PF orders use. An integration row already maps store order 5004 to ERP order 77.
            erp.Executar(Catalogo, Inserir("Operacoes (Codigo, Descricao, TipoIPI, FlagAliquotaIPI, TipoBaixaEstoquePedido)", "1, 'Venda', 0, 1, 0"),
                Inserir("IBGECidade (CodigoIBGE, UFMunicipio, NomeMunicipio)", "3550308, 'SP', 'SAO PAULO'", "3304557, 'RJ', 'RIO DE JANEIRO'"),
                Inserir("Cidades (Codigo, Nome, CodEstado, CodIBGE, DDD)", "1, 'SAO PAULO', 'SP', 3550308, '11'"),
                Inserir("Entidades (Codigo, TipoPessoa, RazaoSocial, NumCnpj, Endereco, NumeroEndereco, Bairro, Cep, CodCidade, Telefone1, Email)",
                    "900, 'J', 'Transportadora Rápida', null, 'Rua do Frete, 1', '', '', '', 1, '1133334444', ''", "999, 'J', 'Outro', 1, '', '', '', '', 1, '', ''",
                    "1000, 'F', 'Maria Silva', 12345678909, 'Rua Antiga', '5', 'Centro', '01310100', 1, '', 'velho@exemplo.com'"),
                Inserir("IntegracaoPedido (IdRegistro, CodPlataforma, NumeroPedidoOrigem, DataColeta, EmpresaPedidoGerado, CodPedidoGerado, TotalProduto, ValorFrete, TotalPedido, NumeroItens, CodControle, ValorDesconto)",
                    "50, 7, '5004', '2026-01-02', 1, 77, 10.5, 0, 10.5, 1, 0, 0"));
            // The CEP lookup knows both postcodes, one stored with a hyphen and one without, while
            // the orders send both with hyphens.
            erp.Amb.Carregar("commerceplus", "ceps", JsonNode.Parse("[{\"Cep\":\"01310-100\",\"Cidade\":\"São Paulo\",\"Uf\":\"SP\"},{\"Cep\":\"20040030\",\"Cidade\":\"Rio de Janeiro\",\"Uf\":\"RJ\"}]"));
            var semNumero = Pedido("5000", "PF", "123.456.789-09", "SP", "01310-100", "1.00", "10.50", "10.50", "0", "101 1 10.50");
            semNumero.AsObject().Remove("idpedido");
            erp.Amb.Carregar("commerceplus", "pedidos", new JsonArray(
                // Um pedido sem idpedido é pulado sem parar a página.
                semNumero,
                Pedido("5001", "PF", "123.456.789-09", "SP", "01310-100", "5.00", "51.00", "41.00", "8.00", "101 2 10.50", "102 1 20.00"),
                // Cliente novo, de uma cidade que o ERP ainda não tem; o SKU 999 não existe no ERP e fica de fora.
                Pedido("5002", "PJ", "11.222.333/0001-81", "RJ", "20040-030", "1.50", "28.47", "28.47", "0", "101 1 10.50", "999 1 5.00", "103 3 5.99"),
                Pedido("5003", "PF", "123.456.789-09", "SP", "01310-100", "0", "10.50", "10.50", "0", "101 1 10.50"),
                Pedido("5004", "PF", "123.456.789-09", "SP", "01310-100", "1.00", "10.50", "10.50", "0", "101 1 10.50")));

            // Page 1 reads all five orders and creates two ERP orders; asking for page 2 reports
            // no further page.
            var r = erp.Amb.Get("CommercePlus/Pedido/SincronizarPedidos/1");
            Assert.Equal((5, 2, true), ((int)r["QuantidadeRegistros"], (int)r["TotalAtualizados"], (bool)r["ExisteProximaPagina"]));
            Assert.False((bool)erp.Amb.Get("CommercePlus/Pedido/SincronizarPedidos/2")["ExisteProximaPagina"]);

            // O pedido sem comissão fica na loja sem número; o já registrado só recebe o número de novo.
            Assert.Equal(new[] { ":", "5001:1", "5002:2", "5003:", "5004:77" }, erp.Amb.Dados("commerceplus", "pedidos").Select(p => $"{p["idpedido"]}:{p["iderp"]}"));
            // The refusal of 5003 is logged under its store id with a message about the missing
            // commission value.
            Assert.Contains(erp.Consultar("select IdRegistroCommercePlus, Mensagem from IntegracaoB2B_CommercePlusLog"),
                l => (string)l["IdRegistroCommercePlus"] == "5003" && ((string)l["Mensagem"]).Contains("falta de valor de comissão"));
            // Both orders use payment condition 10, sellers 3 and 4, and carrier 900 with its name
            // and the city of its Cidades row. TipoPedido is 0 for the PF order and 1 for the PJ
            // one, and customer codes are 1000 and 1001.
            Assert.Equal(new[] { "1:0:1000:5001:10:3:4:900:Transportadora Rápida:SAO PAULO", "2:1:1001:5002:10:3:4:900:Transportadora Rápida:SAO PAULO" },
                erp.Consultar("select CodPedido, TipoPedido, CodEntidade, NumPedidoCliente, CodCondPagto, CodVendInterno, CodVendExterno, CodTransp, NomeTransp, CidadeTransp from Pedidos order by CodPedido")
                    .Select(l => string.Join(":", l.Values)));
            // Line totals are quantity times unit price: 2 x 10.50 = 21 and 3 x 5.99 = 17.97. SKU
            // 999 matches no product, so it gets no stock movement.
            Assert.Equal(new[] { "1:101:2:21", "1:102:1:20", "2:101:1:10.5", "2:103:3:17.97" },
                erp.Consultar("select CodPedido, CodProduto, QuantPedida, ValorTotal, NumLancamento from MovEstoque order by CodPedido, NumLancamento")
                    .Select(l => $"{l["CodPedido"]}:{l["CodProduto"]}:{N(l["QuantPedida"])}:{N(l["ValorTotal"])}"));
            // Each order gets three notes in order: the channel upper-cased, the tid, and the
            // order's observacao.
            Assert.Equal(new[] { "1:1:SITE", "1:2:TID-5001", "1:3:Pedido 5001", "2:1:SITE", "2:2:TID-5002", "2:3:Pedido 5002" },
                erp.Consultar("select CodPedido, Sequencia, Observacao from ObsPedidos order by CodPedido, Sequencia").Select(l => string.Join(":", l.Values)));
            // The package count adds the quantities of matched items only: 2 + 1 = 3 for 5001, and
            // 1 + 3 = 4 for 5002 without the 999 item.
            Assert.Equal(new[] { "1:3", "2:4" }, erp.Consultar("select CodPedido, Quantidade from EmbalagemPedido order by CodPedido").Select(l => $"{l["CodPedido"]}:{N(l["Quantidade"])}"));
            // Installments for 5001: total 51 minus commission 5 minus freight 8 gives 38, then 5
            // for commission and 8 for freight. For 5002: 28.47 - 1.5 = 26.97, then 1.5, with no
            // freight installment because freight is zero.
            Assert.Equal(new[] { "1:1:38", "1:2:5", "1:3:8", "2:1:26.97", "2:2:1.5" },
                erp.Consultar("select CodPedido, Parcela, Valor from VencPedido order by CodPedido, Parcela").Select(l => $"{l["CodPedido"]}:{l["Parcela"]}:{N(l["Valor"])}"));
            // New integration rows store the ERP order, the count of matched items (2 for 5002,
            // without 999) and precoprodutos. The existing 5004 row keeps its values.
            Assert.Equal(new[] { "5001:1:2:41", "5002:2:2:28.47", "5004:77:1:10.5" },
                erp.Consultar("select NumeroPedidoOrigem, CodPedidoGerado, NumeroItens, TotalProduto from IntegracaoPedido order by NumeroPedidoOrigem")
                    .Select(l => $"{l["NumeroPedidoOrigem"]}:{l["CodPedidoGerado"]}:{l["NumeroItens"]}:{N(l["TotalProduto"])}"));
            // Integration items still record every store item of the two orders by skucp,
            // including CP-999; the refused and already-registered orders add none.
            Assert.Equal(new[] { "CP-101:2", "CP-101:1", "CP-102:1", "CP-103:3", "CP-999:1" }.Order(),
                erp.Consultar("select CodProdutoSite, Quantidade from IntegracaoPedidoItem").Select(l => $"{l["CodProdutoSite"]}:{N(l["Quantidade"])}").Order());
            // Só o pedido (pessoa física) soma a quantidade vendida nas listas: 101 na promoção, 102 na principal.
            Assert.Equal(new[] { "1:101:0", "1:102:1", "1:103:0", "2:101:2" },
                erp.Consultar("select CodLista, CodProduto, QuantVendida from ItemListaPreco order by CodLista, CodProduto").Select(l => $"{l["CodLista"]}:{l["CodProduto"]}:{N(l["QuantVendida"])}"));
            // O cliente existente é atualizado pelo pedido; o novo é cadastrado com a cidade criada a partir do IBGE, com o código
            // seguinte ao maior em número (1000, não 999).
            Assert.Equal(new[] { "900:J:Transportadora Rápida::Rua do Frete, 1:1:", "999:J:Outro:1::1:", "1000:F:Cliente 5001:12345678909:Rua 5001:1:c5001@exemplo.com",
                    "1001:J:Cliente 5002:11222333000181:Rua 5002:2:c5002@exemplo.com" },
                erp.Consultar("select Codigo, TipoPessoa, RazaoSocial, NumCnpj, Endereco, CodCidade, Email from Entidades order by Codigo").Select(l => string.Join(":", l.Values)));
            // Rio de Janeiro becomes city 2, with name, state and IBGE code taken from IBGECidade,
            // because only São Paulo existed before.
            Assert.Equal(new[] { "1:SAO PAULO:SP:3550308", "2:RIO DE JANEIRO:RJ:3304557" },
                erp.Consultar("select Codigo, Nome, CodEstado, CodIBGE from Cidades order by Codigo").Select(l => string.Join(":", l.Values)));
        }

        [Theory, InlineData("SqlServer"), InlineData("Firebird")]
        public void Notas_dos_pedidos_da_pagina_ficam_guardadas_sem_validacao_sem_a_ativacao_do_erp(string banco)
        {
            using var erp = new Erp(banco);
            erp.Amb.Carregar("commerceplus", "pedidos", new JsonArray(Pedido("6001", "PF", "1", "SP", "1", "1", "1", "1", "0", "101 1 1"), Pedido("6002", "PF", "2", "SP", "2", "1", "1", "1", "0", "101 1 1")));

            // Both orders on page 1 are stored and counted as updated even though no Ativacao row
            // exists.
            var r = erp.Amb.Get("CommercePlus/Pedido/SincronizarNotas/1");
            Assert.Equal((2, 2, true), ((int)r["QuantidadeRegistros"], (int)r["TotalAtualizados"], (bool)r["Sucesso"]));
            Assert.Empty(erp.Consultar("select * from Ativacao"));
            // NotaTemp gets one row per order for platform 7, unvalidated, whose JsonNota is the
            // order JSON with the same idpedido.
            Assert.Equal(new[] { "6001:7:0:6001", "6002:7:0:6002" }, erp.Consultar("select IdPedido, CodPlataforma, FlagValidado, JsonNota from NotaTemp order by IdPedido")
                .Select(l => $"{l["IdPedido"]}:{l["CodPlataforma"]}:{Convert.ToInt32(l["FlagValidado"])}:{JsonNode.Parse((string)l["JsonNota"])["idpedido"]}"));
            // Comparing with true accepts either false or a missing field on the last page.
            Assert.NotEqual(true, (bool?)erp.Amb.Get("CommercePlus/Pedido/SincronizarNotas/2")["ExisteProximaPagina"]);
        }

        [Fact]
        public void Pedidos_e_notas_recusados_pela_loja_nao_dao_sucesso()
        {
            // Sem os acessos carregados, a loja responde 401 a tudo.
            using var amb = new Ambiente("CommercePlus");
            // Orders and invoice notes go through the same refusal path, so one loop checks both
            // routes.
            foreach (var rota in new[] { "CommercePlus/Pedido/SincronizarPedidos/1", "CommercePlus/Pedido/SincronizarNotas/1" })
            {
                var r = amb.Get(rota);
                // A refusal whose body carries no messages gives Sucesso false and this fixed
                // text.
                Assert.Equal((false, "Retorno com erro sem mensagens definidas!"), ((bool)r["Sucesso"], (string)r["MensagemRetorno"]));
            }
        }

        [Theory, InlineData("SqlServer"), InlineData("Firebird")]
        public void Notas_autorizadas_vao_para_a_loja_como_faturado(string banco)
        {
            using var erp = new Erp(banco);
            // ERP orders 1 and 2 map to store orders 7001 and 7002 and to controls 700 and 701.
            // Only control 700 has status 100 and an XML; 701's status is 0. Both orders are
            // queued in SincPedidos for platform 7.
            erp.Executar(Inserir("Pedidos (Empresa, CodPedido, TipoPedido, TipoControle, CodControle)", "1, 1, 0, 1, 700", "1, 2, 0, 1, 701"),
                Inserir("IntegracaoPedido (IdRegistro, CodPlataforma, NumeroPedidoOrigem, EmpresaPedidoGerado, CodPedidoGerado)", "1, 7, '7001', 1, 1", "2, 7, '7002', 1, 2"),
                Inserir("NotasFiscais (Empresa, TipoControle, CodControle, NumDocumento, Serie, ChaveAcessoNFe, StatusNFe)",
                    "1, 1, 700, 1234, '1', '35261211222333000181550010000012341000012345', 100", "1, 1, 701, 1235, '1', '35261211222333000181550010000012351000012346', 0"),
                Inserir("NotaFiscalEletronica (Empresa, TipoControle, CodControle, ArquivoXMLNFe)", "1, 1, 700, '<nfeProc>1234</nfeProc>'"),
                Inserir("SincPedidos (Empresa, CodPedido, CodPlataforma)", "1, 1, 7", "1, 2, 7"));
            // Both store orders start with situacao aguardando and no invoice fields.
            erp.Amb.Carregar("commerceplus", "pedidos", new JsonArray(Pedido("7001", "PF", "1", "SP", "1", "1", "1", "1", "0"), Pedido("7002", "PF", "1", "SP", "1", "1", "1", "1", "0")));

            var r = erp.Amb.Get("CommercePlus/Pedido/AlterarStatusFaturadoExportaXmlNFe/1");
            Assert.Equal((2, 2, true), ((int)r["QuantidadeRegistros"], (int)r["TotalAtualizados"], (bool)r["Sucesso"]));
            // Só a nota com o status configurado (100) vai à loja; as duas saem da fila.
            Assert.Equal(new[] { "7001:faturado:35261211222333000181550010000012341000012345:1234:1:<nfeProc>1234</nfeProc>", "7002:aguardando::::" },
                erp.Amb.Dados("commerceplus", "pedidos").Select(p => $"{p["idpedido"]}:{p["situacao"]}:{p["chavenfe"]}:{p["numnfe"]}:{p["serienfe"]}:{p["xmlnfe"]}"));
            // Both queue rows are marked done even though nothing was sent for 7002, so it will
            // not be retried.
            Assert.Equal(new[] { 1, 1 }, erp.Consultar("select FlagAtualizado from SincPedidos").Select(l => Convert.ToInt32(l["FlagAtualizado"])));
            // Only the invoice that was sent is logged, under NotasFiscais, with the store order
            // and the control code 700 as ids.
            Assert.Equal(new[] { "NotasFiscais:7001:700:Pedido 7001 faturado" },
                erp.Consultar("select TipoIntegracao, IdRegistroCommercePlus, IdRegistroIxvinia, Mensagem from IntegracaoB2B_CommercePlusLog").Select(l => string.Join(":", l.Values)));
        }

        /// <summary>O banco do ERP do teste: erp.db no substituto do SQL Server, ou o Firebird recriado vazio.</summary>
        private sealed class Erp : IDisposable
        {
            /// <summary>
            /// Public so tests can load store data and call routes on the same environment whose
            /// database they seed.
            /// </summary>
            public readonly Ambiente Amb;
            /// <summary>
            /// The decrypted Firebird connection string. When it is null the SQL Server path is in
            /// use, and this is how Executar and Consultar pick a backend.
            /// </summary>
            private readonly string _firebird;

            public Erp(string banco)
            {
                // Stays null for SQL Server, so Ambiente keeps its own CommercePlus settings
                // unchanged.
                Action<JsonObject> ajustar = null;
                if (banco == "Firebird")
                {
                    // Takes the encrypted connection from the Firebird settings file. The
                    // decrypted form is used here for direct FbConnection access; the encrypted
                    // form goes into the API settings.
                    var config = JsonNode.Parse(File.ReadAllText(Path.Combine(Raiz, "stubs/appsettings/CommercePlusFirebird.json")))["ConfiguracaoApi"]["CommercePlus"];
                    _firebird = PasswordHelper.Descriptografar((string)config["DbConnectionString"]);
                    // Recreates the Firebird database for this test. Stderr is read to the end
                    // before WaitForExit so a full pipe cannot stall the script, and a non-zero
                    // exit fails the test with that output.
                    var iniciar = Process.Start(new ProcessStartInfo("bash", $"\"{Raiz}/stubs/Firebird/iniciar.sh\" --recriar") { RedirectStandardError = true });
                    var erro = iniciar.StandardError.ReadToEnd();
                    iniciar.WaitForExit();
                    Assert.True(iniciar.ExitCode == 0, erro);
                    // DeepClone is needed because a JsonNode can belong to only one parent, and
                    // this value still sits in the parsed file tree.
                    ajustar = c => { c["TipoBancoDados"] = "Firebird"; c["DbConnectionString"] = config["DbConnectionString"].DeepClone(); };
                }
                Amb = new Ambiente("CommercePlus", ajustar);
                // Loads the login the API uses with the store; without it the store answers 401,
                // which the refusal test relies on.
                Amb.Carregar("commerceplus", "acessos", JsonNode.Parse("[{\"User\":\"integracao\",\"Password\":\"senha-commerceplus\"}]"));
            }

            public void Executar(params IEnumerable<string>[] lotes)
            {
                // Runs statements one at a time, in the order given, across all batches.
                foreach (var sql in lotes.SelectMany(l => l))
                {
                    if (_firebird == null)
                        Amb.Executar(sql);
                    else
                    {
                        // Opens a new connection per statement, disposed right after; Dapper opens
                        // the closed connection for the call.
                        using var db = new FbConnection(_firebird);
                        db.Execute(sql);
                    }
                }
            }

            /// <summary>As linhas com os nomes das colunas sem distinção de caixa (o Firebird os devolve em maiúsculas).</summary>
            public List<Dictionary<string, object>> Consultar(string sql)
            {
                IEnumerable<dynamic> linhas;
                if (_firebird == null)
                    linhas = Amb.Consultar(sql);
                else
                {
                    using var db = new FbConnection(_firebird);
                    // ToList reads all rows before the connection is disposed at the end of the
                    // block.
                    linhas = db.Query(sql).ToList();
                }
                // Each Dapper row is cast to IDictionary and copied into a dictionary that ignores
                // key case, so column names look the same on both backends.
                return linhas.Select(l => new Dictionary<string, object>((IDictionary<string, object>)l, StringComparer.OrdinalIgnoreCase)).ToList();
            }

            /// <summary>
            /// Only the Ambiente is disposed; the Firebird database is recreated when the next Erp
            /// is built.
            /// </summary>
            public void Dispose() => Amb.Dispose();
        }
    }
}
