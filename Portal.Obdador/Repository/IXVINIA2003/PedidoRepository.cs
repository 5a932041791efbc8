/*
 * Saves sales orders and reads a product's lots from a SQL Server database through Dapper, using
 * one shared connection that each method opens if it is closed and never closes. GravarPedido
 * takes the order number from the ProximaSequencia procedure. It then inserts the header, one
 * MovEstoque row per item (plus optional MovEstoqueAux lot rows) and the notes, all in one
 * transaction on that connection. Each item gets its own NumLancamento from IncrementaMovEstoque
 * inside that transaction. GetLotesProduto returns a product's lots with available, reserved and
 * blocked quantities, which ListaLotes turns into LoteProduto objects. Errors while saving an
 * order are logged and rethrown with a message.
 */
using Dapper;
using IntegracaoB2B.Common.Helpers;
using IntegracaoB2B.Common.Models.PortalObdador;
using Portal.Obdador.Models.IXVINIA2003;
using System.Data;

namespace Portal.Obdador.Repository.IXVINIA2003
{
    /// <summary>
    /// Implements IPedidoRepository; all state is the three injected dependencies, so one instance
    /// can serve several calls as long as they do not share the connection at the same time.
    /// </summary>
    public class PedidoRepository : IPedidoRepository
    {
        /// <summary>
        /// Single connection used by every query here, so statements that belong to the order
        /// transaction must pass transacao explicitly.
        /// </summary>
        private readonly IDbConnection _dbConnection;
        /// <summary>
        /// Supplies IdEmpresa, CodigoPlataforma and the selected sale price type used by queries,
        /// items and logs.
        /// </summary>
        private readonly IConfigObdador _configObdador;
        private readonly ILogIntegracaoRepository _logIntegracaoRepository;

        public PedidoRepository(IDbConnection dbConnection, IConfigObdador configObdador, ILogIntegracaoRepository logIntegracaoRepository)
        {
            _dbConnection = dbConnection;
            _configObdador = configObdador;
            _logIntegracaoRepository = logIntegracaoRepository;
        }

        /// <summary>
        /// Returns the new CodPedido on success and 0 when the header insert reports no affected
        /// rows; any exception is logged and rethrown.
        /// </summary>
        public int GravarPedido(Pedido pedido)
        {
            try
            {
                var sql = new System.Text.StringBuilder();
                var param = new Dictionary<string, object>();
                // The number is drawn before the transaction is opened, so a later rollback does
                // not return it to the sequence; CodPedido is set on the caller's object as well.
                pedido.CodPedido = GetProximaSequencia();

                #region Comando SQL

                sql.AppendLine("Insert into Pedidos(Empresa, CodPedido, TipoPedido, DataMovimento, CodEntidade, CodOperacao,");
                sql.AppendLine("          CodCondPagto, CodVendInterno, CodVendExterno, CodStatusPed, CodTransp, NomeTransp,");
                sql.AppendLine("        EnderecoTransp, DDDTransp, TelefoneTransp, CidadeTransp, EstadoTransp, TipoModFrete,");
                sql.AppendLine("       CodTranspRedepacho, NumPedidoCliente, CodBanco, Observacoes, ValorFrete, ValorSeguro,");
                sql.AppendLine("              ValorDesconto, ValorDespesas, FlagBloqMargem, IndDestinoOperacao, IndPresenca,");
                sql.AppendLine("  CodDepartamento) ");

                sql.AppendLine("             values(@Empresa, @CodPedido, @TipoPedido, @DataMov, @CodEntidade, @CodOperacao,");
                sql.AppendLine("         @CodPagto, @CodVenInt, @CodVenExt, @CodStatus, @CodTransp, @NomeTransp, @EndTransp,");
                sql.AppendLine("              @DDDTransp, @FoneTransp, @CidTransp, @UFTransp, @TipoFrete, @TranspRedespacho,");
                sql.AppendLine("     @NumPedCli, @CodBanco, @Obs, @ValorFrete, @ValorSeguro, @ValorDesconto, @ValorDespesas,");
                sql.AppendLine(" @FlagBloqMargem, @IndDest, @IndPresenca, @CodDepto)");
                #endregion

                #region Parâmetros

                param.Add("@Empresa", pedido.Empresa);
                param.Add("@CodPedido", pedido.CodPedido);
                param.Add("@TipoPedido", (int)pedido.TipoPedido);
                // Only the date part is sent, as yyyy-MM-dd text, so the time of DataMovimento is
                // dropped.
                param.Add("@DataMov", pedido.DataMovimento.ToString("yyyy-MM-dd"));
                param.Add("@CodEntidade", pedido.CodEntidade);
                param.Add("@CodOperacao", pedido.CodOperacao);
                // Trim is called on each string field here, so these properties must not be null
                // or the call throws and the order is logged as failed.
                param.Add("@CodPagto", pedido.CodCondPagto.Trim());
                param.Add("@CodVenInt", pedido.CodVendedorInterno);
                param.Add("@CodVenExt", pedido.CodVendedorExterno);
                param.Add("@CodStatus", pedido.CodStatusPed);
                param.Add("@CodTransp", pedido.CodTransp);
                param.Add("@NomeTransp", pedido.NomeTransp.Trim());
                param.Add("@EndTransp", pedido.EnderecoTransp.Trim());
                param.Add("@DDDTransp", pedido.DDDTransp.Trim());
                param.Add("@FoneTransp", pedido.TelefoneTransp.Trim());
                param.Add("@CidTransp", pedido.CidadeTransp.Trim());
                param.Add("@UFTransp", pedido.EstadoTransp.Trim());
                param.Add("@TipoFrete", pedido.TipoModFrete);
                param.Add("@TranspRedespacho", pedido.CodTranspRedespacho.Trim());
                param.Add("@NumPedCli", pedido.NumPedidoCliente.Trim());
                param.Add("@CodBanco", pedido.CodBanco);
                param.Add("@Obs", pedido.Observacoes.Trim());
                param.Add("@ValorFrete", pedido.ValorFrete);
                param.Add("@ValorSeguro", pedido.ValorSeguro);
                param.Add("@ValorDesconto", pedido.ValorDesconto);
                param.Add("@ValorDespesas", pedido.ValorDespesas);
                param.Add("@FlagBloqMargem", pedido.FlagBloMargem);
                param.Add("@IndDest", pedido.IndDestinoOperacao);
                param.Add("@IndPresenca", pedido.IndPresenca);
                param.Add("@CodDepto", pedido.CodDepartamento.Trim());

                #endregion

                if (_dbConnection.State == ConnectionState.Closed)
                    _dbConnection.Open();

                // Header, items, lots and notes go in one transaction: a failure in any of them
                // rolls back the whole order when the transaction is disposed without a commit.
                using var transacao = _dbConnection.BeginTransaction();

                // Header insert runs first inside the transaction so items and notes can refer to
                // the same CodPedido.
                var rowsAfected = _dbConnection.Execute(sql.ToString(), param, transacao);
                if (rowsAfected <= 0)
                    return 0;

                // Items are written only after the header row exists.
                IncluirItensPedido(pedido, transacao);

                // Notes are optional: a null or empty list skips the insert entirely.
                if (pedido.ListaObservacoes != null && pedido.ListaObservacoes.Count > 0)
                    IncluirObservacoes(pedido, transacao);

                transacao.Commit();
                // Returns the number drawn at the start, which is also the CodPedido written on
                // every item and note row.
                return pedido.CodPedido;
            }
            catch (Exception ex)
            {
                // Operacao 0 and an empty Chave are written for every save failure; RegistraLog
                // fills in the date, table and platform.
                var log = new LogIntegracao()
                {
                    Operacao = 0,
                    Observacoes = $"Erro ao gravar Pedido: {ex.Message}",
                    Chave = String.Empty
                };
                RegistraLog(log);
                // Only the message is carried into the new exception, and item errors arrive
                // already prefixed, giving texts such as "Erro ao gravar Pedido: Erro ao incluir
                // Itens do Pedido: ...".
                throw new Exception(log.Observacoes);
            }

            // Local function of GravarPedido, reached only after the header insert; it writes one
            // ObsPedidos row per note under the same Empresa and CodPedido as the header.
            void IncluirObservacoes(Pedido pedidoObs, IDbTransaction transacao)
            {
                var sqlObs = new System.Text.StringBuilder();
                var paramObs = new Dictionary<string, object>();
                sqlObs.AppendLine("Insert into ObsPedidos(Empresa, CodPedido, Sequencia, Observacao,");
                sqlObs.AppendLine("                       FlagImpPedido, FlagImpNota, Origem)");
                sqlObs.AppendLine("                values(@Empresa, @CodPedido, @Sequencia, @Obs,");
                sqlObs.AppendLine("                       @ImpPedido, @ImpNota, @Origem)");

                foreach (var obs in pedidoObs.ListaObservacoes)
                {
                    // The statement text is built once and reused; the dictionary is cleared each
                    // pass so Add does not fail on keys left from the previous note.
                    paramObs.Clear();
                    paramObs.Add("@Empresa", pedidoObs.Empresa);
                    paramObs.Add("@CodPedido", pedidoObs.CodPedido);
                    paramObs.Add("@Sequencia", obs.Sequencia);
                    paramObs.Add("@Obs", obs.Observacoes.Trim());
                    paramObs.Add("@ImpPedido", obs.FlagImpPedido);
                    paramObs.Add("@ImpNota", obs.FlagImpNota);
                    paramObs.Add("@Origem", obs.Origem);
                    _dbConnection.Execute(sqlObs.ToString(), paramObs, transacao);
                }
            }
        }

        /// <summary>
        /// Returns null, not an empty list, when the product has no qualifying lots; errors are
        /// rethrown as ApplicationException without logging.
        /// </summary>
        public List<LoteProduto>? GetLotesProduto(ItemPedidoDto produto)
        {
            var sql = new System.Text.StringBuilder();
            var param = new Dictionary<string, object>();
            // Name of the null-handling SQL function spliced into the query text; only this fixed
            // value is inserted, and all user values go in as parameters.
            var funcaoNullIf = "IsNull";
            try
            {
                #region Comando SQL

                sql.AppendLine("Select L.CodLote, L.Localizacao,");
                sql.AppendLine("       Case When L.FlagBloqVenda = 0");
                // Available quantity is stock minus reserved for lots not blocked for sale: stock
                // 10 and reserved 3 give 7, while a blocked lot gives 0 here and shows its full 10
                // in QuantBloqueada.
                sql.AppendLine($"                 Then {funcaoNullIf}(L.QuantEstoque - L.QuantReservada,0)");
                sql.AppendLine("                 Else 0 End as QuantDisponivel,");
                sql.AppendLine("       L.QuantEstoque,");
                sql.AppendLine("       L.QuantReservada,");
                sql.AppendLine("       L.QuantReservadaEnt,");
                sql.AppendLine("       Case When L.FlagBloqVenda = 1 Then L.QuantEstoque Else 0 End as QuantBloqueada,");
                sql.AppendLine("       L.DataValidade,");
                sql.AppendLine("       L.Observacao,");
                sql.AppendLine("       L.QuantMinima,");
                sql.AppendLine("       Loc.Prioridade,");
                sql.AppendLine("       P.TipoLote,");
                sql.AppendLine("       P.FlagLoteUnitario,");
                sql.AppendLine("       L.FlagBloqVenda");
                sql.AppendLine("From Produtos P with(nolock) ");
                sql.AppendLine("left join Empresas Emp with(nolock) on Emp.Codigo = @Empresa");
                // Lots are looked up under the product's CodEstoque when it is non-zero, otherwise
                // under the product's own code, so products sharing a stock code share lots.
                sql.AppendLine("left join Lotes L with(nolock) on L.CodProduto = case when P.CodEstoque = 0 then P.Codigo else P.CodEstoque end");
                sql.AppendLine("left join Localizacao Loc with(nolock) on Loc.EmpresaEstoque = L.EmpresaEstoque");
                sql.AppendLine("                                      and Loc.Localizacao = L.Localizacao");
                sql.AppendLine("Where P.Codigo = @CodProduto");
                // Because the Where tests columns of the joined lot and company, products with no
                // matching lot in the company's stock company produce no rows.
                sql.AppendLine("  and L.EmpresaEstoque = Emp.EmpresaEstoque");
                sql.AppendLine("  and ((L.QuantEstoque > 0) or (L.QuantReservadaEnt > 0))");
                // Only lot-controlled products qualify: TipoLote 1 needs FlagValidadeLote = 1,
                // while TipoLote 2 or more qualifies on its own.
                sql.AppendLine("  and ((P.TipoLote >= 1 and P.FlagValidadeLote = 1)");
                sql.AppendLine("        or P.TipoLote > 1) ");
                // TipoLote 2 lots are ordered by location, TipoLote 1 lots with validity by expiry
                // date; other combinations get no defined order.
                sql.AppendLine("Order by Case when P.TipoLote = 2 then L.Localizacao else Null End,");
                sql.AppendLine("         Case when P.TipoLote = 1 and P.FlagValidadeLote = 1 then L.DataValidade else null end");

                #endregion

                param.Add("@CodProduto", produto.CodProduto);
                param.Add("@Empresa", _configObdador.IdEmpresa);
                if (_dbConnection.State == ConnectionState.Closed)
                    _dbConnection.Open();

                var lotes = _dbConnection.Query<dynamic>(sql.ToString(), param, buffered: true);
                // Dapper returns a sequence here, so in practice the empty case is what sends back
                // null.
                if (lotes == null || lotes != null && lotes.Count() == 0)
                    return null;

                return ListaLotes(lotes);
            }
            catch (Exception ex)
            {
                throw new ApplicationException($"Erro ao obter lotes do produto: {ex.Message}");
            }
        }

        /// <summary>
        /// Runs without a transaction; if the procedure returns no row the number falls back to 1.
        /// </summary>
        private int GetProximaSequencia()
        {
            var sql = new System.Text.StringBuilder();
            #region Comando SQL
            sql.AppendLine("Declare @Seq int ");
            sql.AppendLine("exec @Seq = ProximaSequencia 'Pedidos', @Empresa, 1");
            sql.AppendLine("Select @Seq Seq");
            #endregion
            if (_dbConnection.State == ConnectionState.Closed)
                _dbConnection.Open();
            // QueryAsync is blocked on with Result, so this call waits synchronously like the
            // other queries.
            dynamic seq = _dbConnection.QueryAsync(sql.ToString(), new { Empresa = _configObdador.IdEmpresa }).Result;
            return seq == null || seq?.Count == 0 ? 1 : DynamicUtil.ToInt(seq?[0].Seq);
        }

        /// <summary>
        /// Writes one MovEstoque row per item, and its lot rows, inside the caller's transaction;
        /// any error is wrapped and rethrown so GravarPedido rolls back and logs.
        /// </summary>
        private void IncluirItensPedido(Pedido pedido, IDbTransaction transacao)
        {
            var sql = new System.Text.StringBuilder();
            var param = new Dictionary<string, object>();
            // Defaults used when TipoPedido matches none of the three cases below: movement type
            // 2, stock flag 1.
            var tipoMovimento = 2;
            var flagMovEstoque = 1;
            var tipoBaixaEstoquePedido = 0;
            try
            {
                if (_dbConnection.State == ConnectionState.Closed)
                    _dbConnection.Open();

                #region TipoMovimento / FlagMovEstoque
                // A failure reading the operation is ignored, leaving TipoBaixaEstoquePedido at 0,
                // which for a Pedido selects stock flag 1.
                try
                {
                    sql.AppendLine("Select TipoBaixaEstoquePedido from Operacoes where Codigo = @CodOperacao");
                    dynamic oper = _dbConnection.Query<dynamic>(sql.ToString(), new { CodOperacao = pedido.CodOperacao }, transacao, buffered: true);
                    if (oper != null && oper?.Count > 0)
                        tipoBaixaEstoquePedido = DynamicUtil.ToInt(oper?[0].TipoBaixaEstoquePedido, true);
                }
                catch { }

                if (pedido.TipoPedido == Pedido.TipoPedidoEnum.Pedido)
                {
                    tipoMovimento = 2;
                    // For a Pedido, TipoBaixaEstoquePedido 1 or 2 gives flag 0, 3 gives -1, and
                    // any other value gives 1.
                    switch (tipoBaixaEstoquePedido)
                    {
                        case 1: flagMovEstoque = 0; break;
                        case 2: flagMovEstoque = 0; break;
                        case 3: flagMovEstoque = -1; break;
                        default: flagMovEstoque = 1; break;
                    }
                }
                else if (pedido.TipoPedido == Pedido.TipoPedidoEnum.Cotacao)
                {
                    tipoMovimento = 0;
                    flagMovEstoque = 0;
                }
                else if (pedido.TipoPedido == Pedido.TipoPedidoEnum.Pendencia)
                {
                    tipoMovimento = 0;
                    flagMovEstoque = -2;
                }

                #endregion

                // The builder still holds the Operacoes select, so it is cleared before the insert
                // text is built.
                sql.Clear();
                // The stock company is resolved from Empresas inside the same batch on each
                // execution, so it needs no separate parameter.
                sql.AppendLine(" Declare @EmpresaEstoque int");
                sql.AppendLine(" Select @EmpresaEstoque = Emp.EmpresaEstoque");
                sql.AppendLine("   from Empresas Emp where Codigo = @Empresa");
                sql.AppendLine("Insert into MovEstoque(Empresa, NumLancamento, EmpresaEstoque, ");
                sql.AppendLine("              CodProduto, CodProdutoMov, DataMovimentoEstoque, ");
                sql.AppendLine("    DataMovimento, CodOperacao, TipoMovimento, FlagMovEstoque, ");
                sql.AppendLine("      CodPedido, QuantPedida, QuantAtendida, QuantMovimentada, ");
                sql.AppendLine("           ValorBruto, ValorUnitario, ValorTotal, NumOriginal, ");
                sql.AppendLine("           NumFabricante, CodTributacao, Unidade, CodEntidade, ");
                sql.AppendLine("         CodClassFiscal, NumPedCliente, NumSeqItem, Descricao, ");
                sql.AppendLine("        CodMarca, FatorRedCusto, FatorRedVenda, CodListaPreco, ");
                sql.AppendLine("                  ValorCustoFor, ValorCustoMed, ValorCustoUlt, ");
                sql.AppendLine("                ValorCustoUltReal, TipoPrecoProduto, AliqIPI)  ");
                // Values come from a select on Produtos, so an unknown product code inserts
                // nothing, leaves rowsAfected at 0 and skips that item's lot rows.
                sql.AppendLine("             Select @Empresa, @NumLancamento, @EmpresaEstoque, ");
                sql.AppendLine("              @CodProduto, @CodProduto, @DataMovimentoEstoque, ");
                sql.AppendLine(" @DataMovimento, @CodOperacao, @TipoMovimento, @FlagMovEstoque,");
                // QuantPedida fills requested, served and moved quantities alike, and ValorBruto
                // fills both gross and unit value.
                sql.AppendLine("         @CodPedido, @QuantPedida, @QuantPedida, @QuantPedida, ");
                sql.AppendLine("         @ValorBruto, @ValorBruto, @ValorTotal, P.NumOriginal, ");
                sql.AppendLine("             P.NumFabricante, P.CodTributacaoSai, P.UnidVenda, ");
                sql.AppendLine("  @CodEntidade, P.CodClassFiscal, @NumPedCliente, @NumSeqItem, ");
                sql.AppendLine("     P.Descricao, P.CodMarca, 1, 1, @CodListaPreco, @CustoFor, ");
                sql.AppendLine("     @CustoMed, @CustoUlt, @CustoUltReal, @TipoPreco, @AliqIpi ");
                sql.AppendLine("      from Produtos P");
                sql.AppendLine("  where P.Codigo = @CodProduto");

                foreach (var item in pedido.ListaItens)
                {
                    // Each item takes a fresh number inside the transaction, and the same number
                    // links its MovEstoqueAux rows.
                    var numLancamento = GetProximaSequenciaMovEstoque(transacao);
                    param.Clear();
                    // Items use the configured company, while the header uses pedido.Empresa.
                    param.Add("@Empresa", _configObdador.IdEmpresa);
                    param.Add("@NumLancamento", numLancamento);
                    param.Add("@CodProduto", item.CodProduto);
                    param.Add("@DataMovimentoEstoque", item.DataMovimentoEstoque.ToString("yyyy-MM-dd"));
                    param.Add("@DataMovimento", item.DataMovimento.ToString("yyyy-MM-dd"));
                    param.Add("@CodOperacao", pedido.CodOperacao);
                    param.Add("@TipoMovimento", tipoMovimento);
                    param.Add("@FlagMovEstoque", flagMovEstoque);
                    param.Add("@CodPedido", pedido.CodPedido);
                    param.Add("@QuantPedida", item.QuantPedida);
                    param.Add("@ValorBruto", item.ValorBruto);
                    param.Add("@ValorTotal", item.ValorTotal);
                    param.Add("@CodEntidade", pedido.CodEntidade);
                    param.Add("@NumPedCliente", item.NumPedidoCliente);
                    param.Add("@NumSeqItem", item.NumSeqItem);
                    param.Add("@CodListaPreco", item.CodListaPreco);
                    param.Add("@CustoFor", item.ValorCustoFor);
                    param.Add("@CustoMed", item.ValorCustoMed);
                    param.Add("@CustoUlt", item.ValorCustoUlt);
                    param.Add("@CustoUltReal", item.ValorCustoUltReal);
                    param.Add("@TipoPreco", (int)_configObdador.PrecoVendaSelecionado);
                    param.Add("@AliqIpi", item.AliqIPI);
                    var rowsAfected = _dbConnection.Execute(sql.ToString(), param, transacao);

                    #region Estoque Auxiliar
                    // Lot rows are written only when the item row was inserted and the item lists
                    // at least one lot entry.
                    if (rowsAfected > 0 && item.EstoqueAux != null && item.EstoqueAux.Count > 0)
                        InserirMovEstoqueAux(numLancamento, item);
                    #endregion
                }
            }
            catch (Exception ex)
            {
                throw new Exception($"Erro ao incluir Itens do Pedido: {ex.Message}");
            }

            // Local function that reads tipoMovimento, flagMovEstoque, pedido and transacao from
            // the enclosing method, so lot rows carry the same movement type and flag as their
            // item.
            void InserirMovEstoqueAux(int numLancto, MovEstoque itemAux)
            {
                var sqlAux = new System.Text.StringBuilder();
                var paramAux = new Dictionary<string, object>();
                sqlAux.AppendLine("Insert into MovEstoqueAux(NumLancamento, Sequencia, Empresa, CodProduto,");
                sqlAux.AppendLine("   TipoMovimento, FlagMovEstoque, EmpresaEstoque, CodLote, Localizacao,");
                sqlAux.AppendLine("  QuantAtendida, QuantMovimentada, CodTipoEstoque, CodTipoEstoqueContra,");
                sqlAux.AppendLine("  NumLancamentoPrinAgru, StatusTransacao, TransacaoEmpresa, DataMovimento)");
                // Rows come from a select on Empresas, so nothing is inserted if the configured
                // company is missing; the left join leaves the stock type columns null when the
                // operation is not found.
                sqlAux.AppendLine("     Select @NumLancto, @Sequencia, Emp.Codigo, @CodProduto, @TipoMov,");
                sqlAux.AppendLine("  @FlagMov, Emp.EmpresaEstoque, @Lote, @Local, @Quant, @Quant, ");
                sqlAux.AppendLine("  Opr.CodTipoEstoque, Opr.CodTipoEstoqueContra, 0, 0, '', GetDate()");
                sqlAux.AppendLine("     from Empresas Emp");
                sqlAux.AppendLine("  left join Operacoes Opr on Opr.Codigo = @CodOperacao");
                sqlAux.AppendLine("  where Emp.Codigo = @Empresa");

                foreach (var aux in itemAux.EstoqueAux)
                {
                    paramAux.Clear();
                    paramAux.Add("@NumLancto", numLancto);
                    paramAux.Add("@Sequencia", aux.Sequencia);
                    paramAux.Add("@CodProduto", itemAux.CodProduto);
                    paramAux.Add("@TipoMov", tipoMovimento);
                    paramAux.Add("@FlagMov", flagMovEstoque);
                    paramAux.Add("@Lote", aux.CodLote);
                    paramAux.Add("@Local", aux.Localizacao);
                    // The lot's served quantity is written as both QuantAtendida and
                    // QuantMovimentada.
                    paramAux.Add("@Quant", aux.QuantAtendida);
                    paramAux.Add("@CodOperacao", pedido.CodOperacao);
                    paramAux.Add("@Empresa", _configObdador.IdEmpresa);
                    _dbConnection.Execute(sqlAux.ToString(), paramAux, transacao);
                }
            }
        }

        /// <summary>
        /// Pega a próxima sequencia da tabela de MovEstoque
        /// </summary>
        private int GetProximaSequenciaMovEstoque(IDbTransaction transacao)
        {
            var sql = new System.Text.StringBuilder();
            sql.AppendLine("Declare @seq int ");
            sql.AppendLine("Declare @EmpresaEstoque int ");
            sql.AppendLine("Set @EmpresaEstoque = (Select EmpresaEstoque From Empresas where Codigo = @Empresa) ");
            sql.AppendLine("exec @seq = IncrementaMovEstoque @EmpresaEstoque ");
            sql.AppendLine("Select @seq Seq ");

            if (_dbConnection.State == ConnectionState.Closed)
                _dbConnection.Open();
            // Runs inside the order transaction and blocks on Result; if no row comes back the
            // number falls back to 1.
            dynamic seq = _dbConnection.QueryAsync(sql.ToString(), new { Empresa = _configObdador.IdEmpresa }, transacao).Result;
            return seq != null && seq?.Count > 0 ? DynamicUtil.ToInt(seq?[0].Seq) : 1;
        }

        #region Log
        /// <summary>
        /// Stamps the current local time, the Pedidos table and the platform code onto the entry. A
        /// failure to save the log is swallowed so that the caller still throws the original error.
        /// </summary>
        private void RegistraLog(LogIntegracao log)
        {
            log.DataLog = DateTime.Now;
            log.Tabela = "Pedidos";
            log.CodPlataforma = _configObdador.CodigoPlataforma;
            try { _logIntegracaoRepository.Salvar(log); } catch { }
        }
        #endregion

        /// <summary>
        /// Internal and static so it can map any sequence of lot rows; null input gives null, and
        /// an empty sequence gives an empty list.
        /// </summary>
        internal static List<LoteProduto>? ListaLotes(dynamic dynLotes)
        {
            if (dynLotes == null)
                return null;

            var lista = new List<LoteProduto>();
            foreach (var lote in dynLotes)
            {
                // Each dynamic column is converted through DynamicUtil, and the QuantReservadaEnt
                // column is stored in the QuantReservadoEnt property.
                lista.Add(new LoteProduto()
                {
                    CodLote = DynamicUtil.ToString(lote.CodLote),
                    Localizacao = DynamicUtil.ToString(lote.Localizacao),
                    QuantDisponivel = DynamicUtil.ToDecimal(lote.QuantDisponivel),
                    QuantEstoque = DynamicUtil.ToDecimal(lote.QuantEstoque),
                    QuantReservada = DynamicUtil.ToDecimal(lote.QuantReservada),
                    QuantReservadoEnt = DynamicUtil.ToDecimal(lote.QuantReservadaEnt),
                    QuantBloqueada = DynamicUtil.ToDecimal(lote.QuantBloqueada),
                    DataValidade = DynamicUtil.ToDateTime(lote.DataValidade),
                    Observacao = DynamicUtil.ToString(lote.Observacao),
                    QuantMinima = DynamicUtil.ToDecimal(lote.QuantMinima),
                    Prioridade = DynamicUtil.ToInt(lote.Prioridade),
                    TipoLote = DynamicUtil.ToInt(lote.TipoLote),
                    FlagLoteUnitario = DynamicUtil.ToInt(lote.FlagLoteUnitario),
                    FlagBloqVenda = DynamicUtil.ToInt(lote.FlagBloqVenda)
                });
            }
            // Lots stay in the order the query returned them, so callers see the location or
            // expiry ordering.
            return lista;
        }
    }
}
