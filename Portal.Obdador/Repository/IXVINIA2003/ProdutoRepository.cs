/*
 * Reads products waiting to be sent to the configured sales platform, writes back the site's
 * product id and the sync flag, and looks up stock and pricing data for order items, all through
 * Dapper on one injected connection. GetProdutosPendentes builds its query on MontaSelectPrincipal
 * and maps each row to a Produto through ConverterDynamicParaLista and GetLayoutProduto. A product
 * stays pending while its SincProduto row has FlagAtualizado = 0, until AtualizarSincProduto or
 * AtualizarSincProdutoTodos sets it to 1. Platform and company come from IConfigObdador in every
 * query, and failures in the reading and listing-update methods are recorded through RegistrarLog.
 */
using Dapper;
using IntegracaoB2B.Common.Helpers;
using IntegracaoB2B.Common.Models.PortalObdador;
using Portal.Obdador.Models.IXVINIA2003;
using System.Data;
using System.Net;
using System.Text;

namespace Portal.Obdador.Repository.IXVINIA2003
{
    /// <summary>
    /// Reads and updates product synchronisation data for the platform set in IConfigObdador, all
    /// on one shared connection.
    /// </summary>
    public class ProdutoRepository : IProdutoRepository
    {
        /// <summary>
        /// Shared by every method; each opens it only when it is closed, and none of these methods
        /// closes it again.
        /// </summary>
        readonly IDbConnection _dbConnection;
        readonly IConfigObdador _configObdador;
        readonly ILogIntegracaoRepository _logIntegracaoRepository;

        public ProdutoRepository(IDbConnection dbconnection, IConfigObdador configObdador, ILogIntegracaoRepository logIntegracaoRepository)
        {
            _dbConnection = dbconnection;
            _configObdador = configObdador;
            _logIntegracaoRepository = logIntegracaoRepository;
        }

        /// <summary>
        /// Returns at most 99 pending products that have an active listing on the configured
        /// platform, mapped to Produto; on any failure it logs a Recebimento entry and throws an
        /// exception carrying the logged message.
        /// </summary>
        public async Task<List<Produto>> GetProdutosPendentes()
        {
            try
            {
                //Obtem os produtos pendentes de sincronização.
                var sbSql = new StringBuilder();
                var parameters = new Dictionary<string, object>();

                // The base select joins Empresas on @Empresa, so that parameter has to be supplied
                // below even though these Where lines never use it.
                sbSql = MontaSelectPrincipal();
                sbSql.AppendLine("Where S.FlagAtualizado = 0");
                sbSql.AppendLine("  and S.CodPlataforma = @Plataforma");
                // Sync rows whose product has no listing on this platform are dropped here, so
                // they would stay pending forever; AtualizarSincProdutoTodos marks those as
                // updated.
                sbSql.AppendLine("  and Anuncio.CodProduto is not null");
                sbSql.AppendLine("  and Anuncio.StatusAtivoSite = 1");

                parameters.Add("@Empresa", _configObdador.IdEmpresa);
                parameters.Add("@Plataforma", _configObdador.CodigoPlataforma);

                if (_dbConnection.State == ConnectionState.Closed)
                    _dbConnection.Open();

                var produtos = await _dbConnection.QueryAsync<object>(sbSql.ToString(), parameters);
                return await Task.FromResult(ConverterDynamicParaLista(produtos));
            }
            catch (Exception ex)
            {
                var logInt = new LogIntegracao()
                {
                    Operacao = (int)LogIntegracao.eTipoOperacaoIntegracao.Recebimento,
                    Observacoes = $"Erro ao obter Produtos pendentes: {ex.Message}",
                    Chave = string.Empty
                };
                RegistrarLog(logInt);
                // The log is written before throwing, so the caller gets the same text that was
                // stored in the integration log.
                throw new Exception(logInt.Observacoes);
            }
        }

        /// <summary>
        /// Stores the site's product id on the listing row matched by product, listing and
        /// platform; a failure is logged as an Envio entry and rethrown with the logged message.
        /// </summary>
        public void AtualizarAnuncio(Produto produto)
        {
            try
            {
                //O RefProduto corresponde ao Id do produto no site
                var sbSql = new StringBuilder();
                var parameters = new Dictionary<string, object>();

                sbSql.AppendLine($"Update ProdutosAnuncio Set RefProdutoSite = @IdSite ");
                sbSql.AppendLine("Where CodProduto = @Produto");
                sbSql.AppendLine("  and CodAnuncio = @Anuncio");
                sbSql.AppendLine("  and CodPlataforma = @Plataforma");

                parameters.Add("@Produto", produto.Codigo);
                parameters.Add("@Anuncio", produto.CodAnuncio);
                parameters.Add("@IdSite", produto.RefProdutoSite);
                parameters.Add("@Plataforma", _configObdador.CodigoPlataforma);

                if (_dbConnection.State == ConnectionState.Closed)
                    _dbConnection.Open();

                _dbConnection.Execute(sbSql.ToString(), parameters);
            }
            catch (Exception ex)
            {
                // The key joins product and listing codes, so product 15 with listing 2 is logged
                // as "15|2".
                var logInt = new LogIntegracao()
                {
                    Operacao = (int)LogIntegracao.eTipoOperacaoIntegracao.Envio,
                    Observacoes = $"Erro ao atualizar RefProdutoSite do Anúncio: {ex.Message}",
                    Chave = $"{produto.Codigo}|{produto.CodAnuncio}"
                };
                RegistrarLog(logInt);
                throw new Exception(logInt.Observacoes);
            }
        }

        /// <summary>
        /// Sets FlagAtualizado to 1 on the product's sync row for this platform only, so the next
        /// GetProdutosPendentes call no longer returns it; the same product on another platform is
        /// untouched.
        /// </summary>
        public void AtualizarSincProduto(Produto produto)
        {
            try
            {
                var sbSql = new StringBuilder();
                var parameters = new Dictionary<string, object>();

                sbSql.AppendLine("Update SincProduto Set FlagAtualizado = 1 ");
                sbSql.AppendLine("Where CodProduto = @Produto ");
                sbSql.AppendLine("  and CodPlataforma = @Plataforma");

                parameters.Add("@Produto", produto.Codigo);
                parameters.Add("@Plataforma", _configObdador.CodigoPlataforma);

                if (_dbConnection.State == ConnectionState.Closed)
                    _dbConnection.Open();

                _dbConnection.Execute(sbSql.ToString(), parameters);
            }
            catch (Exception ex)
            {
                _ = ex.Message;
            }
        }

        /// <summary>
        /// Marks as updated, in one statement, every sync row of this platform whose product has no
        /// ProdutosAnuncio row for the same platform.
        /// </summary>
        public void AtualizarSincProdutoTodos()
        {
            try
            {
                var sbSql = new StringBuilder();
                var parameters = new Dictionary<string, object>()
                {
                    {"@Plataforma", _configObdador.CodigoPlataforma }
                };

                sbSql.AppendLine("Update SincProduto Set FlagAtualizado = 1 ");
                sbSql.AppendLine("Where CodPlataforma = @Plataforma");
                // The correlated subquery compares both product and platform, so a listing on a
                // different platform does not keep the row pending.
                sbSql.AppendLine("  and not Exists(Select CodProduto from ProdutosAnuncio");
                sbSql.AppendLine("                  where CodProduto = SincProduto.CodProduto ");
                sbSql.AppendLine("                    and CodPlataforma = SincProduto.CodPlataforma)");

                if (_dbConnection.State == ConnectionState.Closed)
                    _dbConnection.Open();

                _dbConnection.Execute(sbSql.ToString(), parameters);
            }
            catch (Exception ex)
            {
                _ = ex.Message;
            }
        }

        /// <summary>
        /// Returns a dynamic object with CodProduto, Status, QuantDisponivel and Mensagem instead
        /// of throwing, so callers read the outcome from Status.
        /// </summary>
        public async Task<dynamic> GetEstoqueProduto(int codProduto)
        {
            try
            {
                var sbSql = new StringBuilder();
                var parameters = new Dictionary<string, object>();

                // Available quantity is stock minus reserved; for example 10 in stock with 3
                // reserved gives 7.
                sbSql.AppendLine("Select (Est.QuantEstoque - Est.QuantReservada) as QuantDisponivel ");
                sbSql.AppendLine("from EstoqueProduto Est ");
                // Stock is read from the company named in the configured company's EmpresaEstoque,
                // not from the configured company itself.
                sbSql.AppendLine("left join Empresas Emp on Emp.Codigo = @Empresa ");
                sbSql.AppendLine("where Est.Empresa = Emp.EmpresaEstoque");
                sbSql.AppendLine("  and Est.CodProduto = @Produto");

                parameters.Add("@Empresa", _configObdador.IdEmpresa);
                parameters.Add("@Produto", codProduto);

                if (_dbConnection.State == ConnectionState.Closed)
                    _dbConnection.Open();

                var estoque = await _dbConnection.QueryAsync(sbSql.ToString(), parameters);

                dynamic retorno = new System.Dynamic.ExpandoObject();
                retorno.CodProduto = codProduto;
                retorno.Status = HttpStatusCode.OK;

                if (estoque.Count() > 0)
                {
                    // If more than one row matches, each overwrites the previous value and the
                    // last row's quantity is the one returned.
                    foreach (var item in estoque)
                        retorno.QuantDisponivel = DynamicUtil.ToDecimal(item.QuantDisponivel);

                    retorno.Mensagem = "Consulta estoque realizada com sucesso!";
                }
                else
                {
                    // No stock row yields NotFound with a quantity of 0, the same quantity as a
                    // failure, so only Status tells these cases apart.
                    retorno.Status = HttpStatusCode.NotFound;
                    retorno.QuantDisponivel = 0;
                    retorno.Mensagem = "Produto não encontrado";
                }

                return retorno;
            }
            catch (Exception ex)
            {
                // Failures are logged and turned into a BadRequest result whose message is the
                // logged text; this method never rethrows.
                var logInt = new LogIntegracao()
                {
                    Operacao = (int)LogIntegracao.eTipoOperacaoIntegracao.Recebimento,
                    Observacoes = $"Erro ao obter Estoque do Produto {codProduto}: {ex.Message}",
                    Chave = codProduto.ToString()
                };
                RegistrarLog(logInt);

                dynamic error = new System.Dynamic.ExpandoObject();
                error.CodProduto = codProduto;
                error.Status = HttpStatusCode.BadRequest;
                error.QuantDisponivel = 0;
                error.Mensagem = logInt.Observacoes;

                return error;
            }
        }

        /// <summary>
        /// Reads the cost, price-list and IPI data that ConverterDynamicParaItemPedido needs for
        /// one product under one operation; Quantidade is left at 0.
        /// </summary>
        public ItemPedidoDto GetProduto(int codProduto, int codOperacao)
        {
            try
            {
                var sbSql = new StringBuilder();
                var parameters = new Dictionary<string, object>();
                var sNoLock = "with(nolock)";
                // Style 103 writes today's date as dd/mm/yyyy and reads it back, dropping the
                // time, so this is today's date at midnight.
                var sDataAtual = "Convert(datetime, (Convert(Char(10), GetDate(), 103)), 103)";

                sbSql.AppendLine("Select Prod.Codigo, ListaCustos.ValorCustoFor, ListaCustos.ValorCustoMedio,");
                sbSql.AppendLine("       ListaCustos.ValorUltimaCompra, ListaCustos.ValorUltimaCompraReal,");
                // A product with no matching price-list row reports list 1.
                sbSql.AppendLine("  ILP.FlagIpiVenda, Coalesce(ILP.CodLista, 1) as CodListaPreco,");
                // IPI is non-zero only when the price list charges IPI on sale and the operation
                // also has FlagAliquotaIPI set; otherwise it is 0.
                sbSql.AppendLine("  Case when ILP.FlagIpiVenda = 1 and Op.FlagAliquotaIPI = 1 then ");
                sbSql.AppendLine("       Coalesce(ILP.AliqIPI, 0) else 0 end as AliqIPI, Prod.TipoLote, Prod.FlagValidadeLote ");
                sbSql.AppendLine($"from Produtos Prod {sNoLock} ");
                sbSql.AppendLine($"left join Empresas Emp {sNoLock} on Emp.Codigo = @Empresa ");
                sbSql.AppendLine($"left join ViewItemListaPreco ILP {sNoLock} on ILP.Codigo = Prod.Codigo");
                sbSql.AppendLine("                                            and ILP.Empresa = Emp.EmpresaListaPreco ");
                sbSql.AppendLine("                                            and (ILP.FlagPrincipal = 1 or ");
                // A promotion joins only while it has no quantity cap (0) or has sold fewer than
                // the cap; with a cap of 50 and 50 sold it drops out.
                sbSql.AppendLine("     ((ILP.FlagPromocao = 1 and (ILP.QuantPromocao = 0 or ILP.QuantVendida < ILP.QuantPromocao)");
                // The validity must be later than today's midnight, so a promotion whose
                // DataValidade is today at 00:00 is already excluded.
                sbSql.AppendLine($"      and (ILP.DataValidade is null or ILP.DataValidade > {sDataAtual})))) ");
                sbSql.AppendLine($"left join ViewCustosProduto ListaCustos {sNoLock} on ListaCustos.Codigo = Prod.Codigo");
                sbSql.AppendLine("                                  and ListaCustos.Empresa = Emp.EmpresaEstoque");
                sbSql.AppendLine($"left join Operacoes Op {sNoLock} on Op.codigo = @CodOperacao ");
                sbSql.AppendLine("where Prod.Codigo = @Produto");
                // A row other than the main one joins only as an active promotion, so the
                // promotion comes before the main price list.
                sbSql.AppendLine("order by ILP.FlagPrincipal");

                parameters.Add("@Empresa", _configObdador.IdEmpresa);
                parameters.Add("@Produto", codProduto);
                parameters.Add("@CodOperacao", codOperacao);

                if (_dbConnection.State == ConnectionState.Closed)
                    _dbConnection.Open();

                var produtos = _dbConnection.QueryAsync(sbSql.ToString(), parameters);

                // Null means the product code does not exist. When the main row and a promotion
                // both match, the promotion's row is used.
                if (produtos.Result == null || produtos.Result.Count() == 0)
                    return null;
                else
                    return ConverterDynamicParaItemPedido(produtos.Result.AsList()[0]);
            }
            catch (Exception ex)
            {
                // No log entry is written here, unlike the other reading methods; the database
                // message is appended to the thrown text.
                throw new Exception("Erro ao obter dados do produto! " + ex.Message);
            }
        }

        /// <summary>
        /// Maps one row from the main select to a Produto using the column aliases set in
        /// MontaSelectPrincipal; RefComercial goes into Observacoes and NumClassificacao into
        /// CodNCM.
        /// </summary>
        Produto GetLayoutProduto(dynamic dynProduto)
        {
            if (dynProduto is null)
                return null;

            var produto = new Produto()
            {
                Codigo = DynamicUtil.ToInt(dynProduto.CodProduto),
                CodAnuncio = DynamicUtil.ToInt(dynProduto.CodAnuncio),
                Descricao = DynamicUtil.ToString(dynProduto.Descricao),
                CodNCM = DynamicUtil.ToString(dynProduto.NumClassificacao),
                Observacoes = DynamicUtil.ToString(dynProduto.RefComercial),
                Custo = DynamicUtil.ToDecimal(dynProduto.CustoProduto),
                PrecoVenda = DynamicUtil.ToDecimal(dynProduto.PrecoVenda),
                DataCadastro = DynamicUtil.ToDateTime(dynProduto.DataCadastro),
                RefProdutoSite = DynamicUtil.ToString(dynProduto.RefProdutoSite),
                DataCriacao = DynamicUtil.ToDateTime(dynProduto.DataCriacao)
            };
            return produto;
        }

        StringBuilder MontaSelectPrincipal()
        {
            var sbSql = new StringBuilder();
            // Picks which price column is read: a setting of 0 falls back to PrecoVenda1, and a
            // setting of 3 reads PrecoVenda3.
            var sPrecoVenda = "PrecoVenda" + (_configObdador.PrecoVendaSelecionado == 0 ? 1 : _configObdador.PrecoVendaSelecionado);

            // Top 99 caps each batch, so further pending products are returned by later calls once
            // these are marked as updated.
            sbSql.AppendLine("Select Top 99 Anuncio.CodProduto, Anuncio.CodAnuncio,");
            // The listing's own description wins when it is non-empty; otherwise the product's
            // description is used.
            sbSql.AppendLine(" Case when Anuncio.Descricao <> '' then Anuncio.Descricao ");
            sbSql.AppendLine("   else P.Descricao end as Descricao,");
            sbSql.AppendLine(" Anuncio.RefComercial, CF.NumClassificacao,");
            // An unpublished listing reads as empty text here, never null.
            sbSql.AppendLine(" Coalesce(Anuncio.RefProdutoSite, '') as RefProdutoSite,");
            sbSql.AppendLine("       Coalesce(Custos.ValorCustoMedio, 0) as CustoProduto,");
            sbSql.AppendLine($"      Coalesce(ListaPreco.{sPrecoVenda}, 0) as PrecoVenda, ");
            sbSql.AppendLine(" P.DataCadastro, S.DataCriacao ");
            sbSql.AppendLine("from SincProduto S");
            sbSql.AppendLine("left join ProdutosAnuncio Anuncio on Anuncio.CodProduto = S.CodProduto");
            sbSql.AppendLine("                                 and Anuncio.CodPlataforma = S.CodPlataforma");
            sbSql.AppendLine("left join Produtos P on P.Codigo = Anuncio.CodProduto ");
            sbSql.AppendLine("left join Empresas E on E.Codigo = @Empresa ");
            sbSql.AppendLine("left join ClassFiscais CF on CF.Codigo = P.CodClassFiscal ");
            sbSql.AppendLine("left join ViewCustosProduto Custos on Custos.Codigo = P.Codigo");
            // Costs are taken from the main cost row of the company's price-list company, not its
            // stock company as in GetProduto.
            sbSql.AppendLine("                                  and Custos.FlagPrincipal = 1");
            sbSql.AppendLine("                                  and Custos.Empresa = E.EmpresaListaPreco ");
            sbSql.AppendLine("left join ViewItemListaPreco ListaPreco on ListaPreco.Codigo = P.Codigo");
            sbSql.AppendLine("                                       and ListaPreco.FlagPrincipal = 1");
            sbSql.AppendLine("                                       and ListaPreco.Empresa = E.EmpresaListaPreco ");

            return sbSql;
        }

        /// <summary>
        /// Fills in the log's date, table and platform before saving; a failure while saving is
        /// swallowed so the caller's original error still surfaces.
        /// </summary>
        void RegistrarLog(LogIntegracao log)
        {
            log.DataLog = DateTime.Now;
            log.Tabela = "Produtos";
            log.CodPlataforma = _configObdador.CodigoPlataforma;

            //Evitar que dependendo de exception incorreta não inibe o retorno do erro principal no fluxo.
            try
            {
                _logIntegracaoRepository.Salvar(log);
            }
            catch { }
        }

        /// <summary>
        /// Null rows are skipped, so the list can be shorter than the query result but is never
        /// null.
        /// </summary>
        List<Produto> ConverterDynamicParaLista(IEnumerable<dynamic> lista)
        {
            List<Produto> result = new List<Produto>();

            foreach (var item in lista)
            {
                var produto = GetLayoutProduto(item);
                if (produto != null)
                    result.Add(produto);
            }

            return result;
        }

        /// <summary>
        /// Static, so it uses no repository state; it maps the GetProduto row's aliases onto
        /// ItemPedidoDto and returns null when the row is null.
        /// </summary>
        internal static ItemPedidoDto ConverterDynamicParaItemPedido(dynamic dynProd)
        {
            if (dynProd is null)
                return null;

            var produto = new ItemPedidoDto()
            {
                CodProduto = DynamicUtil.ToInt(dynProd.Codigo, true),
                CodListaPreco = DynamicUtil.ToInt(dynProd.CodListaPreco, true),
                Quantidade = 0,
                ValorCustoFor = DynamicUtil.ToDecimal(dynProd.ValorCustoFor, true),
                ValorCustoMed = DynamicUtil.ToDecimal(dynProd.ValorCustoMedio, true),
                ValorCustoUlt = DynamicUtil.ToDecimal(dynProd.ValorUltimaCompra, true),
                ValorCustoUltReal = DynamicUtil.ToDecimal(dynProd.ValorUltimaCompraReal, true),
                AliqIPI = DynamicUtil.ToDecimal(dynProd.AliqIPI, true),
                IpiSobreVenda = DynamicUtil.ToBool(dynProd.FlagIpiVenda, true),
                TipoLote = DynamicUtil.ToInt(dynProd.TipoLote, true),
                FlagValidadeLote = DynamicUtil.ToBool(dynProd.FlagValidadeLote, true)
            };
            return produto;
        }
    }
}
