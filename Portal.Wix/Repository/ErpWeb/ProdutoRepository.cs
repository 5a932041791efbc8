/*
 * Reads the products waiting to be sent to the WIX site from the ERP Web database, and writes back
 * the site reference of a product ad. GetProdutosPendentesAtualizacao builds one SQL text with
 * GetSelectPadrao and runs it through Dapper on the shared connection, using the company and
 * platform from IConfigWix. It then turns the dynamic rows into Produto objects through
 * GetDadosListaProduto and GetDadosProdutos. SetRefProdutoSite updates prProdutoAnuncio for one
 * product, ad and platform. Both public methods open the connection when it is closed, leave it
 * open, and on any error write a failed log entry through RegistrarLog before throwing a new
 * Exception that carries the same message.
 */
using Dapper;
using IntegracaoB2B.Common.Helpers;
using IntegracaoB2B.Common.Models.PortalWix;
using Portal.Wix.Models.ErpWeb;
using System.Data;
using System.Text;

namespace Portal.Wix.Repository.ErpWeb
{
    public class ProdutoRepository : IProdutoRepository
    {
        /// <summary>
        /// Shared by both public methods and opened on demand. The code here never closes it, so
        /// its lifetime belongs to whoever supplies it.
        /// </summary>
        private readonly IDbConnection _dbConnection;
        /// <summary>
        /// Supplies IdEmpresa and IdPlataforma for the query parameters, and PrecoVendaSelecionado,
        /// which picks the price column.
        /// </summary>
        private readonly IConfigWix _configWix;
        private readonly ICli_LogIntegracaoWixRepository _cliLogIntegracaoWixRepository;
        public ProdutoRepository(IDbConnection dbConnection, IConfigWix configWix, ICli_LogIntegracaoWixRepository cli_LogIntegracaoWixRepository)
        {
            _dbConnection = dbConnection;
            _configWix = configWix;
            _cliLogIntegracaoWixRepository = cli_LogIntegracaoWixRepository;
        }

        public async Task<List<Produto>> GetProdutosPendentesAtualizacao()
        {
            try
            {
                var sqlSelect = GetSelectPadrao();
                sqlSelect.AppendLine("order by S.IdProduto");

                // Only these two values are sent as parameters. The price column name is written
                // into the SQL text instead.
                var dicParametros = new Dictionary<string, object>()
                {
                    { "@IdEmpresa", _configWix.IdEmpresa },
                    { "@IdPlataforma", _configWix.IdPlataforma }
                };

                if (_dbConnection.State == ConnectionState.Closed)
                {
                    _dbConnection.Open();
                }

                // Dapper returns each row as a dynamic object whose members are the column aliases
                // of the select, and GetDadosProdutos reads them by those names.
                var dynProdutos = await _dbConnection.QueryAsync<dynamic>(sqlSelect.ToString(), dicParametros);

                // The list is built synchronously, and Task.FromResult only wraps it for the
                // awaited return.
                return await Task.FromResult(GetDadosListaProduto(dynProdutos));
            }
            catch (Exception ex)
            {
                // On error, the log entry carries no input data, origin or generated id. It holds
                // only the message, prefixed with the step that failed.
                var cli_LogIntegracaoWix = new Cli_LogIntegracaoWix
                {
                    FlagSucesso = false,
                    MensagemErro = "Erro ao selecionar produtos pendentes: " + ex.Message,
                    XmlDadosEntrada = string.Empty,
                    JsonDadosEntrada = string.Empty,
                    IdRegistroGerado = 0,
                    IdOrigem = string.Empty
                };

                RegistrarLog(cli_LogIntegracaoWix);

                // The caller receives a plain Exception with the logged message, and the original
                // exception is not attached to it. If SalvarLog itself throws, that exception
                // reaches the caller instead.
                throw new Exception(cli_LogIntegracaoWix.MensagemErro);
            }
        }

        /// <summary>
        /// Stores the WIX reference on the ad row that matches the product, ad and platform of
        /// produto. Returns true when at least one row changed and false when none matched. A null
        /// RefProdutoSite fails at Trim, which lands in the catch and is logged and rethrown like a
        /// database error.
        /// </summary>
        public bool SetRefProdutoSite(Produto produto)
        {
            try
            {
                var sqlUpdate = new StringBuilder();
                var dicParametros = new Dictionary<string, object>();

                if (_dbConnection.State == ConnectionState.Closed)
                {
                    _dbConnection.Open();
                }

                //Monta SQL para atualizar a referência do produto no site WIX na tabela de Anúncio de Produto do ERP Web
                sqlUpdate.AppendLine("Update prProdutoAnuncio Set RefProdutoSite = @RefSite ");
                sqlUpdate.AppendLine("Where IdProduto = @IdProduto");
                sqlUpdate.AppendLine("  and IdProdutoAnuncio = @IdAnuncio");
                sqlUpdate.AppendLine("  and IdPlataforma = @IdPlataforma");

                // Trimmed so that spaces around the site reference are not stored.
                dicParametros.Add("@RefSite", produto.RefProdutoSite.Trim());
                dicParametros.Add("@IdProduto", produto.IdProduto);
                dicParametros.Add("@IdAnuncio", produto.IdAnuncio);
                dicParametros.Add("@IdPlataforma", produto.IdPlataforma);

                var retorno = _dbConnection.Execute(sqlUpdate.ToString(), dicParametros);

                // Execute returns the affected row count. For example, it is 0 when IdAnuncio does
                // not belong to IdProduto on that platform, so the method returns false without an
                // error.
                return retorno > 0;
            }
            catch (Exception ex)
            {
                var cli_LogIntegracaoWix = new Cli_LogIntegracaoWix
                {
                    FlagSucesso = false,
                    MensagemErro = "Erro ao atualizar RefProdutoSite do Anúncio: " + ex.Message,
                    XmlDadosEntrada = string.Empty,
                    JsonDadosEntrada = string.Empty,
                    IdRegistroGerado = 0,
                    IdOrigem = string.Empty
                };

                RegistrarLog(cli_LogIntegracaoWix);

                throw new Exception(cli_LogIntegracaoWix.MensagemErro);
            }
        }

        private StringBuilder GetSelectPadrao()
        {
            var sqlSelect = new StringBuilder();

            //O Preço Venda é montado dinâmico
            string colPrecoVenda = $"PrecoVenda{new string($"{_configWix.PrecoVendaSelecionado}".Where(char.IsDigit).ToArray())}";

            // Top 50 applies to the whole union, after the "order by S.IdProduto" appended by the
            // caller, so each call takes the 50 lowest product ids across both pending sets. Union
            // All keeps duplicates, so a product pending in both plSincProduto and plSincEstoque
            // can come back twice; GetDadosListaProduto joins such rows into one product.
            sqlSelect.AppendLine("Select Top 50 S.IdProduto, S.IdProdutoAnuncio, S.IdPlataforma,");
            sqlSelect.AppendLine("       S.Titulo, S.Descricao, IsNull(S.PesoBruto, 0) as PesoBruto, S.PrecoVenda,");
            sqlSelect.AppendLine("       S.CustoLiquido, S.NomeMarca, S.QuantEstoque, S.NumFabricante, ");
            sqlSelect.AppendLine("       S.UnidadeVenda, S.RefProdutoSite, S.PalavrasChave, S.DataCriacao,");
            sqlSelect.AppendLine("       S.NumOriginal, S.Complemento ");
            sqlSelect.AppendLine("from (Select A.IdProduto, A.IdProdutoAnuncio, A.IdPlataforma,");
            // When the ad title or description is null or empty, the product's own description is
            // used, so both fields can carry P.Descricao.
            sqlSelect.AppendLine("             case when Isnull(A.Titulo, '') = '' then P.Descricao else A.Titulo end as Titulo,");
            sqlSelect.AppendLine("             case when Isnull(A.Descricao,'') = '' then P.Descricao else A.Descricao end as Descricao,");
            sqlSelect.AppendLine($"             IsNull(P.PesoBruto, 0) as PesoBruto, IsNull(Preco.{colPrecoVenda}, 0) as PrecoVenda,");
            sqlSelect.AppendLine("             IsNull(Preco.ValorCustoLiquido, 0) as CustoLiquido,");
            // QuantEstoque has no IsNull, so it is NULL when the view has no row for the product
            // at the company's stock site.
            sqlSelect.AppendLine("             IsNull(M.Descricao, 'Sem Marca') as NomeMarca, Estoque.QuantEstoqueDisponivel as QuantEstoque,");
            sqlSelect.AppendLine("             IsNull(P.IdUnidadeVenda, 'UN') as UnidadeVenda, Isnull(A.RefProdutoSite, '') as RefProdutoSite,");
            sqlSelect.AppendLine("             Isnull(A.PalavrasChave,'') as PalavrasChave, Sinc.DataCriacao,");
            sqlSelect.AppendLine("             IsNull(P.NumFabricante, '') as NumFabricante, IsNull(P.NumOriginal, '') as NumOriginal,");
            sqlSelect.AppendLine("             IsNull(P.Complemento, '') as Complemento");
            sqlSelect.AppendLine("        from plSincProduto Sinc");
            // tbEmpresa is joined on the parameter alone, giving the company row whose price group
            // and stock site drive the price and stock joins below.
            sqlSelect.AppendLine("        left join tbEmpresa Emp On Emp.IdEmpresa = @IdEmpresa");
            sqlSelect.AppendLine("        left join prProdutoAnuncio A on A.IdProduto = Sinc.IdProduto");
            sqlSelect.AppendLine("                                   and A.IdPlataforma = Sinc.IdPlataforma");
            sqlSelect.AppendLine("        left join prProduto P on P.IdProduto = A.IdProduto");
            sqlSelect.AppendLine("        left join prMarca M on M.IdMarca = P.IdMarca");
            sqlSelect.AppendLine("        left join prPrecoProduto Preco on Preco.IdProduto = A.IdProduto");
            sqlSelect.AppendLine("                                      and Preco.FlagPrincipal = 1");
            sqlSelect.AppendLine("                                      and Preco.IdGrupoPreco = Emp.IdGrupoPreco");
            sqlSelect.AppendLine("        left join ViewEstoqueProduto Estoque on Estoque.IdProduto = A.IdProduto");
            sqlSelect.AppendLine("                                     and Estoque.IdEmpresaEstoque = Emp.IdEmpresaEstoque");

            sqlSelect.AppendLine("       where Sinc.IdPlataforma = @IdPlataforma");
            sqlSelect.AppendLine("         and Sinc.FlagAtualizado = 0");
            // The ad join is a left join, so this filter drops sync rows whose product has no ad
            // on that platform.
            sqlSelect.AppendLine("         and A.IdProduto is not null");

            sqlSelect.AppendLine("       Union All");

            sqlSelect.AppendLine("       Select A.IdProduto, A.IdProdutoAnuncio, A.IdPlataforma,");
            sqlSelect.AppendLine("              case when Isnull(A.Titulo, '') = '' then P.Descricao else A.Titulo end as Titulo,");
            sqlSelect.AppendLine("\t          case when Isnull(A.Descricao,'') = '' then P.Descricao else A.Descricao end as Descricao,");
            sqlSelect.AppendLine($"\t          IsNull(P.PesoBruto, 0) as PesoBruto, IsNull(Preco.{colPrecoVenda}, 0) as PrecoVenda,");
            sqlSelect.AppendLine("              IsNull(Preco.ValorCustoLiquido, 0) as CustoLiquido,");
            sqlSelect.AppendLine("\t          IsNull(M.Descricao, 'Sem Marca') as NomeMarca, Estoque.QuantEstoqueDisponivel as QuantEstoque,");
            sqlSelect.AppendLine("\t\t\t  IsNull(P.IdUnidadeVenda, 'UN') as UnidadeVenda, Isnull(A.RefProdutoSite, '') as RefProdutoSite,");
            sqlSelect.AppendLine("\t\t\t  Isnull(A.PalavrasChave,'') as PalavrasChave, Sinc1.DataCriacao,");
            sqlSelect.AppendLine("              IsNull(P.NumFabricante, '') as NumFabricante, IsNull(P.NumOriginal, '') as NumOriginal,");
            sqlSelect.AppendLine("              IsNull(P.Complemento, '') as Complemento");
            // Second branch: stock-change entries with the same columns, limited to entries for
            // the company's stock site.
            sqlSelect.AppendLine("        from plSincEstoque Sinc1");
            sqlSelect.AppendLine("        left join tbEmpresa Emp On Emp.IdEmpresa = @IdEmpresa");
            sqlSelect.AppendLine("        left join prProdutoAnuncio A on A.IdProduto = Sinc1.IdProduto");
            sqlSelect.AppendLine("                                   and A.IdPlataforma = Sinc1.IdPlataforma");
            sqlSelect.AppendLine("        left join prProduto P on P.IdProduto = A.IdProduto");
            sqlSelect.AppendLine("        left join prMarca M on M.IdMarca = P.IdMarca");
            sqlSelect.AppendLine("        left join prPrecoProduto Preco on Preco.IdProduto = A.IdProduto ");
            sqlSelect.AppendLine("                                      and Preco.FlagPrincipal = 1");
            sqlSelect.AppendLine("\t\t\t\t        \t\t\t  and Preco.IdGrupoPreco = Emp.IdGrupoPreco");
            sqlSelect.AppendLine("        left join ViewEstoqueProduto Estoque on Estoque.IdProduto = A.IdProduto");
            sqlSelect.AppendLine("                                           and Estoque.IdEmpresaEstoque = Emp.IdEmpresaEstoque");

            sqlSelect.AppendLine("       where Sinc1.IdPlataforma = @IdPlataforma");
            // Because this compares against Emp, every row of this branch is removed when no
            // tbEmpresa row matches @IdEmpresa. The first branch has no such filter and still
            // returns its rows.
            sqlSelect.AppendLine("\t     and Sinc1.IdEmpresaEstoque = Emp.IdEmpresaEstoque");
            sqlSelect.AppendLine("         and Sinc1.FlagAtualizado = 0");
            sqlSelect.AppendLine("\t\t and A.IdProduto is not null) as S ");

            return sqlSelect;
        }

        /// <summary>
        /// Each product becomes one Produto in query order, so an empty result gives an empty
        /// list. Rows of the same product keep the latest DataCriacao.
        /// </summary>
        private List<Produto> GetDadosListaProduto(dynamic dynProdutos)
        {
            var retorno = new List<Produto>();

            foreach (var item in dynProdutos)
            {
                Produto produto = GetDadosProdutos(item);
                // Matching is by IdProduto alone. For a second row of the same product, every
                // field except DataCriacao comes from the row met first. Find scans the list for
                // each row, which stays small because the query returns at most 50 rows.
                var existente = retorno.Find(p => p.IdProduto == produto.IdProduto);
                if (existente == null)
                    retorno.Add(produto);
                else if (produto.DataCriacao > existente.DataCriacao)
                    existente.DataCriacao = produto.DataCriacao;
            }

            return retorno;
        }

        /// <summary>
        /// Maps one dynamic row to a Produto by column alias, with DynamicUtil converting the
        /// values. Atualizado always starts as false.
        /// </summary>
        private Produto GetDadosProdutos(dynamic dnProduto)
        {
            var produto = new Produto();

            produto.IdProduto = DynamicUtil.ToInt(dnProduto.IdProduto);
            produto.IdAnuncio = DynamicUtil.ToInt(dnProduto.IdProdutoAnuncio);
            produto.IdPlataforma = DynamicUtil.ToInt(dnProduto.IdPlataforma);

            produto.Titulo = DynamicUtil.ToString(dnProduto.Titulo);
            produto.Descricao = DynamicUtil.ToString(dnProduto.Descricao);

            //O P.PesoBruto no ERP aceita valores NULL. O peso no WIX deve ser obrigatoriamente maior que zero. 
            produto.PesoBruto = DynamicUtil.ToDecimal(dnProduto.PesoBruto);
            produto.PrecoVenda = DynamicUtil.ToDecimal(dnProduto.PrecoVenda);
            produto.CustoLiquido = DynamicUtil.ToDecimal(dnProduto.CustoLiquido);
            produto.NomeMarca = DynamicUtil.ToString(dnProduto.NomeMarca);
            produto.QuantEstoque = DynamicUtil.ToDecimal(dnProduto.QuantEstoque);
            produto.UnidadeVenda = DynamicUtil.ToString(dnProduto.UnidadeVenda);

            produto.RefProdutoSite = DynamicUtil.ToString(dnProduto.RefProdutoSite);
            produto.PalavrasChave = DynamicUtil.ToString(dnProduto.PalavrasChave);

            produto.Atualizado = false; //Valor default

            // Assigned straight from the dynamic value without DynamicUtil, so a value the
            // property type cannot take fails at run time.
            produto.DataCriacao = dnProduto.DataCriacao;

            produto.NumFabricante = DynamicUtil.ToString(dnProduto.NumFabricante);
            produto.NumOriginal = DynamicUtil.ToString(dnProduto.NumOriginal);
            produto.Complemento = DynamicUtil.ToString(dnProduto.Complemento);

            return produto;
        }

        /// <summary>
        /// Fills the fields shared by both error paths, the local time and the Produto integration
        /// type, then saves the entry through the log repository.
        /// </summary>
        private void RegistrarLog(Cli_LogIntegracaoWix log)
        {
            log.DataLog = DateTime.Now;
            log.TipoIntegracao = TipoIntegracaoEnum.Produto;

            _cliLogIntegracaoWixRepository.SalvarLog(log);
        }
    }
}
