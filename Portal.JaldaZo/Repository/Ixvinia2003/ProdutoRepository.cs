/*
 * Reads products with pending sync rows for the configured platform and writes back site ids and
 * sync flags once they are published. GetProdutosPendentes and GetEstoquePendente run the batch
 * query from GetSelectPadrao. GetListProdutos then maps each row through GetProduto, which runs
 * further per-product queries for brand, similar products and image URLs. Callers store results
 * through the Atualizar methods, and the two sync updates use the DataCriacao captured by the read
 * so that only rows existing then are flagged. All queries share one IDbConnection and the
 * configuration, and public methods log failures via RegistrarLog and rethrow a new Exception
 * holding only the log text.
 */
using Dapper;
using IntegracaoB2B.Common.Helpers;
using IntegracaoB2B.Common.Models.PortalJaldaZo;
using Portal.JaldaZo.Models.Ixvinia2003;
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Threading.Tasks;

namespace Portal.JaldaZo.Repository.Ixvinia2003
{
    public class ProdutoRepository : IProdutoRepository
    {
        /// <summary>
        /// The connection is shared by every query here and is opened on demand by the methods that
        /// check for ConnectionState.Closed. Nothing in this class closes or disposes it, so its
        /// lifetime belongs to whoever injected it.
        /// </summary>
        private readonly IDbConnection _dbConnection;
        /// <summary>
        /// Supplies the company, platform, price column, barcode and promotion switches and the
        /// public image URL that shape the queries below.
        /// </summary>
        private readonly IConfigJaldaZo _configJaldaZo;
        /// <summary>
        /// Receives failure records only through RegistrarLog.
        /// </summary>
        private readonly ILogIntegracaoRepository _logIntegracaoRepository;
        /// <summary>
        /// Only stores the injected dependencies; no connection is opened until the first query.
        /// </summary>
        public ProdutoRepository(IDbConnection dbConnection,
                                 IConfigJaldaZo configJaldaZo,
                                 ILogIntegracaoRepository logIntegracaoRepository)
        {
            _dbConnection = dbConnection;
            _configJaldaZo = configJaldaZo;
            _logIntegracaoRepository = logIntegracaoRepository;
        }

        /// <summary>
        /// Returns one Produto per product that has at least one unflagged SincProduto row and an
        /// announcement on the platform, by running GetSelectPadrao(0) with the five configuration
        /// parameters. Only the query itself is asynchronous. The mapping in GetListProdutos,
        /// including its per-product lookups, runs synchronously afterwards, and Task.FromResult
        /// just wraps the finished list. An empty pending set yields an empty list, not null.
        /// </summary>
        public async Task<List<Produto>> GetProdutosPendentes()
        {
            try
            {
                Dictionary<string, object> par = new Dictionary<string, object>();
                var sql = GetSelectPadrao(0);

                // @Empresa is bound even though the SincProduto branch of the table variable does
                // not use it, because the final select joins Empresas on it to pick the stock and
                // price-list companies.
                par.Add("@Empresa", _configJaldaZo.IdEmpresa);
                par.Add("@CodPlataforma", _configJaldaZo.IdPlataforma);
                par.Add("@IgnorarCodBarrasPrincipal", _configJaldaZo.IgnorarCodBarrasPrincipal);
                par.Add("@CodListaPromocao", _configJaldaZo.CodListaPromocao);
                par.Add("@IgnorarCodListaPromocao", _configJaldaZo.IgnorarCodListaPromocao);

                // Opening only when Closed lets one connection serve the several queries of a
                // batch without reopening between them.
                if (_dbConnection.State == ConnectionState.Closed)
                    _dbConnection.Open();

                // Dapper buffers the rows by default, so the reader is finished before GetProduto
                // starts its own queries on this same connection.
                var lista = await _dbConnection.QueryAsync(sql.ToString(), par);
                return await Task.FromResult(GetListProdutos(lista));
            }
            catch (Exception ex)
            {
                // Chave is empty because the failure concerns the whole batch rather than one
                // product. The rethrown Exception carries only Observacoes, so the original
                // exception type and stack trace do not reach the caller.
                var log = new LogIntegracao()
                {
                    Chave = string.Empty,
                    CodPlataforma = _configJaldaZo.IdPlataforma,
                    Operacao = (int)OperacaoLogEnum.Consulta,
                    Tabela = "ProdutosAnuncio",
                    Observacoes = $"Erro ao obter Anúncios pendentes de atualização: {ex.Message}"
                };
                RegistrarLog(log);
                throw new Exception(log.Observacoes);
            }
        }

        /// <summary>
        /// Same flow as GetProdutosPendentes but with GetSelectPadrao(1), so the pending set comes
        /// from SincEstoqueProduto rows of the configured company's stock company. The returned
        /// Produto objects still carry the full product data, not only stock.
        /// </summary>
        public async Task<List<Produto>> GetEstoquePendente()
        {
            try
            {
                Dictionary<string, object> par = new Dictionary<string, object>();
                var sql = GetSelectPadrao(1);

                par.Add("@Empresa", _configJaldaZo.IdEmpresa);
                par.Add("@CodPlataforma", _configJaldaZo.IdPlataforma);
                par.Add("@IgnorarCodBarrasPrincipal", _configJaldaZo.IgnorarCodBarrasPrincipal);
                par.Add("@CodListaPromocao", _configJaldaZo.CodListaPromocao);
                par.Add("@IgnorarCodListaPromocao", _configJaldaZo.IgnorarCodListaPromocao);

                if (_dbConnection.State == ConnectionState.Closed)
                    _dbConnection.Open();

                var lista = await _dbConnection.QueryAsync(sql.ToString(), par);
                return await Task.FromResult(GetListProdutos(lista));
            }
            catch (Exception ex)
            {
                // Logged under the same table name as the product read; only the message text
                // tells the two reads apart.
                var log = new LogIntegracao()
                {
                    Chave = string.Empty,
                    CodPlataforma = _configJaldaZo.IdPlataforma,
                    Operacao = (int)OperacaoLogEnum.Consulta,
                    Tabela = "ProdutosAnuncio",
                    Observacoes = $"Erro ao obter Anúncios com estoque pendentes de atualização: {ex.Message}"
                };
                RegistrarLog(log);
                throw new Exception(log.Observacoes);
            }
        }

        /// <summary>
        /// Looks up one brand by its trimmed code and maps it to a Marca whose IdSite is read from
        /// the Observacao column, the same column AtualizarMarca writes. A null codMarca throws
        /// inside the try, so it is logged and rethrown like a database error.
        /// </summary>
        public Marca GetMarca(string codMarca)
        {
            try
            {
                var sql = new StringBuilder();
                var par = new Dictionary<string, object>()
                {
                    { "@CodMarca", codMarca.Trim() }
                };

                sql.AppendLine("Select Codigo, ");
                // An empty DescricaoSite falls back to Nome. A NULL DescricaoSite does not compare
                // equal to '' in SQL, so it comes back as NULL rather than being replaced.
                sql.AppendLine(" Case when DescricaoSite = '' then Nome else DescricaoSite end as Descricao,");
                sql.AppendLine("  Observacao as IdSite ");
                sql.AppendLine("from Marcas ");
                sql.AppendLine("where Codigo = @CodMarca");

                if (_dbConnection.State == ConnectionState.Closed)
                    _dbConnection.Open();

                // An unknown code returns null; SincronizarProduto logs it for that product only.
                var dynMarca = _dbConnection.QueryFirstOrDefault(sql.ToString(), par);

                if (dynMarca != null)
                {
                    var marca = new Marca()
                    {
                        Codigo = DynamicUtil.ToString(dynMarca.Codigo),
                        Descricao = DynamicUtil.ToString(dynMarca.Descricao),
                        IdSite = DynamicUtil.ToString(dynMarca.IdSite)
                    };

                    return marca;
                }

                return null;
            }
            catch (Exception ex)
            {
                // CodPlataforma is left unset here because RegistrarLog fills it from the
                // configuration before saving.
                var log = new LogIntegracao()
                {
                    Chave = codMarca,
                    Tabela = "Marcas",
                    Observacoes = $"Erro ao obter Marca no IXVINIA2003: {ex.Message}",
                    Operacao = (int)OperacaoLogEnum.Consulta
                };
                RegistrarLog(log);
                throw new Exception(log.Observacoes);
            }
        }

        /// <summary>
        /// Reads one group by code, converting IdSite with the same DynamicUtil.ToInt flag used for
        /// the nullable numeric columns in GetProduto.
        /// </summary>
        public Grupo GetGrupo(int codGrupo)
        {
            try
            {
                var sql = new StringBuilder();
                var par = new Dictionary<string, object>()
                {
                    { "@CodGrupo", codGrupo }
                };

                sql.AppendLine("Select Codigo, Nome, IdSite ");
                sql.AppendLine("from Grupos ");
                sql.AppendLine("where Codigo = @CodGrupo");

                if (_dbConnection.State == ConnectionState.Closed)
                    _dbConnection.Open();

                // Dapper's QueryFirst throws when no row matches, so an unknown group code ends in
                // the catch block and is logged and rethrown. GetMarca returns null in the same
                // situation.
                var dynGrupo = _dbConnection.QueryFirst(sql.ToString(), par);

                if (dynGrupo != null)
                {
                    var grupo = new Grupo()
                    {
                        Codigo = DynamicUtil.ToInt(dynGrupo.Codigo),
                        Nome = DynamicUtil.ToString(dynGrupo.Nome),
                        IdSite = DynamicUtil.ToInt(dynGrupo.IdSite, true)
                    };

                    return grupo;
                }

                return null;
            }
            catch (Exception ex)
            {
                var log = new LogIntegracao()
                {
                    Chave = codGrupo.ToString(),
                    Tabela = "Grupos",
                    Observacoes = $"Erro ao obter Grupo no IXVINIA2003: {ex.Message}",
                    Operacao = (int)OperacaoLogEnum.Consulta
                };
                RegistrarLog(log);
                throw new Exception(log.Observacoes);
            }
        }

        /// <summary>
        /// Stores the brand's site id in Marcas.Observacao, keyed by Codigo, where GetMarca reads
        /// it back as IdSite. A code with no matching row updates nothing and raises no error.
        /// </summary>
        public void AtualizarMarca(Marca marca)
        {
            try
            {
                var sql = new StringBuilder();
                var par = new Dictionary<string, object>();

                sql.AppendLine("Update Marcas Set Observacao = @IdSite ");
                sql.AppendLine("where Codigo = @Codigo");

                par.Add("@IdSite", marca.IdSite);
                par.Add("@Codigo", marca.Codigo);

                if (_dbConnection.State == ConnectionState.Closed)
                    _dbConnection.Open();

                _dbConnection.Execute(sql.ToString(), par);
            }
            catch (Exception ex)
            {
                // The message names code and site id; e.g. code A1 with id 77 gives "Marca A1-77".
                var log = new LogIntegracao()
                {
                    Chave = marca.Codigo,
                    CodPlataforma = _configJaldaZo.IdPlataforma,
                    Operacao = (int)OperacaoLogEnum.Alteracao,
                    Tabela = "Marcas",
                    Observacoes = $"Erro ao atualizar Id Site da Marca {marca.Codigo}-{marca.IdSite}: {ex.Message}"
                };
                RegistrarLog(log);
                throw new Exception(log.Observacoes);
            }
        }

        /// <summary>
        /// Writes the group's site id to Grupos.IdSite, the column GetGrupo reads. As with brands,
        /// a code with no row updates nothing without an error.
        /// </summary>
        public void AtualizarGrupo(Grupo grupo)
        {
            try
            {
                var sql = new StringBuilder();
                var par = new Dictionary<string, object>();

                sql.AppendLine("Update Grupos Set IdSite = @IdSite ");
                sql.AppendLine("Where Codigo = @Codigo");

                par.Add("@IdSite", grupo.IdSite);
                par.Add("@Codigo", grupo.Codigo);

                if (_dbConnection.State == ConnectionState.Closed)
                    _dbConnection.Open();

                _dbConnection.Execute(sql.ToString(), par);
            }
            catch (Exception ex)
            {
                var log = new LogIntegracao()
                {
                    Chave = grupo.Codigo.ToString(),
                    CodPlataforma = _configJaldaZo.IdPlataforma,
                    Operacao = (int)OperacaoLogEnum.Alteracao,
                    Tabela = "Grupos",
                    Observacoes = $"Erro ao atualizar Id Site do Grupo {grupo.Codigo}-{grupo.IdSite}: {ex.Message}"
                };
                RegistrarLog(log);
                throw new Exception(log.Observacoes);
            }
        }

        /// <summary>
        /// Saves the site reference of the announcement into ProdutosAnuncio.RefProdutoSite. It
        /// matches product, announcement and the configured platform together, so the same product
        /// on another platform is left alone. The reference is trimmed first, and a null
        /// RefProdutoSite throws inside the try and is logged.
        /// </summary>
        public void AtualizarAnuncio(Produto produto)
        {
            try
            {
                var sql = new StringBuilder();
                var par = new Dictionary<string, object>();

                sql.AppendLine("Update ProdutosAnuncio Set RefProdutoSite = @IdSite ");
                sql.AppendLine("Where CodProduto = @IdProduto");
                sql.AppendLine("  and CodAnuncio = @IdAnuncio");
                sql.AppendLine("  and CodPlataforma = @IdPlataforma");

                par.Add("@IdSite", produto.RefProdutoSite.Trim());
                par.Add("@IdProduto", produto.IdProduto);
                par.Add("@IdAnuncio", produto.IdAnuncio);
                par.Add("@IdPlataforma", _configJaldaZo.IdPlataforma);

                if (_dbConnection.State == ConnectionState.Closed)
                    _dbConnection.Open();

                _dbConnection.Execute(sql.ToString(), par);
            }
            catch (Exception ex)
            {
                var log = new LogIntegracao()
                {
                    Chave = $"{produto.IdProduto}|{produto.IdAnuncio}",
                    CodPlataforma = _configJaldaZo.IdPlataforma,
                    Operacao = (int)OperacaoLogEnum.Alteracao,
                    Tabela = "ProdutosAnuncio",
                    Observacoes = $"Erro ao atualizar Anúncio: {ex.Message}"
                };
                RegistrarLog(log);
                throw new Exception(log.Observacoes);
            }
        }

        /// <summary>
        /// Marks the product's pending sync rows on this platform with produto.Atualizado, up to
        /// the moment of produto.DataCriacao.
        /// </summary>
        public void AtualizarSincProduto(Produto produto)
        {
            try
            {
                var sql = new StringBuilder();
                var par = new Dictionary<string, object>();

                sql.AppendLine("Update SincProduto Set FlagAtualizado = @Atualizado ");
                sql.AppendLine("where CodProduto = @CodProduto");
                sql.AppendLine("  and CodPlataforma = @CodPlataforma");
                // Only rows created up to the moment of the read are flagged, so a row created
                // after it stays pending for the next batch. DataCriacao comes from GetDate() in
                // GetSelectPadrao.
                sql.AppendLine("  and DataCriacao <= @DataCriacao");

                // GetProduto always starts Atualizado as false. An unchanged Produto therefore
                // writes 0 and leaves its rows pending; only a caller that sets it to true marks
                // them done.
                par.Add("@Atualizado", produto.Atualizado);
                par.Add("@CodProduto", produto.IdProduto);
                par.Add("@CodPlataforma", _configJaldaZo.IdPlataforma);
                par.Add("@Empresa", _configJaldaZo.IdEmpresa);
                par.Add("@DataCriacao", produto.DataCriacao);

                if (_dbConnection.State == ConnectionState.Closed)
                    _dbConnection.Open();

                _dbConnection.Execute(sql.ToString(), par);
            }
            catch (Exception ex)
            {
                var log = new LogIntegracao()
                {
                    Chave = $"{produto.IdProduto}|{produto.IdAnuncio}",
                    CodPlataforma = _configJaldaZo.IdPlataforma,
                    Operacao = (int)OperacaoLogEnum.Alteracao,
                    Tabela = "SincProduto",
                    Observacoes = $"Erro ao atualizar SincProduto : {ex.Message}"
                };
                RegistrarLog(log);
                throw new Exception(log.Observacoes);
            }
        }

        /// <summary>
        /// Stock counterpart of AtualizarSincProduto. It flags SincEstoqueProduto rows for the
        /// product and platform, limited through the Empresas join to the configured company's
        /// stock company, the same filter GetSelectPadrao(1) uses to select them. Rows created
        /// after DataCriacao stay pending for the next stock batch.
        /// </summary>
        public void AtualizarSincEstoque(Produto produto)
        {
            try
            {
                var sql = new StringBuilder();
                var par = new Dictionary<string, object>();

                sql.AppendLine("Update Sinc Set FlagAtualizado = @Atualizado ");
                sql.AppendLine(" from SincEstoqueProduto Sinc ");
                // The join condition is not tied to the Sinc row; it only brings in
                // E.EmpresaEstoque for the filter below, so an unknown company code updates
                // nothing.
                sql.AppendLine(" inner join Empresas E on E.Codigo = @Empresa ");
                sql.AppendLine("where Sinc.CodProduto = @CodProduto");
                sql.AppendLine("  and Sinc.CodPlataforma = @CodPlataforma");
                sql.AppendLine("  and Sinc.EmpresaEstoque = E.EmpresaEstoque");
                sql.AppendLine("  and Sinc.DataCriacao <= @DataCriacao");

                par.Add("@Atualizado", produto.Atualizado);
                par.Add("@CodProduto", produto.IdProduto);
                par.Add("@CodPlataforma", _configJaldaZo.IdPlataforma);
                par.Add("@Empresa", _configJaldaZo.IdEmpresa);
                par.Add("@DataCriacao", produto.DataCriacao);

                // Precondition: the connection must already be open, as it is after a batch read
                // on this instance, because no open is attempted here.
                _dbConnection.Execute(sql.ToString(), par);
            }
            catch (Exception ex)
            {
                var log = new LogIntegracao()
                {
                    Chave = $"{produto.IdProduto}|{produto.IdAnuncio}",
                    CodPlataforma = _configJaldaZo.IdPlataforma,
                    Operacao = (int)OperacaoLogEnum.Alteracao,
                    Tabela = "SincEstoqueProduto",
                    Observacoes = $"Erro ao atualizar SincEstoqueProduto : {ex.Message}"
                };
                RegistrarLog(log);
                throw new Exception(log.Observacoes);
            }
        }

        private StringBuilder GetSelectPadrao(int tipoSelect = 0)
        {
            // The price column is picked by configuration and written into the text because a SQL
            // parameter cannot name a column. With PrecoSelecionado 2, both price joins read
            // PrecoVenda2.
            var precoColuna = $"PrecoVenda{_configJaldaZo.PrecoSelecionado}";

            var sql = new StringBuilder();

            sql.AppendLine("Declare @TabTemp Table(CodProduto int, DataCriacao DateTime);");
            sql.AppendLine("");
            sql.AppendLine("Insert into @TabTemp(CodProduto, DataCriacao)");

            if (tipoSelect == 1)
            {
                sql.AppendLine("   Select Sinc.CodProduto, Sinc.DataCriacao");
                sql.AppendLine("     from SincEstoqueProduto Sinc");
                sql.AppendLine("   left join Empresas Emp on Emp.Codigo = @Empresa");
                sql.AppendLine("   left join ProdutosAnuncio Anuncio on Anuncio.CodProduto = Sinc.CodProduto");
                sql.AppendLine("                                    and Anuncio.CodPlataforma = Sinc.CodPlataforma");
                sql.AppendLine("    where Sinc.CodPlataforma = @CodPlataforma");
                // With the left join on Empresas, this equality keeps a row only when the company
                // exists and its EmpresaEstoque matches the row's stock company.
                sql.AppendLine("      and Sinc.EmpresaEstoque = Emp.EmpresaEstoque");
                sql.AppendLine("      and Sinc.FlagAtualizado = 0");
                // Together with the left join, this test keeps only products announced on the same
                // platform, so the join behaves like an inner join; the SincProduto branch does
                // the same.
                sql.AppendLine("      and Anuncio.CodProduto is not null");
            }
            else
            {
                sql.AppendLine("   Select Sinc.CodProduto, Sinc.DataCriacao");
                sql.AppendLine("     from SincProduto Sinc");
                sql.AppendLine("   left join ProdutosAnuncio Anuncio on Anuncio.CodProduto = Sinc.CodProduto");
                sql.AppendLine("                                    and Anuncio.CodPlataforma = Sinc.CodPlataforma");
                sql.AppendLine("    where Sinc.CodPlataforma = @CodPlataforma");
                sql.AppendLine("      and Sinc.FlagAtualizado = 0");
                sql.AppendLine("      and Anuncio.CodProduto is not null");
            }

            sql.AppendLine("");
            sql.AppendLine("Select A.CodProduto as IdProduto, A.CodAnuncio as IdAnuncio, A.CodPlataforma as IdPlataforma, A.RefProdutoSite,");
            sql.AppendLine("       Case when A.Descricao = '' then Prod.Descricao else A.Descricao end Descricao,");
            sql.AppendLine("       Case when A.RefComercial = '' then Prod.Aplicacao else A.RefComercial end as DescricaoDetalhada,");
            sql.AppendLine("       A.RefTecnica as PalavrasChave, ");
            sql.AppendLine("       Case when A.NumFabricante = '' then Prod.NumFabricante else A.NumFabricante end NumFabricante,");
            sql.AppendLine("       Est.DiasEntregaCompra as Disponibilidade, Prod.PrazoGarantia as Garantia,");
            sql.AppendLine("       Prod.CodMarca, Prod.CodGrupo, Est.QuantEstoque, Est.EstoqueMinimo,");
            // With @IgnorarCodBarrasPrincipal = 1, Top 1 may pick any barcode of the product,
            // since no order is given; with 0, only a principal one qualifies. No match gives an
            // empty string instead of NULL.
            sql.AppendLine("       IsNull((Select Top 1 CodigoBarra from CodigoBarraProdutos");
            sql.AppendLine("                where CodProduto = A.CodProduto");
            sql.AppendLine("                  and (@IgnorarCodBarrasPrincipal = 1 or");
            sql.AppendLine("                      (@IgnorarCodBarrasPrincipal = 0 and FlagPrincipal = 1))), '') as CodigoBarras,");
            sql.AppendLine("       ClasFis.NumClassificacao as CodigoNCM, Prod.PesoBruto,");
            // Missing list prices become 0, so a product without a principal price list is still
            // returned, with PrecoVenda 0.
            sql.AppendLine($"      Coalesce(ListaPreco.{precoColuna}, 0) as PrecoVenda, ");
            sql.AppendLine($"      Coalesce(ListaPromocao.{precoColuna}, 0) as PrecoPromocional,");
            // When no promotion applies, the start date falls back to 2000-01-01 and the end date
            // to 9999-12-31, so consumers always receive two dates while PrecoPromocional is 0.
            sql.AppendLine("       Coalesce(LPP.DataCriacao, Cast('2000-01-01' as DateTime)) as DataInicioPromocao,");
            sql.AppendLine("       Coalesce(ListaPromocao.DataValidade, Cast('9999-12-31' as DateTime)) as DataTerminoPromocao,");
            sql.AppendLine("       Prod.Altura, Prod.Largura, Prod.Comprimento, A.IdCategoriaSite as CategoriasSite,");
            sql.AppendLine("       A.AjustePreco, Prod.Aplicacao, GetDate() as DataCriacao ");
            // Grouping the table variable by product collapses several pending rows of one product
            // into a single output row. For example, three unflagged rows for product 10 give one
            // Produto, and the later sync update flags all three through the DataCriacao bound.
            sql.AppendLine("from (Select T.CodProduto from @TabTemp T Group by T.CodProduto) TempAux ");
            sql.AppendLine("left join ProdutosAnuncio A on A.CodProduto = TempAux.CodProduto");
            sql.AppendLine("                           and A.CodPlataforma = @CodPlataforma ");
            sql.AppendLine("left join Empresas Emp on Emp.Codigo = @Empresa");
            sql.AppendLine("left join Produtos Prod on Prod.Codigo = A.CodProduto ");
            sql.AppendLine("left join EstoqueProduto Est on Est.CodProduto = A.CodProduto ");
            sql.AppendLine("                            and Est.Empresa = Emp.EmpresaEstoque ");
            sql.AppendLine("left join ClassFiscais ClasFis on ClasFis.Codigo = Prod.CodClassFiscal ");
            sql.AppendLine("left join ViewItemListaPreco ListaPreco on ListaPreco.Codigo = Prod.Codigo ");
            sql.AppendLine("                                       and ListaPreco.FlagPrincipal = 1");
            sql.AppendLine("                                       and ListaPreco.Empresa = Emp.EmpresaListaPreco");
            sql.AppendLine("left join ViewItemListaPreco ListaPromocao on ListaPromocao.Codigo = Prod.Codigo ");
            sql.AppendLine("                                          and ListaPromocao.Empresa = Emp.EmpresaListaPreco");
            sql.AppendLine("                                          and ListaPromocao.FlagPromocao = 1");
            // A promotion list matches when list codes are ignored or when a positive
            // @CodListaPromocao names it, so with @IgnorarCodListaPromocao = 0 and
            // @CodListaPromocao 0 no promotion matches. It must also be unexpired and not sold
            // out. QuantPromocao 50 with QuantVendida 50 excludes it, while QuantPromocao 0 sets
            // no quantity limit.
            sql.AppendLine("                                          and (@IgnorarCodListaPromocao = 1 or");
            sql.AppendLine("                                              (@IgnorarCodListaPromocao = 0 and @CodListaPromocao > 0 and");
            sql.AppendLine("                                               ListaPromocao.CodLista = @CodListaPromocao))");
            sql.AppendLine("                                          and (ListaPromocao.DataValidade is null or");
            sql.AppendLine("                                              (ListaPromocao.DataValidade is not null and");
            sql.AppendLine("                                              ListaPromocao.DataValidade >= GETDATE()))");
            sql.AppendLine("                                          and (ListaPromocao.QuantPromocao = 0");
            sql.AppendLine("                                               or ListaPromocao.QuantVendida < ListaPromocao.QuantPromocao)");
            // LPP is the header of the matched promotion list and is used only for its creation
            // date as the promotion start.
            sql.AppendLine("left join ListaPreco LPP on LPP.Codigo = ListaPromocao.CodLista");
            sql.AppendLine("                        and LPP.Empresa = ListaPromocao.Empresa ");
            // The announcement is joined again for the platform in this statement, so rows without
            // one are dropped here as well.
            sql.AppendLine("where A.CodProduto is not null");

            return sql;
        }

        /// <summary>
        /// Maps each row in order through GetProduto and skips null results, which GetProduto
        /// returns only for a null row.
        /// </summary>
        private List<Produto> GetListProdutos(IEnumerable<dynamic> dynLista)
        {
            var lista = new List<Produto>();

            foreach (var item in dynLista)
            {
                dynamic dynProduto = GetProduto(item);
                if (dynProduto != null)
                {
                    lista.Add(dynProduto);
                }
            }

            return lista;
        }

        /// <summary>
        /// Converts one batch row into a Produto, cleaning the text fields and adding brand,
        /// similar products and image URLs. That takes up to three extra queries per product, so a
        /// batch of n products costs up to 3n more round trips on the shared connection.
        /// </summary>
        private Produto GetProduto(dynamic dynProduto)
        {
            if (dynProduto == null)
                return null;

            int idProduto = DynamicUtil.ToInt(dynProduto.IdProduto);
            var quantEstoque = DynamicUtil.ToDecimal(dynProduto.QuantEstoque, true);

            // Negative stock is sent as zero: -3 becomes 0, while 2.5 stays 2.5.
            if (quantEstoque < 0)
                quantEstoque = 0;

            string aplicacao = DynamicUtil.ToString(dynProduto.Aplicacao, true);
            string descricaoCompleta = DynamicUtil.ToString(dynProduto.DescricaoDetalhada, true);
            string descricao = DynamicUtil.ToString(dynProduto.Descricao, true);
            string palavraChave = DynamicUtil.ToString(dynProduto.PalavrasChave, true);
            string codMarca = DynamicUtil.ToString(dynProduto.CodMarca, true);
            // A database error in the brand lookup throws out of GetListProdutos. That fails the
            // whole pending batch, which is then logged a second time by the caller's catch.
            var marca = GetMarca(codMarca);

            // Backslashes and the platform's newline sequence become spaces in the four text
            // fields, and Aplicacao also loses double quotes, so "A\B" becomes "A B". On Windows
            // that sequence is \r\n, so a lone \n is kept.
            aplicacao = aplicacao.Replace(@"\", " ").Replace(Environment.NewLine, " ").Replace("\"", "");
            descricaoCompleta = descricaoCompleta.Replace(@"\", " ").Replace(Environment.NewLine, " ");
            descricao = descricao.Replace(@"\", " ").Replace(Environment.NewLine, " ");
            palavraChave = palavraChave.Replace(@"\", " ").Replace(Environment.NewLine, " ");

            // Both lookups return null rather than an empty list when nothing is found or the
            // query fails, so Similares and Imagens may be null.
            List<string> listaSimilares = ObterSimilares(idProduto);

            List<string> listaImagens = ObterImagens(idProduto);

            var produto = new Produto()
            {
                IdProduto = idProduto,
                IdAnuncio = DynamicUtil.ToInt(dynProduto.IdAnuncio),
                IdPlataforma = DynamicUtil.ToInt(dynProduto.IdPlataforma),
                RefProdutoSite = DynamicUtil.ToString(dynProduto.RefProdutoSite),
                Descricao = descricao,
                DescricaoCompleta = descricaoCompleta,
                PalavrasChaves = palavraChave,
                NumFabricante = DynamicUtil.ToString(dynProduto.NumFabricante),
                Disponibilidade = DynamicUtil.ToInt(dynProduto.Disponibilidade, true),
                Garantia = DynamicUtil.ToInt(dynProduto.Garantia, true),
                CodMarca = codMarca,
                Marca = marca,
                Similares = listaSimilares,
                CodGrupo = DynamicUtil.ToInt(dynProduto.CodGrupo, true),
                QuantEstoque = quantEstoque,
                EstoqueMinimo = DynamicUtil.ToDecimal(dynProduto.EstoqueMinimo, true),
                CodigoBarras = DynamicUtil.ToString(dynProduto.CodigoBarras),
                CodigoNCM = DynamicUtil.ToString(dynProduto.CodigoNCM),
                PesoBruto = DynamicUtil.ToDecimal(dynProduto.PesoBruto, true),
                PrecoVenda = DynamicUtil.ToDecimal(dynProduto.PrecoVenda, true),
                PrecoPromocional = DynamicUtil.ToDecimal(dynProduto.PrecoPromocional, true),
                DataInicioPromocao = DynamicUtil.ToDateTime(dynProduto.DataInicioPromocao),
                DataTerminoPromocao = DynamicUtil.ToDateTime(dynProduto.DataTerminoPromocao),
                Altura = DynamicUtil.ToDecimal(dynProduto.Altura, true),
                Largura = DynamicUtil.ToDecimal(dynProduto.Largura, true),
                Comprimento = DynamicUtil.ToDecimal(dynProduto.Comprimento, true),
                CategoriasSite = DynamicUtil.ToString(dynProduto.CategoriasSite, true),
                Imagens = listaImagens,
                Aplicacao = aplicacao,
                AjustePreco = DynamicUtil.ToDecimal(dynProduto.AjustePreco, true),
                Atualizado = false,
                // Taken as read, milliseconds included: it bounds the sync rows flagged later.
                DataCriacao = dynProduto.DataCriacao
            };

            return produto;
        }

        /// <summary>
        /// Stamps the current local time, resets IdLog to 0 and sets the configured platform,
        /// overwriting any CodPlataforma the caller set, then saves the record. A failure while
        /// saving is swallowed, so a logging error never replaces the exception the caller is about
        /// to throw.
        /// </summary>
        private void RegistrarLog(LogIntegracao log)
        {
            try
            {
                log.DataLog = DateTime.Now;
                log.IdLog = 0;
                log.CodPlataforma = _configJaldaZo.IdPlataforma;

                _logIntegracaoRepository.Salvar(log);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns the manufacturer numbers of the other products that share this product's
        /// CodSimilaridade, excluding the product itself. The list is created only when the first
        /// row arrives, so no similar products gives null. A query error also gives null instead of
        /// failing the batch.
        /// </summary>
        private List<string> ObterSimilares(int idProduto)
        {
            try
            {
                var par = new Dictionary<string, object>()
                {
                    { "@Codigo", idProduto }
                };

                var sql = new StringBuilder();

                sql.AppendLine("Select P.NumFabricante ");
                sql.AppendLine("from ProdutosSimilares PS ");
                sql.AppendLine("left join Produtos P on P.Codigo = PS.CodProduto ");
                // If the product has no row in Produtos or its CodSimilaridade is NULL, the
                // subquery yields NULL and the comparison matches no rows.
                sql.AppendLine("where PS.CodSimilaridade = (Select CodSimilaridade from Produtos");
                sql.AppendLine("                             where Codigo = @Codigo) ");
                sql.AppendLine("  and PS.CodProduto <> @Codigo");

                if (_dbConnection.State == ConnectionState.Closed)
                    _dbConnection.Open();

                var listaSim = _dbConnection.Query(sql.ToString(), par, buffered: true);
                List<string> lista = null;


                if (listaSim != null)
                {
                    foreach (var item in listaSim)
                    {
                        if (lista == null)
                            lista = new List<string>();

                        // Because of the left join, an entry whose product is missing still
                        // reaches this line with a NULL NumFabricante and is added after
                        // conversion.
                        lista.Add(DynamicUtil.ToString(item.NumFabricante));
                    }

                    return lista;
                }

                return null;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Builds public image URLs from the product id and a running number, not from the stored
        /// Caminho values; the query only decides how many URLs there are. With two rows for
        /// product 42, the result is the configured URL followed by "/42_1.jpg" and then
        /// "/42_2.jpg".
        /// </summary>
        private List<string> ObterImagens(int idProduto)
        {
            try
            {
                // Without a configured public URL, no query is made and the product gets no
                // images.
                if (string.IsNullOrEmpty(_configJaldaZo.UrlPublicaImagem))
                    return null;

                var par = new Dictionary<string, object>()
                {
                    { "@Codigo", idProduto }
                };
                var sql = "Select Caminho from ImagemProduto where CodProduto = @Codigo";

                if (_dbConnection.State == ConnectionState.Closed)
                    _dbConnection.Open();

                var lista = _dbConnection.Query<string>(sql, par, buffered: true);
                List<string> listaRetorno = null;
                // The counter is raised before use, so numbering starts at 1 for the first row.
                short nroImagem = 0;

                if (lista != null)
                {
                    string nomeFoto = string.Empty;

                    foreach (var item in lista)
                    {
                        if (listaRetorno == null)
                            listaRetorno = new List<string>();

                        nroImagem++;
                        nomeFoto = $"{idProduto}_{nroImagem}";

                        listaRetorno.Add($"{_configJaldaZo.UrlPublicaImagem}/{nomeFoto}.jpg");
                    }
                }

                // Null here means no image rows were found, because the list is created only on
                // the first row.
                return listaRetorno;
            }
            catch
            {
                // Any error gives null, so an image lookup never stops the product from being
                // built.
                return null;
            }
        }
    }
}
