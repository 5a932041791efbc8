/*
 * Records orders imported from an external platform in the IntegracaoPedido and
 * IntegracaoPedidoItem tables and reads them back by origin order number. The injected
 * configuration supplies the platform code, which filters and stamps every row, and the database
 * type, which chooses between a Firebird path and a SQL Server path. On Firebird, Salvar fetches
 * the header id from a generator before inserting. On SQL Server, it reads the id back with
 * SCOPE_IDENTITY. Salvar then passes that id to InserirItensPedido so each item row points to its
 * header. Every method opens the shared connection only when it is closed and leaves it open.
 */
using Portal.CommercePlus.Models.IXVINIA2003;
using System.Data;
using System;
using System.Text;
using Dapper;
using System.Collections.Generic;
using System.Linq;
using IntegracaoB2B.Common.Models.PortalCommercePlus;

namespace Portal.CommercePlus.Repository.Ixvinia2003
{
    public partial class IntegracaoPedidoRepository : IIntegracaoPedidoRepository
    {
        #region Atributos
        /// <summary>
        /// One connection is shared by all methods here. Each query opens it lazily if it is
        /// closed, and nothing in this class closes it.
        /// </summary>
        private readonly IDbConnection _dbConnection;
        /// <summary>
        /// Provides CodigoPlataforma, which scopes reads and writes to one platform, and
        /// TipoBancoDados, which switches SQL dialect and id generation.
        /// </summary>
        private readonly IConfigCommercePlus _configCommercePlus;
        #endregion


        #region Construtores

        public IntegracaoPedidoRepository(IDbConnection dbConnection, IConfigCommercePlus configCommercePlus)
        {
            _dbConnection = dbConnection;
            _configCommercePlus = configCommercePlus;
        }
        #endregion


        #region Métodos Get

        /// <summary>
        /// Looks up the stored order whose origin number and platform code both match. Returns null
        /// when no row is found, otherwise the object built from the first matching row.
        /// </summary>
        public IntegracaoPedido GetLayoutIntegracaoPedido(string idPedidoOrigem)
        {
            try
            {
                StringBuilder query = new StringBuilder();
                var parametros = new Dictionary<string, object>() { { "@IdOrigem", idPedidoOrigem } };


                query.AppendLine("Select * from IntegracaoPedido ");
                query.AppendLine("where NumeroPedidoOrigem = @IdOrigem");
                // The platform filter keeps identical origin numbers from different platforms
                // apart.
                query.AppendLine("  and CodPlataforma = @CodPlataforma");

                parametros.Add("@Origem", idPedidoOrigem);
                parametros.Add("@CodPlataforma", _configCommercePlus.CodigoPlataforma);

                if (_dbConnection.State == ConnectionState.Closed)
                {
                    _dbConnection.Open();
                }
                // The async query is blocked on with Result, so this method stays synchronous.
                // Rows come back as dynamic objects, not typed entities.
                dynamic existePedido = _dbConnection.QueryAsync<dynamic>(query.ToString(), parametros).Result;

                if (existePedido == null || existePedido?.Count == 0)
                {
                    return null;
                }

                // Only the first row is used, even if duplicates exist for the same origin number
                // and platform.
                return ObterIntegracaoPedido(existePedido?[0]);
            }
            catch (Exception erro)
            {
                // Any failure, including one from ObterIntegracaoPedido, is rethrown as a plain
                // Exception that keeps only the original message.
                throw new Exception("Erro ao obter Integração Pedido: " + erro.Message);
            }
        }
        #endregion


        #region Métodos Salvar - Inserir - Alterar

        /// <summary>
        /// Inserts the order header and then its items, and returns the header's new IdRegistro.
        /// The same value is also written back into the passed object.
        /// </summary>
        public int Salvar(IntegracaoPedido integracaoPedido)
        {
            try
            {
                StringBuilder query = new StringBuilder();
                var parametros = new Dictionary<string, object>();
                var inserido = false;

                // The Firebird branch supplies IdRegistro explicitly and also writes
                // ArquivoJsonPedido. The SQL Server branch leaves both out and relies on an
                // identity column.
                if (_configCommercePlus.TipoBancoDados == IConfigCommercePlus.EnumTipoBancoDados.Firebird)
                {
                    //Firebird não suporta campo Auto-incremento, então é necessário pegar o próximo valor da sequencia e insert manual
                    integracaoPedido.IdRegistro = GerarProximaSequenciaPedido();


                    query.AppendLine("Insert into IntegracaoPedido(IdRegistro, CodPlataforma, NumeroPedidoOrigem,");
                    query.AppendLine("                             DataColeta, EmpresaPedidoGerado,");
                    query.AppendLine("                             CodPedidoGerado, TotalProduto, ValorFrete,");
                    query.AppendLine("                             TotalPedido, Observacoes, NumeroItens, JsonPedido,");
                    query.AppendLine("                             CodCondPagto, CodControle, CodRastreio, ValorDesconto, ArquivoJsonPedido)");
                    query.AppendLine("                      values(@IdRegistro, @Plataforma, @Origem, @Coleta,");
                    query.AppendLine("                             @Empresa, @Gerado, @Produtos, @Frete, @Pedido,");
                    query.AppendLine("                             @Obs, @Itens, @Json, @CondPagto,");
                    query.AppendLine("                             @CodControle, @CodRastreio, @Desconto, @ArquivoJson)");

                    parametros.Add("@IdRegistro", integracaoPedido.IdRegistro);
                }
                else
                {
                    query.AppendLine("Insert into IntegracaoPedido(CodPlataforma, NumeroPedidoOrigem, DataColeta,");
                    query.AppendLine("                             EmpresaPedidoGerado, CodPedidoGerado,");
                    query.AppendLine("                             TotalProduto, ValorFrete, TotalPedido,");
                    query.AppendLine("                             Observacoes, NumeroItens, JsonPedido,");
                    query.AppendLine("                             CodCondPagto, CodControle, CodRastreio, ValorDesconto)");
                    query.AppendLine("                      values(@Plataforma, @Origem, @Coleta, @Empresa, @Gerado,");
                    query.AppendLine("                              @Produtos, @Frete, @Pedido, @Obs, @Itens,");
                    query.AppendLine("                             @Json, @CondPagto, @CodControle, @CodRastreio, @Desconto); ");
                    // Runs in the same batch as the insert, so the scalar read below receives the
                    // identity created by this insert.
                    query.AppendLine("Select SCOPE_IDENTITY() as Id");
                }

                parametros.Add("@Plataforma", _configCommercePlus.CodigoPlataforma);
                // Trim throws on a null origin number or null Observacoes. The catch below turns
                // that into the generic registration error.
                parametros.Add("@Origem", integracaoPedido.NumeroPedidoOrigem.Trim());
                parametros.Add("@Coleta", integracaoPedido.DataColeta);
                parametros.Add("@Empresa", integracaoPedido.EmpresaPedidoGerado);
                parametros.Add("@Gerado", integracaoPedido.CodPedidoGerado);
                parametros.Add("@Produtos", integracaoPedido.TotalProduto);
                parametros.Add("@Frete", integracaoPedido.ValorFrete);
                parametros.Add("@Pedido", integracaoPedido.TotalPedido);
                parametros.Add("@Obs", integracaoPedido.Observacoes.Trim());
                parametros.Add("@Itens", integracaoPedido.NumeroItens);
                parametros.Add("@Json", integracaoPedido.JsonPedido);
                parametros.Add("@CondPagto", integracaoPedido.CodCondPagto);
                parametros.Add("@CodControle", integracaoPedido.CodControle);
                parametros.Add("@CodRastreio", integracaoPedido.CodRastreio);
                parametros.Add("@Desconto", integracaoPedido.ValorDesconto);
                parametros.Add("@ArquivoJson", integracaoPedido.ArquivoJson);

                if (_dbConnection.State == ConnectionState.Closed)
                {
                    _dbConnection.Open();
                }

                if (_configCommercePlus.TipoBancoDados == IConfigCommercePlus.EnumTipoBancoDados.Firebird)
                {
                    // On Firebird, success means at least one affected row. If nothing was
                    // inserted, the items are skipped.
                    inserido = _dbConnection.Execute(query.ToString(), parametros) > 0;
                }
                else
                {
                    //SQL retorna o Id do registro inserido
                    integracaoPedido.IdRegistro = _dbConnection.ExecuteScalar<int>(query.ToString(), parametros);
                    // On SQL Server, a returned scalar is taken as success. The numeric
                    // SCOPE_IDENTITY value is converted to int, for example 57, which the items
                    // then reference.
                    inserido = true;
                }


                // Items are inserted only after the header has its id, because each item row needs
                // IdRegistroPedido.
                if (inserido && integracaoPedido.ItensPedido != null && integracaoPedido.ItensPedido.Count > 0)
                {
                    InserirItensPedido(integracaoPedido);
                }
                return integracaoPedido.IdRegistro;
            }
            catch (Exception erro)
            {
                // The wrapped message carries the inner message and stack trace as text. This
                // includes errors thrown while inserting items.
                throw new Exception("Erro ao registrar integração Pedido: " + erro.Message + "\n" + erro.StackTrace);
            }
        }

        /// <summary>
        /// Gera o próximo id do pedido com base um valor gerado no banco de dados
        /// </summary>
        private int GerarProximaSequenciaPedido()
        {
            try
            {
                // Gen_Id with step 1 increments the Firebird generator and returns the new value.
                // RDB$DATABASE is the one-row system table, so exactly one value comes back.
                string queryAux = "Select Gen_Id(gen_integracaopedido_id,1) as SequenciaGerada From RDB$DATABASE";

                if (_dbConnection.State == ConnectionState.Closed)
                {
                    _dbConnection.Open();
                }
                // FirstOrDefault would give 0 if no row were returned.
                return _dbConnection.Query<int>(queryAux, buffered: true).FirstOrDefault();
            }
            catch (Exception)
            {
                // Any exception results in 1 being returned rather than an error.
                return 1;
            }
        }

        /// <summary>
        /// Gera o próximo id do item do pedido com base um valor gerado no banco de dados
        /// </summary>
        private int GerarProximaSequenciaItens()
        {
            try
            {
                // Same mechanism as the header sequence, but uses the separate generator for item
                // ids.
                string queryAux = "Select Gen_Id(gen_integracaopedidoitem_id,1) as SequenciaGerada From RDB$DATABASE";

                if (_dbConnection.State == ConnectionState.Closed)
                {
                    _dbConnection.Open();
                }
                return _dbConnection.Query<int>(queryAux, buffered: true).FirstOrDefault();
            }
            catch (Exception)
            {
                // As with the header sequence, any exception results in 1 being returned.
                return 1;
            }
        }

        /// <summary>
        /// Inserir os itens independente se mudar cabecalho do pedido
        /// </summary>
        private void InserirItensPedido(IntegracaoPedido integracaoPedido)
        {
            try
            {
                StringBuilder query = new StringBuilder();
                var parametros = new Dictionary<string, object>();

                // The SQL text is built once and reused for every item; only the parameter values
                // change per row.
                if (_configCommercePlus.TipoBancoDados == IConfigCommercePlus.EnumTipoBancoDados.Firebird)
                {
                    query.AppendLine("Insert into IntegracaoPedidoItem(IdRegistroItem, IdRegistroPedido, CodProdutoIxvinia,");
                    query.AppendLine("                                 CodProdutoSite, Quantidade, ValorUnitario, ValorTotal)");
                    query.AppendLine("                          values(@IdRegistroItem, @IdRegPedido, @IdIxvinia, @IdSite,");
                    query.AppendLine("                                 @Qtd, @VlrUni, @VlrTot)");
                }
                else
                { //SQL
                    query.AppendLine("Insert into IntegracaoPedidoItem(IdRegistroPedido, CodProdutoIxvinia, CodProdutoSite,");
                    query.AppendLine("                                 Quantidade, ValorUnitario, ValorTotal)");
                    query.AppendLine("                          values(@IdRegPedido, @IdIxvinia, @IdSite,");
                    query.AppendLine("                                 @Qtd, @VlrUni, @VlrTot)");
                }

                foreach (var prod in integracaoPedido.ItensPedido)
                {
                    if (_configCommercePlus.TipoBancoDados == IConfigCommercePlus.EnumTipoBancoDados.Firebird)
                    {
                        // Each item calls the generator, so three items draw three consecutive
                        // values, for example 100, 101 and 102.
                        parametros.Add("@IdRegistroItem", GerarProximaSequenciaItens());
                    }
                    parametros.Add("@IdRegPedido", integracaoPedido.IdRegistro);

                    parametros.Add("@IdIxvinia", prod.IdProdutoIxvinia);
                    parametros.Add("@IdSite", prod.IdProdutoSite.Trim());
                    parametros.Add("@Qtd", prod.Quantidade);
                    parametros.Add("@VlrUni", prod.ValorUnitario);
                    parametros.Add("@VlrTot", prod.ValorTotal);

                    // Each item is a separate command. If one fails partway, earlier items stay
                    // inserted and the loop stops.
                    _dbConnection.Execute(query.ToString(), parametros);
                    // Clearing is required because Dictionary.Add throws on a duplicate key, and
                    // the next item adds the same names again.
                    parametros.Clear();
                }

            }
            catch (Exception erroItem)
            {
                throw erroItem;
            }
        }
        #endregion
    }
}
