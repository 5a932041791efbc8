/*
 * Writes a sales document's items as stock-movement rows and its notes as order-observation rows,
 * through the shared Dapper connection. PostLayoutItensPedido reads the operation's
 * stock-deduction mode and picks a movement type and flag from it and the order type. It then
 * inserts one MovEstoque row per item under a number from GetProximaSequenciaMovEstoque, stores
 * that number on the item and adds MovEstoqueAux rows for the item's EstoqueAux entries.
 * PostIncluirObservacoes inserts one ObsPedidos row per observation. Both open the connection if
 * it is closed and rethrow failures as a new Exception carrying the inner message.
 */
using Dapper;
using IntegracaoB2B.Common.Helpers;
using IntegracaoB2B.Common.Models.PortalCommercePlus;
using Portal.CommercePlus.Models.IXVINIA2003;
using System.Text;
namespace Portal.CommercePlus.Repository.Ixvinia2003
{
    public partial class PedidoRepository : IPedidoRepository
    {
        public List<MovEstoque> PostLayoutItensPedido(Pedido pedidoIxvinia)
        {
            var strSql = new StringBuilder();
            var parametros = new Dictionary<string, object>();
            // Builds a date-only SQL expression for today: Firebird casts 'Now' to Date, while
            // other databases turn GetDate() into a dd/mm/yyyy string (style 103) and back, which
            // drops the time part.
            var pegaData = _configCommercePlus.TipoBancoDados == IConfigCommercePlus.EnumTipoBancoDados.Firebird ? "Cast('Now' as Date)" : "Convert(datetime, (Convert(Char(10), GetDate(), 103)), 103)";
            // These defaults are captured by the local function below, so it sees whatever values
            // the later switch assigns, not these starting values.
            int tipoMovimento = 2;
            int flagMovEstoque = 1;

            #region Local
            // Inserts one MovEstoqueAux row per EstoqueAux entry of the item, reusing the parent's
            // launch number. Company data comes from the Empresas row for the configured
            // IdEmpresa, so no row is written if that company is missing; the operation join is
            // left, so stock types are null for an unknown operation.
            void InserirMovEstoqueAux(int numLancto, MovEstoque item)
            {
                // Its own builder and dictionary keep the enclosing item-insert SQL and
                // parameters, still used by the outer loop, unchanged.
                var strSql = new StringBuilder();
                var parametros = new Dictionary<string, object>();

                strSql.AppendLine("Insert into MovEstoqueAux(NumLancamento, Sequencia, Empresa, CodProduto,");
                strSql.AppendLine("                          TipoMovimento, FlagMovEstoque, EmpresaEstoque,");
                strSql.AppendLine("                          CodLote, Localizacao, QuantAtendida,");
                strSql.AppendLine("                          QuantMovimentada, CodTipoEstoque,");
                strSql.AppendLine("                          CodTipoEstoqueContra, NumLancamentoPrinAgru,");
                strSql.AppendLine("                          StatusTransacao, TransacaoEmpresas, DataMovimento)");
                strSql.AppendLine("                   Select @NumLancto, @Sequencia, Emp.Codigo, @CodProduto,");
                strSql.AppendLine("                          @TipoMov, @FlagMov, Emp.EmpresaEstoque,");
                // The lot's QuantAtendida fills both QuantAtendida and QuantMovimentada.
                strSql.AppendLine("                          @Lote, @Local, @Quant, @Quant,");
                strSql.AppendLine("                          Opr.CodTipoEstoque, Opr.CodTipoEstoqueContra,");
                strSql.AppendLine($"                         0, 0, '' , {pegaData}");
                strSql.AppendLine("                     from Empresas Emp ");
                strSql.AppendLine("                  left join Operacoes Opr on Opr.Codigo = @OprCodigo");
                strSql.AppendLine("                   where Emp.Codigo = @EmpCodigo");

                // Numbering restarts per item: an item with three EstoqueAux entries gets
                // sequences 1, 2 and 3.
                int sequencia = 0;
                foreach (var smov in item.EstoqueAux)
                {
                    sequencia++;
                    parametros.Add("@NumLancto", numLancto);
                    parametros.Add("@Sequencia", sequencia);
                    parametros.Add("@CodProduto", item.CodProduto);
                    parametros.Add("@TipoMov", tipoMovimento);
                    parametros.Add("@FlagMov", flagMovEstoque);
                    parametros.Add("@Lote", smov.CodLote);
                    parametros.Add("@Local", smov.Localizacao);
                    parametros.Add("@Quant", smov.QuantAtendida);
                    parametros.Add("@OprCodigo", _configCommercePlus.CodOperacao);
                    parametros.Add("@EmpCodigo", _configCommercePlus.IdEmpresa);

                    _dbConnection.Execute(strSql.ToString(), parametros);
                    // Dictionary.Add throws on a duplicate key, so the parameters must be cleared
                    // before the next entry adds the same names.
                    parametros.Clear();
                }
            }
            #endregion


            // Stays 0 if the lookup below fails or finds no operation, which gives Pedido orders
            // flag 1.
            int baixaEstoque = 0;
            try
            {
                if (_dbConnection.State == System.Data.ConnectionState.Closed)
                {
                    _dbConnection.Open();
                }

                strSql.AppendLine("Select TipoBaixaEstoquePedido from Operacoes where Codigo = @CodOperacao");

                // The query runs against the order's own CodOperacao, not the configured one used
                // for MovEstoqueAux.
                dynamic bxpe = _dbConnection.QueryAsync<dynamic>(strSql.ToString(), new { CodOperacao = pedidoIxvinia.CodOperacao }).Result;
                if (bxpe != null && bxpe?.Count > 0)
                    baixaEstoque = DynamicUtil.ToInt(bxpe?[0].TipoBaixaEstoquePedido ?? bxpe?[0].TIPOBAIXAESTOQUEPEDIDO, true);

            }
            catch
            {
            }

            try
            {
                // Ao inves de so mudar o tipo do mov do estoque, logo de cara, nos estamos mudando o flag
                // tipo do movimento >> flag mov estoque 
                switch (pedidoIxvinia.TipoPedido)
                {
                    // Pedido keeps movement type 2 and maps the deduction mode to the flag: 0
                    // gives 1, 1 or 2 gives 0, 3 gives -1; any other mode leaves the flag at its
                    // initial 1.
                    case Pedido.TipoPedidoEnum.Pedido:
                        tipoMovimento = 2;
                        switch (baixaEstoque)
                        {
                            case 0:
                                flagMovEstoque = 1;
                                break;
                            case 1:
                            case 2:
                                flagMovEstoque = 0;
                                break;
                            case 3:
                                flagMovEstoque = -1;
                                break;
                        }
                        break;
                    // Quotes and pending orders use movement type 0, told apart only by the flag
                    // (0 versus -2). Other order types keep the defaults 2 and 1.
                    case Pedido.TipoPedidoEnum.Cotacao:
                        tipoMovimento = 0;
                        flagMovEstoque = 0;
                        break;
                    case Pedido.TipoPedidoEnum.Pendencia:
                        tipoMovimento = 0;
                        flagMovEstoque = -2;
                        break;
                }



                // The builder still holds the Operacoes query, so it is emptied before the insert
                // text is built.
                strSql.Clear();
                // The insert selects from Produtos, so an item whose code is not in Produtos
                // inserts nothing. The product code fills both CodProduto and CodProdutoMov,
                // QuantPedida fills all three quantity columns, ValorBruto fills ValorBruto and
                // ValorUnitario, and both reduction factors are fixed at 1.
                strSql.AppendLine("Insert into MovEstoque(Empresa, NumLancamento, EmpresaEstoque,");
                strSql.AppendLine("                      CodProduto, CodProdutoMov, DataMovimentoEstoque,");
                strSql.AppendLine("                      DataMovimento, CodOperacao, TipoMovimento, FlagMovEstoque,");
                strSql.AppendLine("                      CodPedido, QuantPedida, QuantAtendida, QuantMovimentada,");
                strSql.AppendLine("                      ValorBruto, ValorUnitario, ValorTotal, NumOriginal,");
                strSql.AppendLine("                      NumFabricante, CodTributacao, Unidade, CodEntidade,");
                strSql.AppendLine("                      CodClassFiscal, NumPedCliente, NumSeqItem, Descricao,");
                strSql.AppendLine("                      CodMarca, FatorRedCusto, FatorRedVenda, CodListaPreco,");
                strSql.AppendLine("                      ValorCustoFor, ValorCustoMed, ValorCustoUlt,");
                strSql.AppendLine("                      ValorCustoUltReal, TipoPrecoProduto, AliqIPI) ");
                strSql.AppendLine("               Select @Empresa, @NumLancamento, Emp.EmpresaEstoque,");
                strSql.AppendLine("                      @CodProduto, @CodProduto, @DataMovimentoEstoque,");
                strSql.AppendLine("                      @DataMovimento, @CodOperacao, @TipoMovimento,");
                strSql.AppendLine("                      @FlagMovEstoque, @CodPedido, @QuantPedida,");
                strSql.AppendLine("                      @QuantPedida, @QuantPedida, @ValorBruto, @ValorBruto,");
                strSql.AppendLine("                      @ValorTotal, P.NumOriginal, P.NumFabricante,");
                strSql.AppendLine("                      P.CodTributacaoSai, P.UnidVenda, @CodEntidade,");
                strSql.AppendLine("                      P.CodClassFiscal, @NumPedCliente, @NumSeqItem,");
                strSql.AppendLine("                      P.Descricao, P.CodMarca, 1, 1, @CodListaPreco, @CustoFor,");
                strSql.AppendLine("                     @CustoMed, @CustoUlt, @CustoUltReal, @TipoPreco, @AliqIpi");
                strSql.AppendLine("                 from Produtos P");
                strSql.AppendLine("               left join Empresas Emp on Emp.Codigo = @Empresa");
                strSql.AppendLine("                where P.Codigo = @CodProduto");

                foreach (var item in pedidoIxvinia.ListaItens)
                {
                    var indiceItem = pedidoIxvinia.ListaItens.IndexOf(item);

                    // A zero from GetProximaSequenciaMovEstoque is turned into 1 before use as the
                    // launch number.
                    int seqItem = GetProximaSequenciaMovEstoque();
                    seqItem = seqItem == 0 ? 1 : seqItem;
                    parametros.Clear();

                    parametros.Add("@Empresa", _configCommercePlus.IdEmpresa);
                    parametros.Add("@NumLancamento", seqItem);
                    parametros.Add("@CodProduto", item.CodProduto);
                    // Dates go as yyyy-MM-dd strings, so any time part is not sent.
                    parametros.Add("@DataMovimentoEstoque", item.DataMovimentoEstoque.ToString("yyyy-MM-dd"));
                    parametros.Add("@DataMovimento", item.DataMovimento.ToString("yyyy-MM-dd"));
                    parametros.Add("@CodOperacao", pedidoIxvinia.CodOperacao);
                    parametros.Add("@TipoMovimento", tipoMovimento);
                    parametros.Add("@FlagMovEstoque", flagMovEstoque);
                    parametros.Add("@CodPedido", pedidoIxvinia.CodPedido);
                    parametros.Add("@QuantPedida", item.QuantPedida);
                    parametros.Add("@ValorBruto", item.ValorBruto);
                    parametros.Add("@ValorTotal", item.ValorTotal);
                    parametros.Add("@CodEntidade", pedidoIxvinia.CodEntidade);
                    parametros.Add("@NumPedCliente", item.NumPedidoCliente);
                    parametros.Add("@NumSeqItem", item.NumSeqItem);
                    parametros.Add("@CodListaPreco", item.CodListaPreco);
                    parametros.Add("@CustoFor", item.ValorCustoFor);
                    parametros.Add("@CustoMed", item.ValorCustoMed);
                    parametros.Add("@CustoUlt", item.ValorCustoUlt);
                    parametros.Add("@CustoUltReal", item.ValorCustoUltReal);
                    // With no selected sale price configured, price type 1 is sent.
                    parametros.Add("@TipoPreco", _configCommercePlus.PrecoVendaSelecionado ?? 1);
                    parametros.Add("@AliqIpi", item.AliqIPI);

                    var intRetorno = _dbConnection.Execute(strSql.ToString(), parametros);
                    // Only an item whose row was actually inserted gets its launch number and
                    // auxiliary rows; with an unknown product it keeps whatever NumLancamento it
                    // had.
                    if (intRetorno > 0)
                    {
                        if (indiceItem > -1)
                        {
                            pedidoIxvinia.ListaItens[indiceItem].NumLancamento = seqItem;
                        }
                        else
                        {
                            item.NumLancamento = seqItem;
                        }


                        if (item.EstoqueAux != null && item.EstoqueAux.Count > 0)
                        {
                            // Passes the same number just stored on the item, linking the
                            // auxiliary rows to this MovEstoque row.
                            InserirMovEstoqueAux(seqItem, item);
                        }
                    }
                }

                // Returns the caller's own list, now carrying the launch numbers assigned above.
                return pedidoIxvinia.ListaItens;
            }
            catch (Exception ex)
            {
                // Only the inner message is kept; the new exception does not wrap the original
                // one.
                throw new Exception("Erro ao incluir Itens do Pedido: " + ex.Message);
            }
        }
        /// <summary>
        /// Inserts every observation of the order into ObsPedidos; with a null or empty list it
        /// only opens the connection if needed and writes nothing.
        /// </summary>
        public void PostIncluirObservacoes(Pedido pedidoIxvinia)
        {
            var strSql = new StringBuilder();
            var parametros = new Dictionary<string, object>();

            try
            {
                strSql.AppendLine("Insert into ObsPedidos(Empresa, CodPedido, Sequencia, Observacao,");
                strSql.AppendLine("                       FlagImpPedido, FlagImpNota, Origem)");
                strSql.AppendLine("                values(@Empresa, @CodPedido, @Sequencia, @Obs,");
                strSql.AppendLine("                       @ImpPedido, @ImpNota, @Origem)");

                if (_dbConnection.State == System.Data.ConnectionState.Closed)
                {
                    _dbConnection.Open();
                }

                if (pedidoIxvinia.ListaObservacoes != null && pedidoIxvinia.ListaObservacoes.Count > 0)
                {
                    foreach (var item in pedidoIxvinia.ListaObservacoes)
                    {
                        // The sequence comes from each observation as given, so duplicate values
                        // are passed to the database unchanged.
                        parametros.Add("@Sequencia", item.Sequencia);
                        // Company and order code come from the order object here, not from
                        // configuration as in the item insert.
                        parametros.Add("@Empresa", pedidoIxvinia.Empresa);
                        parametros.Add("@CodPedido", pedidoIxvinia.CodPedido);
                        // Surrounding whitespace is trimmed from the text before storing.
                        parametros.Add("@Obs", item.Observacoes.Trim());
                        parametros.Add("@ImpPedido", item.FlagImpPedido);
                        parametros.Add("@ImpNota", item.FlagImpNota);
                        parametros.Add("@Origem", item.Origem);

                        _dbConnection.Execute(strSql.ToString(), parametros);
                        // Cleared after each row so the next iteration can Add the same parameter
                        // names again.
                        parametros.Clear();
                    }
                }
            }
            catch (Exception ex)
            {
                // As with the items, failures surface as a new Exception with a fixed prefix and
                // the inner message only.
                throw new Exception("Erro ao incluir Observações do Pedido: " + ex.Message);
            }
        }
    }
}
