-- Stand-in for the ERP's SQL Server database (stubs/SqlServer): the tables, columns and views that
-- the portals' SQL reads and writes, in SQL Server's types. SqlConnection lays this schema on a
-- database file that has no tables yet (IDENTITY, varchar(max), GETDATE() and the collation are
-- taken to SQLite by the same translation as the portals' SQL). No rows: a run fills what it needs.
-- A new table or column goes here as a job's SQL comes to need it.

-- JaldaZo (003): integration log.
CREATE TABLE LogIntegracaoECommerce (
    IdLog int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    CodPlataforma int NULL,
    DataLog datetime NULL,
    Tabela varchar(50) NULL,
    Operacao int NULL,
    Observacoes varchar(max) NULL,
    Chave varchar(100) NULL
);

-- Products and stock pending publication on a platform.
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

CREATE TABLE Empresas (
    Codigo int NOT NULL PRIMARY KEY,
    Nome varchar(60) NULL,
    EmpresaEstoque int NULL,
    EmpresaListaPreco int NULL
);

CREATE TABLE Marcas (
    Codigo varchar(10) NOT NULL PRIMARY KEY,
    Nome varchar(60) NULL,
    DescricaoSite varchar(60) NULL,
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

CREATE TABLE Produtos (
    Codigo int NOT NULL PRIMARY KEY,
    Descricao varchar(120) NULL,
    Aplicacao varchar(max) NULL,
    NumFabricante varchar(30) NULL,
    PrazoGarantia int NULL,
    CodMarca varchar(10) NULL,
    CodGrupo int NULL,
    CodClassFiscal int NULL,
    CodSimilaridade int NULL,
    PesoBruto numeric(15,4) NULL,
    Altura numeric(15,4) NULL,
    Largura numeric(15,4) NULL,
    Comprimento numeric(15,4) NULL
);

-- A product's listing on a platform (RefProdutoSite is the platform's id for it).
CREATE TABLE ProdutosAnuncio (
    CodProduto int NOT NULL,
    CodAnuncio int NOT NULL,
    CodPlataforma int NOT NULL,
    Descricao varchar(120) NULL,
    RefComercial varchar(max) NULL,
    RefTecnica varchar(500) NULL,
    NumFabricante varchar(30) NULL,
    RefProdutoSite varchar(60) NULL,
    IdCategoriaSite varchar(60) NULL,
    AjustePreco numeric(7,2) NULL,
    CONSTRAINT PK_ProdutosAnuncio PRIMARY KEY (CodProduto, CodAnuncio, CodPlataforma)
);

CREATE TABLE EstoqueProduto (
    Empresa int NOT NULL,
    CodProduto int NOT NULL,
    QuantEstoque numeric(15,4) NULL,
    EstoqueMinimo numeric(15,4) NULL,
    DiasEntregaCompra int NULL,
    CONSTRAINT PK_EstoqueProduto PRIMARY KEY (Empresa, CodProduto)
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

CREATE TABLE ImagemProduto (
    CodProduto int NOT NULL,
    Caminho varchar(255) NULL
);

-- Price lists of a company (a promotion is a list flagged FlagPromocao) and their items.
CREATE TABLE ListaPreco (
    Empresa int NOT NULL,
    Codigo int NOT NULL,
    Descricao varchar(60) NULL,
    FlagPrincipal bit NOT NULL DEFAULT 0,
    FlagPromocao bit NOT NULL DEFAULT 0,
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
    QuantPromocao numeric(15,4) NOT NULL DEFAULT 0,
    QuantVendida numeric(15,4) NOT NULL DEFAULT 0,
    CONSTRAINT PK_ItemListaPreco PRIMARY KEY (Empresa, CodLista, CodProduto)
);

-- One row per product and list: Codigo is the product, Empresa and CodLista the list.
CREATE VIEW ViewItemListaPreco AS
SELECT I.CodProduto AS Codigo, I.Empresa, I.CodLista, L.FlagPrincipal, L.FlagPromocao, L.DataValidade,
       I.QuantPromocao, I.QuantVendida,
       I.PrecoVenda1, I.PrecoVenda2, I.PrecoVenda3, I.PrecoVenda4, I.PrecoVenda5
  FROM ItemListaPreco I
 INNER JOIN ListaPreco L ON L.Empresa = I.Empresa AND L.Codigo = I.CodLista;

-- The counters of ProximaSequencia and IncrementaMovEstoque (ErpProcedimentos.cs).
CREATE TABLE Sequencias (
    Tabela varchar(30) NOT NULL,
    Empresa int NOT NULL,
    Sequencia int NOT NULL,
    CONSTRAINT PK_Sequencias PRIMARY KEY (Tabela, Empresa)
);

-- The counter of ProximaEntidade.
CREATE TABLE tbTipoEntidade (
    IdTipoEntidade char(1) NOT NULL PRIMARY KEY,
    Descricao varchar(30) NULL,
    SequenciaAtual int NULL
);
