/*
 * Finds invoices queued in plSincNotaFiscal that belong to orders from the configured Tray
 * platform, attaches each invoice's items, and marks the queue rows as handled.
 * GetNotasPendentesSincronizacao reads the pending invoices and then runs GetItensNotaFiscal once
 * per invoice, so one call issues N+1 queries. AtualizaSincNotaFiscal uses the DataCriacao read by
 * the pending query to decide which queue rows to flag. Each method opens the connection unless it
 * is already Open. CodigoPlataforma from the injected configuration filters all three queries.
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
    public class NotaFiscalEletronicaRepository : INotaFiscalEletronicaRepository
    {
        private readonly IDbConnection _dbConnection;
        private IConfigTrayEcommerce _configTray;

        public NotaFiscalEletronicaRepository(IDbConnection dbConnection, IConfigTrayEcommerce configTray)
        {
            _dbConnection = dbConnection;
            _configTray = configTray;
        }

        public List<NotaFiscalEletronica> GetNotasPendentesSincronizacao()
        {
            try
            {
                var sql = new StringBuilder();
                var parameters = new Dictionary<string, object>()
                {
                    {"@IdPlataforma", _configTray.CodigoPlataforma }
                };

                // Sinc.DataCriacao is selected so that AtualizaSincNotaFiscal can later limit its
                // update to queue rows that existed when this list was read.
                sql.AppendLine($"Select NF.IdNotaFiscal, NF.IdEmpresa, NF.NumeroDocumento, NF.Serie, NF.DataEmissao,");
                sql.AppendLine($"       NF.ValorTotalNota, NF.NFeChaveAcesso, NFe.NFeXML, NFP.IdPedido,");
                sql.AppendLine($"       PedidoTray.IdPedidoOrigem, PedidoTray.IdRegistro, Sinc.DataCriacao ");
                sql.AppendLine($"from plSincNotaFiscal Sinc with(nolock) ");
                sql.AppendLine($"left join fiNotaFiscalEletronica NFe with(nolock) on NFe.IdNotaFiscal = Sinc.IdNotaFiscal ");
                sql.AppendLine($"left join fiNotaFiscal NF with(nolock) on NF.IdNotaFiscal = NFe.IdNotaFiscal ");
                sql.AppendLine($"left join fiNotaFiscalPedido NFP with(nolock) on NFP.IdNotaFiscal = NFe.IdNotaFiscal ");
                sql.AppendLine($"left join Cli_TrayIntegracaoPedido PedidoTray on PedidoTray.IdPedidoGerado = NFP.IdPedido ");
                // These WHERE conditions test columns of NFP, NF and PedidoTray. As a result, a
                // queue row with no matching invoice, order link or Tray origin id is dropped, and
                // those left joins act as inner joins. Only rows with FlagAtualizado = 0 and a
                // product value above zero are returned.
                sql.AppendLine($"where NFP.IdPedido in (Select IdPedidoGerado from Cli_TrayIntegracaoPedido PedidoTray1 with(nolock)");
                sql.AppendLine($"                        where PedidoTray1.IdPlataforma = @IdPlataforma)");
                sql.AppendLine($"  and NF.ValorProdutos > 0");
                sql.AppendLine($"  and Sinc.FlagAtualizado = 0");
                sql.AppendLine($"  and PedidoTray.IdPedidoOrigem is not null ");
                sql.AppendLine($"order by PedidoTray.IdPedidoOrigem");

                if (_dbConnection.State != ConnectionState.Open) _dbConnection.Open();

                List<NotaFiscalEletronica> notas = _dbConnection.Query<NotaFiscalEletronica>(sql.ToString(), parameters).ToList();
                // ToList never returns null, so only the count matters. Each invoice then gets its
                // own item query, filled in place on the listed objects.
                if (notas != null && notas.Count > 0) // buscar os itens da nota
                {
                    foreach (var nota in notas)
                    {
                        nota.ItensNota = GetItensNotaFiscal(nota.IdNotaFiscal);
                    }
                }

                return notas;
            }
            catch (Exception ex)
            {
                throw new Exception("Erro ao obter Notas Pendentes de Sincronização: " + ex.Message);
            }
        }

        public List<ProdutosCFOP> GetItensNotaFiscal(int idNota)
        {
            try
            {
                var sql = new StringBuilder();
                var parameters = new Dictionary<string, object>()
                {
                    {"@IdNota", idNota },
                    {"@IdPlataforma", _configTray.CodigoPlataforma}
                };

                // Returns one row per pair of invoice item and tax row. An item without a tax row
                // still appears, with a null IdCFOP.
                sql.AppendLine($"Select NFI.IdProduto, NFII.IdCFOP,");
                // IdProdutoSite falls back to 0 when the item's order is not linked to this
                // platform. For example, if no Cli_TrayIntegracaoPedido row matches with the
                // platform code, PedidoTray.IdRegistro is null, the subquery finds nothing, and
                // IsNull yields 0.
                sql.AppendLine($"  IsNull((Select Top 1 IdProdutoSite");
                sql.AppendLine($"            from Cli_TrayIntegracaoPedidoItem");
                sql.AppendLine($"           where IdProdutoIXVINIA = NFI.IdProduto");
                sql.AppendLine($"             and IdRegistroPedido = PedidoTray.IdRegistro), 0) as IdProdutoSite ");
                sql.AppendLine($"from fiNotaFiscalItem NFI ");
                sql.AppendLine($"left join fiNotaFiscalItemImposto NFII on NFII.IdNotaFiscalItem = NFI.IdNotaFiscalItem ");
                sql.AppendLine($"left join ftPedidoItem ItPed on ItPed.IdPedidoItem = NFI.IdPedidoItem ");
                sql.AppendLine($"left join Cli_TrayIntegracaoPedido PedidoTray on PedidoTray.IdPedidoGerado = ItPed.IdPedido");
                sql.AppendLine($"                                             and PedidoTray.IdPlataforma = @IdPlataforma ");
                sql.AppendLine($"where NFI.IdNotaFiscal  = @IdNota");

                if (_dbConnection.State != ConnectionState.Open) _dbConnection.Open();

                return _dbConnection.Query<ProdutosCFOP>(sql.ToString(), parameters).ToList();
            }
            catch (Exception ex)
            {
                throw new Exception("Erro ao obter itens da nota fiscal: " + ex.Message);
            }
        }

        /// <summary>
        /// Sets FlagAtualizado to the given value, which can be true or false, and returns true
        /// when at least one queue row changed.
        /// </summary>
        public bool AtualizaSincNotaFiscal(NotaFiscalEletronica nota, bool flagAtualizado)
        {
            try
            {
                var sql = new StringBuilder();
                var parameters = new Dictionary<string, object>()
                {
                    {"@IdNota", nota.IdNotaFiscal },
                    {"@IdPlataforma", _configTray.CodigoPlataforma },
                    {"@DataCriacao", nota.DataCriacao },
                    {"@Flag", flagAtualizado }
                };

                sql.AppendLine($"Update plSincNotaFiscal Set FlagAtualizado = @Flag ");
                // Only rows created no later than the DataCriacao read with the invoice are
                // touched. A queue row added for the same invoice after the list was read keeps
                // its flag and is picked up on a later run.
                sql.AppendLine($"where DataCriacao <= @DataCriacao ");
                sql.AppendLine($"  and IdNotaFiscal = @IdNota");
                sql.AppendLine($"  and IdPlataforma = @IdPlataforma");

                if (_dbConnection.State != ConnectionState.Open) _dbConnection.Open();

                return _dbConnection.Execute(sql.ToString(), parameters) > 0;
            }
            catch (Exception ex)
            {
                throw new Exception("Erro ao atualizar plSincNotaFiscal: " + ex.Message);
            }
        }
    }
}
