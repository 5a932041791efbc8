-- Stand-in for the ERP's SQL Server database (stubs/SqlServer): the tables, columns and views that
-- the portals' SQL reads and writes, in SQL Server's types. SqlConnection lays this schema on a
-- database file that has no tables yet (IDENTITY, varchar(max), GETDATE() and the collation are
-- taken to SQLite by the same translation as the portals' SQL). No rows: a run fills what it needs.
-- A new table or column goes here as a job's SQL comes to need it.
--
-- Two schemas share the file: the "Ixvinia2003" one (JaldaZo, Obdador, VelmeNix, CommercePlus) and
-- the "ErpWeb" one (Wix, TrayEcommerce, LanriZo). Text and numeric columns that the code reads with
-- no null handling have a DEFAULT, so that a row inserted without them still reads. A view column
-- keeps its type only when it is a plain column of a table (SQLite types no expression of a view).

-- =============================================================================================
-- Ixvinia2003 (JaldaZo, Obdador, VelmeNix, CommercePlus)
-- =============================================================================================

-- Integration logs: JaldaZo and Obdador; VelmeNix (PRITAVIK); CommercePlus.
CREATE TABLE LogIntegracaoECommerce (
    IdLog int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    CodPlataforma int NULL,
    DataLog datetime NULL,
    Tabela varchar(50) NULL,
    Operacao int NULL,
    Observacoes varchar(max) NULL,
    Chave varchar(100) NULL
);

CREATE TABLE IntegracaoB2B_PRITAVIKLog (
    IdLog int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    DataHora datetime NULL,
    TipoIntegracao varchar(30) NULL,
    IdRegistroPRITAVIK varchar(100) NULL,
    IdRegistroIxvinia varchar(100) NULL,
    Mensagem varchar(max) NULL
);

CREATE TABLE IntegracaoB2B_CommercePlusLog (
    IdLog int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    DataHora datetime NULL,
    TipoIntegracao varchar(30) NULL,
    IdRegistroCommercePlus varchar(100) NULL,
    IdRegistroIxvinia varchar(100) NULL,
    Mensagem varchar(max) NULL,
    JsonPedido varchar(max) NULL DEFAULT ''
);

-- Products, stock, customers and orders pending publication on a platform.
CREATE TABLE SincProduto (
    CodProduto int NOT NULL,
    CodPlataforma int NOT NULL,
    DataCriacao datetime NOT NULL DEFAULT GETDATE(),
    FlagAtualizado bit NOT NULL DEFAULT 0
);

CREATE TABLE SincEstoqueProduto (
    CodProduto int NOT NULL,
    CodPlataforma int NOT NULL,
    EmpresaEstoque int NOT NULL,
    DataCriacao datetime NOT NULL DEFAULT GETDATE(),
    FlagAtualizado bit NOT NULL DEFAULT 0
);

-- CodEntidade starts with the entity's kind: C customer, F/T supplier or carrier.
CREATE TABLE SincEntidade (
    CodEntidade varchar(10) NOT NULL,
    CodPlataforma int NOT NULL,
    DataCriacao datetime NULL DEFAULT GETDATE(),
    FlagAtualizado bit NULL DEFAULT 0
);

CREATE TABLE SincPedidos (
    Empresa int NOT NULL,
    CodPedido int NOT NULL,
    CodPlataforma int NOT NULL,
    DataCriacao datetime NULL DEFAULT GETDATE(),
    FlagAtualizado bit NULL DEFAULT 0
);

-- Companies: the company whose stock and whose price lists a company uses.
CREATE TABLE Empresas (
    Codigo int NOT NULL PRIMARY KEY,
    Nome varchar(60) NULL,
    EmpresaEstoque int NULL,
    EmpresaListaPreco int NULL
);

-- The ERP's activation record of a company (CommercePlus reads it; nothing here writes one).
CREATE TABLE Ativacao (
    Empresa int NOT NULL PRIMARY KEY
);

CREATE TABLE Marcas (
    Codigo varchar(10) NOT NULL PRIMARY KEY,
    Nome varchar(60) NULL DEFAULT '',
    DescricaoSite varchar(60) NULL DEFAULT '',
    Observacao varchar(255) NULL
);

CREATE TABLE Grupos (
    Codigo int NOT NULL PRIMARY KEY,
    Nome varchar(60) NULL,
    IdSite int NULL
);

CREATE TABLE ClassFiscais (
    Codigo int NOT NULL PRIMARY KEY,
    NumClassificacao varchar(15) NULL
);

-- CodEstoque: the product whose lots hold this one's stock (0 = its own). TipoLote: 0 none,
-- 1 by expiry (with FlagValidadeLote), 2 by location.
CREATE TABLE Produtos (
    Codigo int NOT NULL PRIMARY KEY,
    Descricao varchar(120) NULL DEFAULT '',
    Aplicacao varchar(max) NULL,
    NumFabricante varchar(30) NULL DEFAULT '',
    NumOriginal varchar(30) NULL DEFAULT '',
    PrazoGarantia int NULL,
    CodMarca varchar(10) NULL,
    CodGrupo int NULL,
    CodClassFiscal int NULL,
    CodSimilaridade int NULL,
    CodTributacaoSai varchar(5) NULL DEFAULT '',
    UnidVenda varchar(6) NULL DEFAULT '',
    EmbVenda numeric(15,4) NULL DEFAULT 0,
    PesoBruto numeric(15,4) NULL,
    PesoLiquido numeric(15,4) NULL,
    Altura numeric(15,4) NULL,
    Largura numeric(15,4) NULL,
    Comprimento numeric(15,4) NULL,
    DataCadastro datetime NULL DEFAULT GETDATE(),
    CodEstoque int NULL DEFAULT 0,
    TipoLote int NULL DEFAULT 0,
    FlagValidadeLote bit NULL DEFAULT 0,
    FlagLoteUnitario int NULL DEFAULT 0,
    FlagMostrarEstoqueComposicao bit NULL DEFAULT 0
);

-- A product's listing on a platform (RefProdutoSite is the platform's id for it).
CREATE TABLE ProdutosAnuncio (
    CodProduto int NOT NULL,
    CodAnuncio int NOT NULL,
    CodPlataforma int NOT NULL,
    Descricao varchar(120) NULL DEFAULT '',
    RefComercial varchar(max) NULL DEFAULT '',
    RefTecnica varchar(500) NULL,
    NumFabricante varchar(30) NULL DEFAULT '',
    RefProdutoSite varchar(60) NULL DEFAULT '',
    IdCategoriaSite varchar(60) NULL DEFAULT '',
    AjustePreco numeric(7,2) NULL,
    StatusAtivoSite bit NULL DEFAULT 1,
    CONSTRAINT PK_ProdutosAnuncio PRIMARY KEY (CodProduto, CodAnuncio, CodPlataforma)
);

-- Stock of a product in a stock company, with its costs there.
CREATE TABLE EstoqueProduto (
    Empresa int NOT NULL,
    CodProduto int NOT NULL,
    QuantEstoque numeric(15,4) NULL DEFAULT 0,
    QuantReservada numeric(15,4) NULL DEFAULT 0,
    EstoqueMinimo numeric(15,4) NULL,
    DiasEntregaCompra int NULL,
    ValorCustoMedio numeric(15,4) NULL DEFAULT 0,
    ValorCustoFor numeric(15,4) NULL DEFAULT 0,
    ValorUltimaCompra numeric(15,4) NULL DEFAULT 0,
    ValorUltimaCompraReal numeric(15,4) NULL DEFAULT 0,
    CONSTRAINT PK_EstoqueProduto PRIMARY KEY (Empresa, CodProduto)
);

-- One row per product and stock company: Codigo is the product, Empresa the stock company (the
-- stock row is the product's main cost row there).
CREATE VIEW ViewCustosProduto AS
SELECT E.CodProduto AS Codigo, E.Empresa, CAST(1 AS bit) AS FlagPrincipal,
       E.ValorCustoMedio, E.ValorCustoFor, E.ValorUltimaCompra, E.ValorUltimaCompraReal
  FROM EstoqueProduto E;

-- Lots of a product in a stock company and the picking order of the locations.
CREATE TABLE Lotes (
    CodProduto int NOT NULL,
    EmpresaEstoque int NOT NULL,
    CodLote varchar(20) NOT NULL,
    Localizacao varchar(20) NULL DEFAULT '',
    QuantEstoque numeric(15,4) NULL DEFAULT 0,
    QuantReservada numeric(15,4) NULL DEFAULT 0,
    QuantReservadaEnt numeric(15,4) NULL DEFAULT 0,
    QuantMinima numeric(15,4) NULL DEFAULT 0,
    FlagBloqVenda int NULL DEFAULT 0,
    DataValidade datetime NULL,
    Observacao varchar(255) NULL DEFAULT ''
);

CREATE TABLE Localizacao (
    EmpresaEstoque int NOT NULL,
    Localizacao varchar(20) NOT NULL,
    Prioridade int NULL,
    CONSTRAINT PK_Localizacao PRIMARY KEY (EmpresaEstoque, Localizacao)
);

CREATE TABLE CodigoBarraProdutos (
    CodProduto int NOT NULL,
    CodigoBarra varchar(30) NOT NULL,
    FlagPrincipal bit NOT NULL DEFAULT 0
);

CREATE TABLE ProdutosSimilares (
    CodProduto int NOT NULL,
    CodSimilaridade int NOT NULL
);

CREATE TABLE ComposicaoProduto (
    CodProdutoPrin int NOT NULL,
    CodProdutoComp int NOT NULL,
    Quantidade numeric(15,4) NULL DEFAULT 0
);

CREATE TABLE ImagemProduto (
    CodProduto int NOT NULL,
    Sequencia int NULL,
    Caminho varchar(255) NULL
);

-- The images of a listing: SequenciaImagem is ImagemProduto.Sequencia.
CREATE TABLE ProdutoAnuncioImagem (
    CodProduto int NOT NULL,
    CodAnuncio int NOT NULL,
    SequenciaImagem int NOT NULL
);

-- Price lists of a company (a promotion is a list flagged FlagPromocao) and their items.
-- FlagIpiVenda: IPI is charged on sales at the list's prices.
CREATE TABLE ListaPreco (
    Empresa int NOT NULL,
    Codigo int NOT NULL,
    Descricao varchar(60) NULL,
    FlagPrincipal bit NOT NULL DEFAULT 0,
    FlagPromocao bit NOT NULL DEFAULT 0,
    FlagIpiVenda bit NULL DEFAULT 0,
    DataCriacao datetime NULL DEFAULT GETDATE(),
    DataValidade datetime NULL,
    CONSTRAINT PK_ListaPreco PRIMARY KEY (Empresa, Codigo)
);

CREATE TABLE ItemListaPreco (
    Empresa int NOT NULL,
    CodLista int NOT NULL,
    CodProduto int NOT NULL,
    PrecoVenda1 numeric(15,4) NULL,
    PrecoVenda2 numeric(15,4) NULL,
    PrecoVenda3 numeric(15,4) NULL,
    PrecoVenda4 numeric(15,4) NULL,
    PrecoVenda5 numeric(15,4) NULL,
    ValorCustoLiquido numeric(15,4) NULL DEFAULT 0,
    AliqIPI numeric(5,2) NULL DEFAULT 0,
    FlagPromocao bit NULL DEFAULT 0,
    DataValidade datetime NULL,
    QuantPromocao numeric(15,4) NOT NULL DEFAULT 0,
    QuantVendida numeric(15,4) NOT NULL DEFAULT 0,
    CONSTRAINT PK_ItemListaPreco PRIMARY KEY (Empresa, CodLista, CodProduto)
);

-- One row per product and list: Codigo is the product, Empresa and CodLista the list. The item's
-- own promotion flag and validity (CommercePlus writes and reads them on ItemListaPreco) stand
-- beside the list's.
CREATE VIEW ViewItemListaPreco AS
SELECT I.CodProduto AS Codigo, I.Empresa, I.CodLista, L.FlagPrincipal, L.FlagPromocao, L.DataValidade,
       L.FlagIpiVenda, I.AliqIPI, I.ValorCustoLiquido, I.QuantPromocao, I.QuantVendida,
       I.PrecoVenda1, I.PrecoVenda2, I.PrecoVenda3, I.PrecoVenda4, I.PrecoVenda5
  FROM ItemListaPreco I
 INNER JOIN ListaPreco L ON L.Empresa = I.Empresa AND L.Codigo = I.CodLista;

-- Operations (CFOP-like): stock effect of an order and tax rules.
CREATE TABLE Operacoes (
    Codigo int NOT NULL PRIMARY KEY,
    Descricao varchar(60) NULL,
    TipoIPI int NULL DEFAULT 0,
    FlagAliquotaIPI bit NULL DEFAULT 0,
    AliqICMFixo numeric(5,2) NULL DEFAULT 0,
    TipoBaixaEstoquePedido int NULL DEFAULT 0,
    CodTipoEstoque int NULL DEFAULT 0,
    CodTipoEstoqueContra int NULL DEFAULT 0
);

-- Entities (customers, suppliers, carriers). Codigo holds text or numbers: Obdador's carry the kind's
-- letter, CommercePlus numbers them (Max(Codigo) + 1, numeric as in the Firebird schema).
CREATE TABLE Entidades (
    Codigo sql_variant NOT NULL PRIMARY KEY,
    RazaoSocial varchar(60) NULL DEFAULT '',
    TipoPessoa char(1) NULL DEFAULT 'J',
    NumCnpj numeric(14) NULL,
    NumInscricao varchar(20) NULL DEFAULT '',
    CodListaPreco int NULL,
    CodListaPrecoPromocional int NULL,
    DataNascimento datetime NULL,
    Telefone1 varchar(20) NULL DEFAULT '',
    Telefone2 varchar(20) NULL DEFAULT '',
    Email varchar(80) NULL DEFAULT '',
    Endereco varchar(60) NULL DEFAULT '',
    NumeroEndereco varchar(10) NULL DEFAULT '',
    Complemento varchar(60) NULL DEFAULT '',
    Bairro varchar(40) NULL DEFAULT '',
    Cep varchar(8) NULL DEFAULT '',
    CodCidade int NULL,
    EnderecoCob varchar(60) NULL DEFAULT '',
    NumeroEnderecoCob varchar(10) NULL DEFAULT '',
    ComplementoCob varchar(60) NULL DEFAULT '',
    BairroCob varchar(40) NULL DEFAULT '',
    CodCidadeCob int NULL,
    EnderecoEntrega varchar(60) NULL DEFAULT '',
    NumeroEnderecoEntrega varchar(10) NULL DEFAULT '',
    ComplementoEntrega varchar(60) NULL DEFAULT '',
    BairroEntrega varchar(40) NULL DEFAULT '',
    CodCidadeEntrega int NULL
);

CREATE TABLE Contatos (
    Codigo int NOT NULL PRIMARY KEY,
    CodEntidade varchar(10) NOT NULL,
    Nome varchar(60) NULL DEFAULT ''
);

CREATE TABLE Cidades (
    Codigo int NOT NULL PRIMARY KEY,
    Nome varchar(60) NULL DEFAULT '',
    CodEstado varchar(2) NULL DEFAULT '',
    CodIBGE int NULL,
    DDD varchar(4) NULL DEFAULT ''
);

-- The IBGE list of municipalities (names in upper case without accents) and its view.
CREATE TABLE IBGECidade (
    CodigoIBGE int NOT NULL PRIMARY KEY,
    UFMunicipio varchar(2) NOT NULL,
    NomeMunicipio varchar(60) NOT NULL
);

CREATE VIEW ViewIBGECidade AS
SELECT C.CodigoIBGE, C.UFMunicipio, C.NomeMunicipio
  FROM IBGECidade C;

-- Orders (TipoPedido 0 order, 1 quotation) and their items (MovEstoque, one row per item;
-- MovEstoqueAux, the lots an item takes). Obdador writes FlagBloqMargem/TransacaoEmpresa and
-- CommercePlus FlagBloMargem/TransacaoEmpresas: both spellings are columns.
CREATE TABLE Pedidos (
    Empresa int NOT NULL,
    CodPedido int NOT NULL,
    TipoPedido int NULL DEFAULT 0,
    DataMovimento datetime NULL,
    CodEntidade varchar(10) NULL,
    CodOperacao int NULL,
    CodCondPagto varchar(10) NULL DEFAULT '',
    CodVendInterno int NULL DEFAULT 0,
    CodVendExterno int NULL DEFAULT 0,
    CodStatusPed int NULL DEFAULT 0,
    CodBanco int NULL DEFAULT 0,
    CodDepartamento varchar(10) NULL DEFAULT '',
    NumPedidoCliente varchar(30) NULL DEFAULT '',
    Observacoes varchar(max) NULL DEFAULT '',
    CodTransp varchar(10) NULL DEFAULT '',
    NomeTransp varchar(60) NULL DEFAULT '',
    EnderecoTransp varchar(60) NULL DEFAULT '',
    DDDTransp varchar(4) NULL DEFAULT '',
    TelefoneTransp varchar(20) NULL DEFAULT '',
    CidadeTransp varchar(60) NULL DEFAULT '',
    EstadoTransp varchar(2) NULL DEFAULT '',
    CodTranspRedepacho varchar(10) NULL DEFAULT '',
    TipoModFrete int NULL DEFAULT 0,
    ValorFrete numeric(15,2) NULL DEFAULT 0,
    ValorFreteTransp numeric(15,2) NULL DEFAULT 0,
    ValorSeguro numeric(15,2) NULL DEFAULT 0,
    ValorDesconto numeric(15,2) NULL DEFAULT 0,
    ValorDespesas numeric(15,2) NULL DEFAULT 0,
    FlagBloqMargem bit NULL DEFAULT 0,
    FlagBloMargem bit NULL DEFAULT 0,
    IndDestinoOperacao int NULL DEFAULT 0,
    IndPresenca int NULL DEFAULT 0,
    TipoControle int NULL DEFAULT 0,
    CodControle int NULL DEFAULT 0,
    CONSTRAINT PK_Pedidos PRIMARY KEY (Empresa, CodPedido)
);

CREATE TABLE MovEstoque (
    Empresa int NOT NULL,
    NumLancamento int NOT NULL,
    EmpresaEstoque int NOT NULL,
    CodProduto int NOT NULL,
    CodProdutoMov int NULL,
    DataMovimentoEstoque datetime NULL,
    DataMovimento datetime NULL,
    CodOperacao int NULL,
    TipoMovimento int NULL DEFAULT 0,
    FlagMovEstoque int NULL DEFAULT 0,
    CodPedido int NULL,
    QuantPedida numeric(15,4) NULL DEFAULT 0,
    QuantAtendida numeric(15,4) NULL DEFAULT 0,
    QuantMovimentada numeric(15,4) NULL DEFAULT 0,
    ValorBruto numeric(15,4) NULL DEFAULT 0,
    ValorUnitario numeric(15,4) NULL DEFAULT 0,
    ValorTotal numeric(15,2) NULL DEFAULT 0,
    NumOriginal varchar(30) NULL DEFAULT '',
    NumFabricante varchar(30) NULL DEFAULT '',
    CodTributacao varchar(5) NULL DEFAULT '',
    Unidade varchar(6) NULL DEFAULT '',
    CodEntidade varchar(10) NULL,
    CodClassFiscal int NULL,
    NumPedCliente varchar(30) NULL DEFAULT '',
    NumSeqItem varchar(10) NULL DEFAULT '',
    Descricao varchar(120) NULL DEFAULT '',
    CodMarca varchar(10) NULL,
    FatorRedCusto numeric(9,4) NULL DEFAULT 0,
    FatorRedVenda numeric(9,4) NULL DEFAULT 0,
    CodListaPreco int NULL,
    ValorCustoFor numeric(15,4) NULL DEFAULT 0,
    ValorCustoMed numeric(15,4) NULL DEFAULT 0,
    ValorCustoUlt numeric(15,4) NULL DEFAULT 0,
    ValorCustoUltReal numeric(15,4) NULL DEFAULT 0,
    TipoPrecoProduto int NULL DEFAULT 0,
    AliqIPI numeric(5,2) NULL DEFAULT 0,
    CONSTRAINT PK_MovEstoque PRIMARY KEY (EmpresaEstoque, NumLancamento)
);

CREATE TABLE MovEstoqueAux (
    NumLancamento int NOT NULL,
    Sequencia int NOT NULL,
    Empresa int NOT NULL,
    CodProduto int NOT NULL,
    TipoMovimento int NULL DEFAULT 0,
    FlagMovEstoque int NULL DEFAULT 0,
    EmpresaEstoque int NOT NULL,
    CodLote varchar(20) NULL DEFAULT '',
    Localizacao varchar(20) NULL DEFAULT '',
    QuantAtendida numeric(15,4) NULL DEFAULT 0,
    QuantMovimentada numeric(15,4) NULL DEFAULT 0,
    CodTipoEstoque int NULL,
    CodTipoEstoqueContra int NULL,
    NumLancamentoPrinAgru int NULL DEFAULT 0,
    StatusTransacao int NULL DEFAULT 0,
    TransacaoEmpresa varchar(60) NULL DEFAULT '',
    TransacaoEmpresas varchar(60) NULL DEFAULT '',
    DataMovimento datetime NULL
);

CREATE TABLE ObsPedidos (
    Empresa int NOT NULL,
    CodPedido int NOT NULL,
    Sequencia int NOT NULL,
    Observacao varchar(600) NULL DEFAULT '',
    FlagImpPedido int NULL DEFAULT 0,
    FlagImpNota int NULL DEFAULT 0,
    Origem int NULL DEFAULT 0
);

CREATE TABLE EmbalagemPedido (
    Empresa int NOT NULL,
    CodPedido int NOT NULL,
    NumSequencia int NOT NULL,
    Quantidade numeric(15,4) NULL DEFAULT 0,
    Especie varchar(30) NULL DEFAULT '',
    Marca varchar(30) NULL DEFAULT '',
    Numero varchar(30) NULL DEFAULT '',
    PesoBruto numeric(15,4) NULL DEFAULT 0,
    PesoLiquido numeric(15,4) NULL DEFAULT 0,
    Comprimento numeric(15,4) NULL DEFAULT 0,
    Altura numeric(15,4) NULL DEFAULT 0,
    Largura numeric(15,4) NULL DEFAULT 0,
    Volume numeric(15,4) NULL DEFAULT 0,
    TipoControle int NULL DEFAULT 0,
    CodControle int NULL DEFAULT 0,
    StatusTransacao int NULL DEFAULT 0,
    TransacaoEmpresas varchar(60) NULL DEFAULT ''
);

CREATE TABLE VencPedido (
    Empresa int NOT NULL,
    CodPedido int NOT NULL,
    Parcela int NOT NULL,
    Vencimento datetime NULL,
    Valor numeric(15,2) NULL DEFAULT 0,
    CodBanco int NULL DEFAULT 0,
    StatusTransacao int NULL DEFAULT 0,
    CodBancoCheque int NULL DEFAULT 0,
    NumContaCheque varchar(20) NULL DEFAULT '',
    NumAgenciaCheque varchar(10) NULL DEFAULT '',
    NumCheque varchar(20) NULL DEFAULT '',
    EmitenteCheque varchar(60) NULL DEFAULT '',
    NumCNPJ numeric(14) NULL DEFAULT 0,
    TipoPessoa varchar(1) NULL DEFAULT '',
    DigitoContaCheque varchar(2) NULL DEFAULT '',
    CodFormaPagamento int NULL DEFAULT 0,
    TransacaoEmpresas varchar(60) NULL DEFAULT '',
    ValorComplementar numeric(15,2) NULL DEFAULT 0,
    FlagBaixada bit NULL DEFAULT 0
);

-- Invoices of an order (Pedidos.TipoControle/CodControle) and their electronic files.
CREATE TABLE NotasFiscais (
    Empresa int NOT NULL,
    TipoControle int NOT NULL,
    CodControle int NOT NULL,
    NumDocumento int NULL DEFAULT 0,
    Serie varchar(3) NULL DEFAULT '',
    ChaveAcessoNFe varchar(44) NULL DEFAULT '',
    StatusNFe int NULL DEFAULT 0,
    CONSTRAINT PK_NotasFiscais PRIMARY KEY (Empresa, TipoControle, CodControle)
);

CREATE TABLE NotaFiscalEletronica (
    Empresa int NOT NULL,
    TipoControle int NOT NULL,
    CodControle int NOT NULL,
    ArquivoXMLNFe varchar(max) NULL DEFAULT '',
    CONSTRAINT PK_NotaFiscalEletronica PRIMARY KEY (Empresa, TipoControle, CodControle)
);

-- CommercePlus: orders taken from the platform, their items, and the platform's invoice data.
CREATE TABLE IntegracaoPedido (
    IdRegistro int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    CodPlataforma smallint NOT NULL,
    NumeroPedidoOrigem varchar(30) NULL DEFAULT '',
    DataColeta datetime NULL,
    EmpresaPedidoGerado int NULL DEFAULT 0,
    CodPedidoGerado int NULL DEFAULT 0,
    TotalProduto numeric(15,2) NULL DEFAULT 0,
    ValorFrete numeric(15,2) NULL DEFAULT 0,
    ValorDesconto numeric(15,2) NULL DEFAULT 0,
    TotalPedido numeric(15,2) NULL DEFAULT 0,
    Observacoes varchar(max) NULL DEFAULT '',
    NumeroItens int NULL DEFAULT 0,
    JsonPedido varchar(max) NULL,
    ArquivoJsonPedido varchar(max) NULL,
    CodCondPagto varchar(10) NULL DEFAULT '',
    CodControle int NULL DEFAULT 0,
    CodRastreio varchar(50) NULL DEFAULT ''
);

CREATE TABLE IntegracaoPedidoItem (
    IdRegistroItem int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    IdRegistroPedido int NOT NULL,
    CodProdutoIxvinia int NULL DEFAULT 0,
    CodProdutoSite varchar(30) NULL DEFAULT '',
    Quantidade numeric(15,4) NULL DEFAULT 0,
    ValorUnitario numeric(15,4) NULL DEFAULT 0,
    ValorTotal numeric(15,2) NULL DEFAULT 0
);

CREATE TABLE NotaTemp (
    IdPedido varchar(30) NOT NULL,
    CodPlataforma int NOT NULL,
    JsonNota varchar(max) NULL,
    FlagValidado bit NULL DEFAULT 0
);

-- =============================================================================================
-- ErpWeb (Wix, TrayEcommerce, LanriZo)
-- =============================================================================================

-- Integration logs: Wix; TrayEcommerce; LanriZo (its own, and the ERP's tbLogIntegracao).
CREATE TABLE Cli_LogIntegracaoWix (
    IdLog int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    DataLog datetime NULL,
    TipoIntegracao int NULL,
    FlagSucesso bit NULL DEFAULT 0,
    MensagemErro varchar(max) NULL,
    XmlDadosEntrada varchar(max) NULL,
    JsonDadosEntrada varchar(max) NULL,
    IdRegistroGerado int NULL,
    IdOrigem varchar(50) NULL
);

CREATE TABLE Cli_IntegracaoTray (
    IdRegistro int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    DataHora datetime NULL,
    TipoIntegracao varchar(30) NULL,
    IdRegistroTray varchar(50) NULL,
    IdRegistroIxvinia varchar(50) NULL,
    Mensagem varchar(max) NULL
);

CREATE TABLE Cli_LogIntegracaoLanriZo (
    Id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    DataLog datetime NULL,
    TipoIntegracao int NULL,
    Sucesso bit NULL DEFAULT 0,
    MensagemErro varchar(max) NULL,
    JsonEnviado varchar(max) NULL,
    JsonRecebido varchar(max) NULL,
    IdRegistroGerado varchar(100) NULL,
    IdRegistroEnviado varchar(100) NULL
);

-- TipoIntegracao: 0 order, 1 invoice. CodOrigem: "<platform order>|<integration>", or the ERP
-- order of an order sent to the platform.
CREATE TABLE tbLogIntegracao (
    IdLogIntegracao int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    IdUsuario int NULL DEFAULT 0,
    DataIntegracao datetime NULL,
    TipoIntegracao int NULL DEFAULT 0,
    FlagSucesso bit NULL DEFAULT 0,
    MensagemErro varchar(max) NULL,
    DadosEntrada varchar(max) NULL,
    IdRegistroGerado int NULL DEFAULT 0,
    CodOrigem varchar(100) NULL DEFAULT ''
);

CREATE TABLE Cli_IntegracaoLanriZo (
    IdPlataforma int NOT NULL,
    IdPedido varchar(50) NULL DEFAULT '',
    DataPedido datetime NULL
);

-- Products, stock, invoices and orders pending publication on a platform.
CREATE TABLE plSincProduto (
    IdProduto int NOT NULL,
    IdPlataforma int NOT NULL,
    DataCriacao datetime NULL DEFAULT GETDATE(),
    FlagAtualizado bit NULL DEFAULT 0
);

CREATE TABLE plSincEstoque (
    IdProduto int NOT NULL,
    IdPlataforma int NOT NULL,
    IdEmpresaEstoque int NOT NULL,
    DataCriacao datetime NULL DEFAULT GETDATE(),
    FlagAtualizado bit NULL DEFAULT 0
);

CREATE TABLE plSincNotaFiscal (
    IdNotaFiscal int NOT NULL,
    IdPlataforma int NOT NULL,
    DataCriacao datetime NULL DEFAULT GETDATE(),
    FlagAtualizado bit NULL DEFAULT 0
);

CREATE TABLE plSincPedido (
    IdPedido int NOT NULL,
    IdPlataforma int NOT NULL,
    DataCriacao datetime NULL DEFAULT GETDATE(),
    FlagAtualizado bit NULL DEFAULT 0
);

-- Companies: the stock company and price group a company uses; its key; its order settings.
CREATE TABLE tbEmpresa (
    IdEmpresa int NOT NULL PRIMARY KEY,
    Nome varchar(60) NULL DEFAULT '',
    IdEmpresaEstoque int NULL,
    IdGrupoPreco int NULL
);

CREATE TABLE fwEmpresa (
    IdEmpresa int NOT NULL PRIMARY KEY,
    ChaveIdentificacao varchar(100) NULL
);

CREATE TABLE ftConfiguracao (
    IdEmpresa int NOT NULL PRIMARY KEY,
    IdTipoContribuintePadrao int NULL
);

CREATE TABLE prMarca (
    IdMarca int NOT NULL PRIMARY KEY,
    Descricao varchar(60) NULL DEFAULT ''
);

CREATE TABLE prGrupo (
    IdGrupo int NOT NULL PRIMARY KEY,
    Descricao varchar(60) NULL DEFAULT '',
    IdGrupoPai int NULL
);

CREATE TABLE prLinha (
    IdLinha varchar(10) NOT NULL PRIMARY KEY,
    Descricao varchar(60) NULL DEFAULT ''
);

CREATE TABLE prClassificacaoNCM (
    IdClassificacao int NOT NULL PRIMARY KEY,
    CodigoNCM varchar(10) NULL DEFAULT '',
    CEST varchar(10) NULL DEFAULT ''
);

-- Dimensions in metres, weights in kg.
CREATE TABLE prProduto (
    IdProduto int NOT NULL PRIMARY KEY,
    Descricao varchar(120) NULL DEFAULT '',
    Aplicacao varchar(max) NULL,
    Complemento varchar(255) NULL,
    Medida varchar(60) NULL,
    NumFabricante varchar(30) NULL,
    NumOriginal varchar(30) NULL,
    IdUnidadeVenda varchar(6) NULL,
    IdMarca int NULL,
    IdGrupo int NULL,
    IdLinha varchar(10) NULL,
    IdClassificacao int NULL,
    PesoBruto numeric(15,4) NULL,
    PesoLiquido numeric(15,4) NULL,
    Altura numeric(15,4) NULL,
    Largura numeric(15,4) NULL,
    Comprimento numeric(15,4) NULL,
    RefSiteIntegracao varchar(50) NULL
);

CREATE TABLE prProdutoStatus (
    IdProduto int NOT NULL,
    IdStatus int NOT NULL
);

-- A product's listing on a platform (RefProdutoSite is the platform's id for it).
CREATE TABLE prProdutoAnuncio (
    IdProdutoAnuncio int NOT NULL PRIMARY KEY,
    IdProduto int NOT NULL,
    IdPlataforma int NOT NULL,
    Titulo varchar(150) NULL,
    Descricao varchar(max) NULL,
    Observacao varchar(max) NULL,
    PalavrasChave varchar(255) NULL,
    RefProdutoSite varchar(50) NULL,
    FlagAtivo bit NULL DEFAULT 1
);

-- Prices of a product in a price group (FlagPrincipal: the group's main price) and promotions.
CREATE TABLE prPrecoProduto (
    IdProduto int NOT NULL,
    IdGrupoPreco int NOT NULL,
    FlagPrincipal bit NULL DEFAULT 0,
    PrecoVenda1 numeric(15,4) NULL,
    PrecoVenda2 numeric(15,4) NULL,
    PrecoVenda3 numeric(15,4) NULL,
    PrecoVenda4 numeric(15,4) NULL,
    PrecoVenda5 numeric(15,4) NULL,
    ValorCustoBruto numeric(15,4) NULL,
    ValorCustoLiquido numeric(15,4) NULL
);

CREATE TABLE prPromocaoProduto (
    IdProduto int NOT NULL,
    IdGrupoPreco int NOT NULL,
    FlagAtiva bit NULL DEFAULT 0,
    PrecoPromocao numeric(15,4) NULL,
    DataHoraCriacao datetime NULL DEFAULT GETDATE(),
    DataValidade datetime NULL
);

CREATE TABLE prCodigoBarras (
    IdProduto int NOT NULL,
    CodigoBarras varchar(14) NOT NULL,
    FlagCodBarrasPrincipal bit NULL DEFAULT 0
);

-- Images of a record: RefTipoOrigem 1 = product, RefIdOrigem its IdProduto; NomeArquivo a URL.
CREATE TABLE tbImagem (
    IdImagem int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    RefTipoOrigem int NOT NULL,
    RefIdOrigem int NOT NULL,
    FlagPrincipal bit NULL DEFAULT 0,
    NomeArquivo varchar(255) NULL DEFAULT ''
);

-- Stock of a product in a stock company, with its costs there. What is available is the stock
-- less what open orders hold (a computed column, SQLite's form: it keeps its type in the view).
CREATE TABLE ceEstoqueProduto (
    IdProduto int NOT NULL,
    IdEmpresaEstoque int NOT NULL,
    QuantEstoque numeric(15,4) NULL DEFAULT 0,
    QuantPedidoAberto numeric(15,4) NULL DEFAULT 0,
    QuantEstoqueDisponivel numeric(15,4) AS (QuantEstoque - QuantPedidoAberto),
    ValorCustoMed numeric(15,4) NULL DEFAULT 0,
    ValorCustoUlt numeric(15,4) NULL DEFAULT 0,
    CONSTRAINT PK_ceEstoqueProduto PRIMARY KEY (IdProduto, IdEmpresaEstoque)
);

CREATE VIEW ViewEstoqueProduto AS
SELECT E.IdProduto, E.IdEmpresaEstoque, E.QuantEstoque, E.QuantPedidoAberto, E.QuantEstoqueDisponivel
  FROM ceEstoqueProduto E;

CREATE TABLE tbCidade (
    IdCidade int NOT NULL PRIMARY KEY,
    Nome varchar(60) NULL DEFAULT '',
    IdEstado varchar(2) NULL DEFAULT ''
);

-- Entities: IdEntidade is the kind's letter and a number ("C000042"); NumCNPJ digits only.
CREATE TABLE tbEntidade (
    IdEntidade varchar(10) NOT NULL PRIMARY KEY,
    IdTipoEntidade char(1) NULL DEFAULT 'C',
    IdTipoContribuinte int NULL DEFAULT 0,
    RazaoSocial varchar(100) NULL DEFAULT '',
    NomeFantasia varchar(100) NULL DEFAULT '',
    TipoPessoa varchar(10) NULL DEFAULT '',
    NumCNPJ varchar(18) NULL DEFAULT '',
    NumInscricaoEstadual varchar(20) NULL DEFAULT '',
    NumInscricaoMunicipal varchar(20) NULL DEFAULT '',
    DataFundacao datetime NULL,
    DataCadastro datetime NULL DEFAULT GETDATE(),
    Logradouro varchar(100) NULL DEFAULT '',
    Numero varchar(10) NULL DEFAULT '',
    Complemento varchar(60) NULL DEFAULT '',
    Bairro varchar(60) NULL DEFAULT '',
    CEP varchar(9) NULL DEFAULT '',
    IdCidade int NULL DEFAULT 0,
    TelefoneCom1 varchar(20) NULL DEFAULT '',
    TelefoneCom2 varchar(20) NULL DEFAULT '',
    TelefoneRes varchar(20) NULL DEFAULT '',
    TelefoneCel varchar(20) NULL DEFAULT '',
    Email varchar(100) NULL DEFAULT '',
    LogradouroCob varchar(100) NULL DEFAULT '',
    NumeroCob varchar(10) NULL DEFAULT '',
    ComplementoCob varchar(60) NULL DEFAULT '',
    BairroCob varchar(60) NULL DEFAULT '',
    CEPCob varchar(9) NULL DEFAULT '',
    IdCidadeCob int NULL,
    TelefoneCob varchar(20) NULL DEFAULT ''
);

-- Orders and their items.
CREATE TABLE ftPedido (
    IdPedido int NOT NULL PRIMARY KEY,
    IdEmpresa int NOT NULL,
    IdEntidade varchar(10) NULL,
    DataFaturamento datetime NULL
);

CREATE TABLE ftPedidoItem (
    IdPedidoItem int NOT NULL PRIMARY KEY,
    IdPedido int NOT NULL,
    IdProduto int NOT NULL,
    QuantPedida numeric(15,4) NULL DEFAULT 0,
    ValorBruto numeric(15,4) NULL DEFAULT 0
);

-- Invoices (TipoMovimento 2 = outgoing), their orders, items, item taxes and electronic files
-- (TipoProtocolo 1 = authorised).
CREATE TABLE fiNotaFiscal (
    IdNotaFiscal int NOT NULL PRIMARY KEY,
    IdEmpresa int NOT NULL,
    TipoMovimento int NULL DEFAULT 0,
    NumeroDocumento int NULL DEFAULT 0,
    Serie varchar(3) NULL DEFAULT '',
    Especie varchar(10) NULL DEFAULT '',
    DataEmissao datetime NULL,
    IdEntidade varchar(10) NULL,
    IdTransportadora varchar(10) NULL,
    ValorProdutos numeric(15,2) NULL DEFAULT 0,
    ValorTotalNota numeric(15,2) NULL DEFAULT 0,
    NFeChaveAcesso varchar(44) NULL DEFAULT ''
);

CREATE TABLE fiNotaFiscalPedido (
    IdNotaFiscal int NOT NULL,
    IdPedido int NOT NULL
);

CREATE TABLE fiNotaFiscalItem (
    IdNotaFiscalItem int NOT NULL PRIMARY KEY,
    IdNotaFiscal int NOT NULL,
    IdProduto int NOT NULL,
    IdPedidoItem int NULL
);

CREATE TABLE fiNotaFiscalItemImposto (
    IdNotaFiscalItemImposto int NOT NULL PRIMARY KEY,
    IdNotaFiscalItem int NOT NULL,
    IdCFOP varchar(5) NULL DEFAULT ''
);

CREATE TABLE fiNotaFiscalEletronica (
    IdNotaFiscal int NOT NULL PRIMARY KEY,
    TipoProtocolo int NULL DEFAULT 0,
    NFeXML varchar(max) NULL
);

-- TrayEcommerce: orders taken from the platform and their items.
CREATE TABLE Cli_TrayIntegracaoPedido (
    IdRegistro int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    IdPlataforma smallint NOT NULL,
    IdPedidoOrigem varchar(20) NULL DEFAULT '',
    DataColeta datetime NULL,
    IdEmpresaPedidoGerado int NULL DEFAULT 0,
    IdPedidoGerado int NULL DEFAULT 0,
    TotalProduto numeric(15,2) NULL DEFAULT 0,
    ValorFrete numeric(15,2) NULL DEFAULT 0,
    ValorDesconto numeric(15,2) NULL DEFAULT 0,
    TotalPedido numeric(15,2) NULL DEFAULT 0,
    Observacoes varchar(max) NULL DEFAULT '',
    NumeroItens int NULL DEFAULT 0,
    XmlJsonPedido varchar(max) NULL,
    JsonPedido varchar(max) NULL,
    CodCondPagto varchar(10) NULL DEFAULT '',
    EmpresaControle int NULL DEFAULT 0,
    CodControle int NULL DEFAULT 0,
    CodRastreio varchar(50) NULL DEFAULT ''
);

CREATE TABLE Cli_TrayIntegracaoPedidoItem (
    IdRegistroItem int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    IdRegistroPedido int NOT NULL,
    IdProdutoIXVINIA int NULL DEFAULT 0,
    IdProdutoSite varchar(20) NULL DEFAULT '',
    Quantidade numeric(15,4) NULL DEFAULT 0,
    ValorUnitario numeric(15,4) NULL DEFAULT 0,
    ValorTotal numeric(15,2) NULL DEFAULT 0
);

-- =============================================================================================
-- Counters of the ERP procedures (ErpProcedimentos.cs)
-- =============================================================================================

-- ProximaSequencia and IncrementaMovEstoque.
CREATE TABLE Sequencias (
    Tabela varchar(30) NOT NULL,
    Empresa int NOT NULL,
    Sequencia int NOT NULL,
    CONSTRAINT PK_Sequencias PRIMARY KEY (Tabela, Empresa)
);

-- ProximaEntidade (ErpWeb): the last number given to each kind of entity.
CREATE TABLE tbTipoEntidade (
    IdTipoEntidade char(1) NOT NULL PRIMARY KEY,
    Descricao varchar(30) NULL,
    SequenciaAtual int NULL
);
