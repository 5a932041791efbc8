/*
 * Reads pending ERP data for the platform integration through one shared IDbConnection, filtered
 * by values from the configuration. One method maps a tax number to an entity id. The other builds
 * a batch of pending orders, each with its items and a customer payload. Both methods open the
 * connection only when it is closed and never close it, so the caller owns its lifetime. Any
 * failure is rethrown as a plain Exception carrying only the original message text.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Dapper;
using IntegracaoB2B.Common.Helpers;
using IntegracaoB2B.Common.Models.PortalLanriZo;
using Newtonsoft.Json;
using Portal.LanriZo.Models.ErpWeb;

namespace Portal.LanriZo.Repository
{
    /// <summary>
    /// Looks up business partners in tbEntidade by tax number.
    /// </summary>
    public class EntidadeRepository : IEntidadeRepository
    {
        /// <summary>
        /// Shared by every query in this class, including the per-order item queries, so it must
        /// not be used by another command at the same time.
        /// </summary>
        private readonly IDbConnection _dbConnection;
        private readonly IConfigLanriZo _configLanriZo;

        public EntidadeRepository(IDbConnection dbConnection, IConfigLanriZo configLanriZo)
        {
            _dbConnection = dbConnection;
            _configLanriZo = configLanriZo;
        }

        /// <summary>
        /// Returns IdEntidade as a string, or null when no entity of the configured TipoEntidade has
        /// this tax number. The first row is returned if several share it.
        /// </summary>
        public string GetEntidadeDtoPorCnpj(string numCnpj)
        {
            try
            {
                var sql = new StringBuilder();
                var cols = new Dictionary<string, object>();

                sql.Append("Select IdEntidade from tbEntidade where NumCNPJ = @NumCnpj and IdTipoEntidade = @TipoEntidade");
                // Trimmed so padded input still matches. A null numCnpj throws and is rethrown
                // with the message below.
                cols.Add("@NumCnpj", numCnpj.Trim());
                // Restricts the match to the configured entity type, so a tax number that is
                // registered only under another type yields null.
                cols.Add("@TipoEntidade", _configLanriZo.TipoEntidade);
                if (_dbConnection.State == ConnectionState.Closed) _dbConnection.Open();

                return _dbConnection.Query<string>(sql.ToString(), cols).FirstOrDefault();
            }
            catch (Exception e)
            {
                // The new exception carries only the message text. The original exception is not
                // attached as its inner exception.
                throw new Exception("Erro ao obter Entidade por CNPJ/CPF: " + e.Message);
            }
        }

        /// <summary>
        /// Reads up to 50 ERP orders queued in plSincPedido for this platform and company that have
        /// no successful order log yet (CodOrigem is the order id), with their items and the customer
        /// to register on the platform first.
        /// </summary>
        public async Task<List<PedidosPendentesDTO>> GetPedidosPendentesSincronizacao()
        {
            try
            {
                var sql = new StringBuilder();
                var cols = new Dictionary<string, object>();

                // Together with the Order by at the end, each call returns at most the 50 lowest
                // pending order ids. The caller has to repeat the call to drain the queue. IsNull
                // turns a missing entity's fields into ''.
                sql.AppendLine("Select Top 50 P.IdPedido, P.IdEntidade, IsNull(E.NumCNPJ, '') as NumCNPJ,");
                sql.AppendLine("       IsNull(E.RazaoSocial, '') as RazaoSocial, IsNull(E.NumInscricaoEstadual, '') as NumInscricao");
                sql.AppendLine("from plSincPedido Sinc ");
                sql.AppendLine("inner join ftPedido P on P.IdPedido = Sinc.IdPedido ");
                sql.AppendLine("left join tbEntidade E on E.IdEntidade = P.IdEntidade ");
                sql.AppendLine("where Sinc.IdPlataforma = @IdPlataforma");
                // This method only reads the flag and never sets it. An order stays pending until
                // something else marks it.
                sql.AppendLine("  and Sinc.FlagAtualizado = 0");
                sql.AppendLine("  and P.IdEmpresa = @IdEmpresa");
                // Skips any order that already has a successful order log, even while its flag is
                // still 0. Order 1234 is matched by a CodOrigem of exactly "1234", the same text
                // this method puts in CodOrigem below.
                sql.AppendLine("  and not exists (Select 1 from tbLogIntegracao L");
                sql.AppendLine("                   where L.TipoIntegracao = @TipoIntegracao");
                sql.AppendLine("                     and L.FlagSucesso = 1");
                sql.AppendLine("                     and L.CodOrigem = Cast(P.IdPedido as varchar(20)))");
                sql.AppendLine("Order by P.IdPedido");

                cols.Add("@IdPlataforma", _configLanriZo.IdPlataforma);
                cols.Add("@IdEmpresa", _configLanriZo.IdEmpresa);
                cols.Add("@TipoIntegracao", (int)TipoLogIntegracaoEnum.Pedido);

                if (_dbConnection.State == ConnectionState.Closed) _dbConnection.Open();

                var pedidos = await _dbConnection.QueryAsync<dynamic>(sql.ToString(), cols);

                // Runs once per order on the same connection, so a full batch costs up to 51 round
                // trips.
                var sqlItens = "Select IdProduto, QuantPedida, ValorBruto from ftPedidoItem where IdPedido = @IdPedido";
                var lista = new List<PedidosPendentesDTO>();

                foreach (var pedido in pedidos)
                {
                    int idPedido = DynamicUtil.ToInt(pedido.IdPedido);
                    string idEntidade = DynamicUtil.ToString(pedido.IdEntidade);

                    // Bases holds the entity id only when the order has one, otherwise it is an
                    // empty list. Cliente is a JSON string with codigo, documento, nome and ie.
                    var cliente = new ClientePedidoPendenteDTO
                    {
                        Bases = string.IsNullOrEmpty(idEntidade) ? new List<string>() : new List<string> { idEntidade },
                        Cliente = JsonConvert.SerializeObject(new
                        {
                            codigo = idEntidade,
                            documento = DynamicUtil.ToString(pedido.NumCNPJ),
                            nome = DynamicUtil.ToString(pedido.RazaoSocial),
                            ie = DynamicUtil.ToString(pedido.NumInscricao)
                        })
                    };

                    var itens = await _dbConnection.QueryAsync<PedidoItemDto>(sqlItens, new Dictionary<string, object> { { "@IdPedido", idPedido } });

                    // Each order becomes one DTO with a single customer entry. NumeroDocumento and
                    // CodOrigem both carry the order id.
                    lista.Add(new PedidosPendentesDTO
                    {
                        NumeroDocumento = idPedido,
                        CodOrigem = idPedido.ToString(),
                        CodOrigemBase = idEntidade,
                        Pedidos = new List<ClientePedidoPendenteDTO> { cliente },
                        Itens = itens.ToList()
                    });
                }

                // Empty when nothing is pending.
                return lista;
            }
            catch (Exception e)
            {
                throw new Exception("Erro ao obter pedidos pendentes de sincronização: " + e.Message);
            }
        }
    }
}
