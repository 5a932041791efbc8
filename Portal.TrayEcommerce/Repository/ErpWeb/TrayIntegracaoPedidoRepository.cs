/*
 * Stores and reads order-integration records in Cli_TrayIntegracaoPedido, and their item rows in
 * Cli_TrayIntegracaoPedidoItem, using Dapper over a single injected IDbConnection. The three
 * readers start from GetSelectPadrao, append a Where clause that always includes the configured
 * platform code, and then load each record's items with GetItensPedido, which costs one extra
 * query per record. IncluirIntegracaoPedido inserts the header, takes the new identity and then
 * inserts the items through ProcessarItens, while the two Setar methods update columns by
 * IdRegistro. Every method opens the connection only if it is Closed, and none of them closes it,
 * so its lifetime belongs to whoever supplied it. Failures are rethrown as a plain Exception whose
 * message is a fixed prefix plus the original message, without the original exception attached.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Dapper;
using IntegracaoB2B.Common.Models.PortalTrayEcommerce;
using Portal.TrayEcommerce.Models.ErpWeb;

namespace Portal.TrayEcommerce.Repository.ErpWeb
{
    public class TrayIntegracaoPedidoRepository : ITrayIntegracaoPedidoRepository
    {
        /// <summary>
        /// Shared by all methods; opened on demand and left open afterwards.
        /// </summary>
        private readonly IDbConnection _dbConnection;
        /// <summary>
        /// Its CodigoPlataforma limits each of the three header reads to the configured platform.
        /// </summary>
        private readonly IConfigTrayEcommerce _configTray;

        public TrayIntegracaoPedidoRepository(IDbConnection dbConnection, IConfigTrayEcommerce configTray)
        {
            _dbConnection = dbConnection;
            _configTray = configTray;
        }

        /// <summary>
        /// Finds the record whose generated ERP order is idPedidoIxvinia. Returns null when there
        /// is none; otherwise returns the record with its items loaded.
        /// </summary>
        public Cli_TrayIntegracaoPedido GetIntegracaoPedidoIxvinia(int idPedidoIxvinia)
        {
            try
            {
                var sbQuery = GetSelectPadrao();
                // Both values go in as parameters rather than being spliced into the SQL text.
                var dictParameters = new Dictionary<string, object>
                {
                    { "@IdPedidoGerado", idPedidoIxvinia },
                    { "@IdPlataforma", _configTray.CodigoPlataforma },
                };

                sbQuery.AppendLine("Where IP.IdPedidoGerado = @IdPedidoGerado");
                sbQuery.AppendLine("  and IP.IdPlataforma = @IdPlataforma");

                // Opening only when Closed lets the same connection be reused across calls.
                if(_dbConnection.State == ConnectionState.Closed)
                {
                    _dbConnection.Open();
                }

                // The left join to fiNotaFiscalPedido can return one row per invoice of the
                // generated order. FirstOrDefault keeps only the first of those rows, and with no
                // Order By, which one comes first is up to the database.
                var resultado = _dbConnection.Query<Cli_TrayIntegracaoPedido>(sbQuery.ToString(), dictParameters).FirstOrDefault();

                if(resultado != null)
                {
                    // Items come from a second query keyed by the record's own IdRegistro, not by
                    // the ERP order id.
                    resultado.ItensIntegracao = GetItensPedido(resultado.IdRegistro);
                }

                return resultado;
            }
            catch (Exception ex)
            {
                // Also wraps failures from GetItensPedido, so the caller sees this prefix followed
                // by that method's own message.
                throw new Exception("Erro ao obter dados do pedido importado pelo código IXVINIA: " + ex.Message);
            }
        }

        /// <summary>
        /// Same lookup as GetIntegracaoPedidoIxvinia, but by the platform's order id; returns null
        /// when nothing matches, otherwise the record with its items.
        /// </summary>
        public Cli_TrayIntegracaoPedido GetIntegracaoPedidoTray(string idPedidoTray)
        {
            try
            {
                var sbQuery = GetSelectPadrao();
                // The id is trimmed, matching how IncluirIntegracaoPedido stores IdPedidoOrigem,
                // so ' 123 ' finds the row stored as '123'. A null id throws inside the try and
                // surfaces as the wrapped exception.
                var dictParameters = new Dictionary<string, object>
                {
                    { "@IdPedidoTray", idPedidoTray.Trim() },
                    { "@IdPlataforma", _configTray.CodigoPlataforma },
                };

                sbQuery.AppendLine("Where IP.IdPedidoOrigem = @IdPedidoTray");
                sbQuery.AppendLine("  and IP.IdPlataforma = @IdPlataforma");

                if (_dbConnection.State == ConnectionState.Closed)
                {
                    _dbConnection.Open();
                }

                // As in the other lookup, only the first of possibly several joined rows is kept.
                var resultado = _dbConnection.Query<Cli_TrayIntegracaoPedido>(sbQuery.ToString(), dictParameters).FirstOrDefault();

                if (resultado != null)
                {
                    resultado.ItensIntegracao = GetItensPedido(resultado.IdRegistro);
                }

                return resultado;
            }
            catch (Exception ex)
            {
                throw new Exception("Erro ao obter dados do pedido importado pelo código Tray: " + ex.Message);
            }
        }

        /// <summary>
        /// Lists the records of the configured platform that are still waiting for a tracking code,
        /// each with its items; returns an empty list when there are none.
        /// </summary>
        public List<Cli_TrayIntegracaoPedido> GetPedidosComRastreioPendente()
        {
            try
            {
                var sbQuery = GetSelectPadrao();
                var dictParameters = new Dictionary<string, object>
                {
                    { "@IdPlataforma", _configTray.CodigoPlataforma },
                };

                sbQuery.AppendLine("Where IP.IdPlataforma = @IdPlataforma");
                // Only an empty string counts as pending: a NULL CodRastreio fails this
                // comparison, and any non-empty code drops the row from the result.
                sbQuery.AppendLine("  and IP.CodRastreio = ''");
                sbQuery.AppendLine("  and IP.CodRastreio <> 'NAO RASTREAR'");

                if (_dbConnection.State == ConnectionState.Closed)
                {
                    _dbConnection.Open();
                }

                // The left joins can repeat a record once per invoice, so the same IdRegistro may
                // appear more than once in this list.
                var resultado = _dbConnection.Query<Cli_TrayIntegracaoPedido>(sbQuery.ToString(), dictParameters).ToList();

                foreach (var integracao in resultado)
                {
                    // IndexOf finds this same object through default reference equality, so this
                    // sets the items on the element being visited. Changing a property, rather
                    // than the list itself, is allowed inside foreach.
                    resultado[resultado.IndexOf(integracao)].ItensIntegracao = GetItensPedido(integracao.IdRegistro);
                }

                return resultado;
            }
            catch (Exception ex)
            {

                throw new Exception("Erro ao obter pedidos com rastreio pendentes: " + ex.Message);
            }
        }

        /// <summary>
        /// Inserts the header row, writes the new identity back into integracaoPedido.IdRegistro,
        /// inserts the items, and returns that id.
        /// </summary>
        public int IncluirIntegracaoPedido(Cli_TrayIntegracaoPedido integracaoPedido)
        {
            try
            {
                var sbQuery = new StringBuilder();
                var dictParameters = new Dictionary<string, object>();

                // Column names must line up with the parameters added below. DataFaturamento is
                // not written here; reads take it from ftPedido instead.
                sbQuery.AppendLine("Insert into Cli_TrayIntegracaoPedido(IdPlataforma, IdPedidoOrigem, DataColeta,");
                sbQuery.AppendLine("              IdEmpresaPedidoGerado, IdPedidoGerado, TotalProduto, ValorFrete,");
                sbQuery.AppendLine("          ValorDesconto, TotalPedido, Observacoes, NumeroItens, XmlJsonPedido,");
                sbQuery.AppendLine("         JsonPedido, CodCondPagto, EmpresaControle, CodControle, CodRastreio) ");
                sbQuery.AppendLine("   values(@IdPlataforma, @IdPedidoOrigem, @DataColeta, @IdEmpresaPedidoGerado,");
                sbQuery.AppendLine("    @IdPedidoGerado, @TotalProduto, @ValorFrete, @ValorDesconto, @TotalPedido,");
                sbQuery.AppendLine("       @Observacoes, @NumeroItens, @XmlJsonPedido, @JsonPedido, @CodCondPagto,");
                sbQuery.AppendLine("    @EmpresaControle, @CodControle, @CodRastreio); ");
                // SCOPE_IDENTITY returns the identity created by the insert in this same batch, so
                // ExecuteScalar<int> yields the new IdRegistro.
                sbQuery.AppendLine(" Select SCOPE_IDENTITY()");

                dictParameters.Add("@IdPlataforma", integracaoPedido.IdPlataforma);
                // IdPedidoOrigem, Observacoes and CodRastreio are trimmed, so each must be
                // non-null; a null one throws and is reported through the catch below.
                dictParameters.Add("@IdPedidoOrigem", integracaoPedido.IdPedidoOrigem.Trim());
                // Only the day is stored: a collection at 14:35 is saved with time 00:00.
                dictParameters.Add("@DataColeta", integracaoPedido.DataColeta.Date);
                dictParameters.Add("@IdEmpresaPedidoGerado", integracaoPedido.IdEmpresaPedidoGerado);
                dictParameters.Add("@IdPedidoGerado", integracaoPedido.IdPedidoGerado);
                // The model's ValorProdutos is written to the column TotalProduto and read back from
                // it by GetSelectPadrao.
                dictParameters.Add("@TotalProduto", integracaoPedido.ValorProdutos);
                dictParameters.Add("@ValorFrete", integracaoPedido.ValorFrete);
                dictParameters.Add("@ValorDesconto", integracaoPedido.ValorDesconto);
                dictParameters.Add("@TotalPedido", integracaoPedido.TotalPedido);
                dictParameters.Add("@Observacoes", integracaoPedido.Observacoes.Trim());
                dictParameters.Add("@NumeroItens", integracaoPedido.NumeroItens);
                dictParameters.Add("@XmlJsonPedido", integracaoPedido.XmlJsonPedido);
                dictParameters.Add("@JsonPedido", integracaoPedido.JsonPedido);
                dictParameters.Add("@CodCondPagto", integracaoPedido.CodCondPagto);
                dictParameters.Add("@EmpresaControle", integracaoPedido.EmpresaControle);
                dictParameters.Add("@CodControle", integracaoPedido.CodControle);
                // Saving an empty tracking code puts this record into
                // GetPedidosComRastreioPendente's result until SetarCodigoRastreio fills it in.
                dictParameters.Add("@CodRastreio", integracaoPedido.CodRastreio.Trim());

                if(_dbConnection.State == ConnectionState.Closed)
                {
                    _dbConnection.Open();
                }

                integracaoPedido.IdRegistro = _dbConnection.ExecuteScalar<int>(sbQuery.ToString(), dictParameters);

                // Items are inserted only after a positive id comes back, since each item row
                // needs it as IdRegistroPedido. Header and items run as separate statements with
                // no transaction here, so an item failure leaves the header and any earlier items
                // stored. In that case the error reads 'Erro ao incluir Cli_IntegracaoPedido: Erro
                // ao inserir itens do pedido integrado: ...'.
                if (integracaoPedido.IdRegistro > 0)
                {
                    this.ProcessarItens(integracaoPedido);
                }

                return integracaoPedido.IdRegistro;
            }
            catch (Exception ex)
            {
                throw new Exception("Erro ao incluir Cli_IntegracaoPedido: " + ex.Message);
            }
        }

        /// <summary>
        /// Sets one record's tracking code by IdRegistro; returns true when a row changed and false
        /// when no record has that id. A non-empty code takes the record out of the
        /// pending-tracking list.
        /// </summary>
        public bool SetarCodigoRastreio(int idRegistro, string codRastreio)
        {
            try
            {
                var sbQuery = new StringBuilder();
                var dictParameters = new Dictionary<string, object>();

                sbQuery.AppendLine("Update Cli_TrayIntegracaoPedido Set CodRastreio = @CodRastreio ");
                sbQuery.AppendLine("Where IdRegistro = @IdRegistro");

                // Trimming means a null code throws, and a whitespace-only code is stored as
                // empty, which keeps the record pending.
                dictParameters.Add("@CodRastreio", codRastreio.Trim());
                dictParameters.Add("@IdRegistro", idRegistro);

                if (_dbConnection.State == ConnectionState.Closed)
                {
                    _dbConnection.Open();
                }

                var linhasAfetadas = _dbConnection.Execute(sbQuery.ToString(), dictParameters);
                return linhasAfetadas > 0;
            }
            catch (Exception ex)
            {
                throw new Exception("Erro ao atualizar código de rastreio: " + ex.Message);
            }
        }

        /// <summary>
        /// Stores the invoice id as CodControle and its company as EmpresaControle on the record
        /// that nota.IdRegistro points to; returns true when a row changed.
        /// </summary>
        public bool SetarFaturamento(NotaFiscalEletronica nota)
        {
            try
            {
                var sbQuery = new StringBuilder();
                var dictParameters = new Dictionary<string, object>();

                // GetSelectPadrao also returns computed CodControle and EmpresaControle values,
                // taken from fiNotaFiscalPedido and ftPedido, alongside these stored columns.
                sbQuery.AppendLine("Update Cli_TrayIntegracaoPedido Set CodControle = @CodControle, EmpresaControle = @Empresa ");
                sbQuery.AppendLine("where IdRegistro = @IdRegistro");

                dictParameters.Add("@CodControle", nota.IdNotaFiscal);
                dictParameters.Add("@Empresa", nota.IdEmpresa);
                dictParameters.Add("@IdRegistro", nota.IdRegistro);

                if (_dbConnection.State == ConnectionState.Closed)
                {
                    _dbConnection.Open();
                }

                var linhasAfetadas = _dbConnection.Execute(sbQuery.ToString(), dictParameters);
                return linhasAfetadas > 0;
            }
            catch (Exception ex)
            {
                throw new Exception("Erro ao setar dados de faturamento: " + ex.Message);
            }
        }

        /// <summary>
        /// Loads the item rows of one header; returns an empty list when it has none.
        /// </summary>
        private List<Cli_TrayIntegracaoPedidoItem> GetItensPedido(int idRegistro)
        {
            try
            {
                // with(nolock) reads without waiting on locks, so rows from uncommitted inserts
                // can be seen. The IdProdutoIXVINIA alias is what fills IdProduto.
                var query = "Select *, IdProdutoIXVINIA as IdProduto from Cli_TrayIntegracaoPedidoItem with(nolock) where IdRegistroPedido = @Id";
                var dictParameters = new Dictionary<string, object>
                {
                    { "@Id", idRegistro },
                };

                if (_dbConnection.State == ConnectionState.Closed)
                {
                    _dbConnection.Open();
                }

                return _dbConnection.Query<Cli_TrayIntegracaoPedidoItem>(query, dictParameters).ToList();
            }
            catch (Exception ex)
            {
                throw new Exception("Erro ao obter itens do Pedido na Tabela Cli_TrayIntegracaoPedidoItem: " + ex.Message);
            }
        }

        /// <summary>
        /// Base select shared by the three readers. Each call returns a fresh builder with no Where
        /// clause, so callers can append their own.
        /// </summary>
        private static StringBuilder GetSelectPadrao()
        {
            var sbQuery = new StringBuilder();

            // Ip.TotalProduto is aliased to ValorProdutos so the model property gets filled.
            // P.IdEntidade has no matching property in Cli_TrayIntegracaoPedido, so it is not
            // mapped onto the record.
            sbQuery.AppendLine("Select Ip.*, Ip.TotalProduto as ValorProdutos, P.IdEntidade, P.DataFaturamento,");
            // When no invoice is linked, CodControle comes back as 0 instead of NULL.
            sbQuery.AppendLine(" IsNull(NFP.IdNotaFiscal, 0) as CodControle, ");
            sbQuery.AppendLine(" P.IdEmpresa as EmpresaControle ");
            sbQuery.AppendLine("from Cli_TrayIntegracaoPedido IP ");
            // Left joins keep records whose generated order or invoice row is missing; the P
            // columns are then NULL.
            sbQuery.AppendLine("left join ftPedido P on P.IdPedido = IP.IdPedidoGerado ");
            sbQuery.AppendLine("left join fiNotaFiscalPedido NFP on NFP.IdPedido = P.IdPedido ");
            
            return sbQuery;
        }

        /// <summary>
        /// Inserts one Cli_TrayIntegracaoPedidoItem row per item, all tied to the header's
        /// IdRegistro. It does nothing when ItensIntegracao is null and inserts nothing for an
        /// empty list.
        /// </summary>
        private void ProcessarItens(Cli_TrayIntegracaoPedido integracaoPedido)
        {
            if (integracaoPedido.ItensIntegracao == null)
            {
                return;
            }

            var sbQuery = new StringBuilder();
            // One dictionary is reused for every item, which is why it is cleared after each
            // insert.
            var dictParameters = new Dictionary<string, object>();

            sbQuery.AppendLine("Insert into Cli_TrayIntegracaoPedidoItem(IdRegistroPedido, IdProdutoIXVINIA,");
            sbQuery.AppendLine("                IdProdutoSite, Quantidade, ValorUnitario, ValorTotal)");
            sbQuery.AppendLine("                            values(@IdRegistroPedido, @IdProdutoIXVINIA,");
            sbQuery.AppendLine(" @IdProdutoSite, @Quantidade, @ValorUnitario, @ValorTotal)");

            foreach (var item in integracaoPedido.ItensIntegracao)
            {
                dictParameters.Add("@IdRegistroPedido", integracaoPedido.IdRegistro);
                dictParameters.Add("@IdProdutoIXVINIA", item.IdProduto);
                dictParameters.Add("@IdProdutoSite", item.IdProdutoSite);
                dictParameters.Add("@Quantidade", item.Quantidade);
                dictParameters.Add("@ValorUnitario", item.ValorUnitario);
                dictParameters.Add("@ValorTotal", item.ValorTotal);
                
                try
                {
                    _dbConnection.Execute(sbQuery.ToString(), dictParameters);
                    // Clearing is needed before the next item's Add calls, which would otherwise
                    // throw on duplicate keys. With two items, the first insert runs, the
                    // dictionary empties, and the second item refills the same six keys.
                    dictParameters.Clear();
                }
                catch (Exception ex)
                {
                    // The loop stops at the first failure, and rows already inserted for earlier
                    // items stay in place.
                    throw new Exception("Erro ao inserir itens do pedido integrado: " + ex.Message);
                }
            }
        }
    }
}
