/*
 * Reads and writes the one row kept per platform in Cli_IntegracaoLanriZo. GetIntegracao looks the
 * row up by platform id and returns null when there is none. Salvar inserts or updates that row
 * depending on the inclusao flag, so the caller needs the lookup result to choose the flag. Both
 * methods rethrow any failure as a plain Exception whose text joins the outer and inner messages.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Dapper;
using IntegracaoB2B.Common.Models.PortalLanriZo;
using Portal.LanriZo.Models.ErpWeb;

namespace Portal.LanriZo.Repository
{
    /// <summary>
    /// Keeps one row per platform in Cli_IntegracaoLanriZo, holding the id and date of the
    /// last order imported from that platform.
    /// </summary>
    public class CliIntegracaoLanriZoRepository : ICliIntegracaoLanriZoRepository
    {
        /// <summary>
        /// Shared by both methods. GetIntegracao opens it when it is closed and closes it in its
        /// finally block, so the connection is left closed after each lookup.
        /// </summary>
        private readonly IDbConnection _dbConnection;
        private readonly IConfigLanriZo _configLanriZo;

        public CliIntegracaoLanriZoRepository(IDbConnection dbConnection, IConfigLanriZo config)
        {
            _dbConnection = dbConnection;
            _configLanriZo = config;
        }

        public Cli_IntegracaoLanriZo GetIntegracao(int idPlataforma)
        {
            try
            {
                var sql = new StringBuilder();
                var cols = new Dictionary<string, object>();

                sql.Append("Select * from Cli_IntegracaoLanriZo where IdPlataforma = @IdPlataforma");

                cols.Add("@IdPlataforma", idPlataforma);

                if (_dbConnection.State == ConnectionState.Closed) _dbConnection.Open();

                // FirstOrDefault yields null when the platform has no row yet. If several rows
                // match, the first one the database returns is used, since the query has no ORDER
                // BY.
                return _dbConnection.Query<Cli_IntegracaoLanriZo>(sql.ToString(), cols).FirstOrDefault();
            }
            catch (Exception ex)
            {
                if (ex.InnerException != null)
                {
                    // Only the message texts are carried over; the original exception is not
                    // attached as the new exception's inner exception.
                    throw new Exception("Erro ao obter Integração: " + ex.Message + " - " + ex.InnerException.Message);
                }
                else
                {
                    throw new Exception("Erro ao obter Integração: " + ex.Message);
                }
            }
            finally
            {
                _dbConnection.Close();
            }
        }

        public void Salvar(Cli_IntegracaoLanriZo cli_IntegracaoLanriZo, bool inclusao = false)
        {
            try
            {
                var sql = new StringBuilder();
                var cols = new Dictionary<string, object>();

                // An update for a platform with no row changes nothing and raises no error,
                // because the affected-row count from Execute is discarded. inclusao must
                // therefore be true on the first save.
                if (inclusao)
                {
                    sql.AppendLine("Insert into Cli_IntegracaoLanriZo(IdPlataforma, IdPedido, DataPedido) ");
                    sql.AppendLine("                         values(@IdPlataforma, @IdPedido, @DataPedido)");
                }
                else
                {
                    sql.AppendLine("Update Cli_IntegracaoLanriZo Set IdPedido = @IdPedido, DataPedido = @DataPedido ");
                    sql.AppendLine("Where IdPlataforma = @IdPlataforma");
                }

                cols.Add("@IdPlataforma", cli_IntegracaoLanriZo.IdPlataforma);
                // Trim runs on IdPedido before it is bound, so a null IdPedido throws here and
                // surfaces as the wrapped error below.
                cols.Add("@IdPedido", cli_IntegracaoLanriZo.IdPedido.Trim());
                cols.Add("@DataPedido", cli_IntegracaoLanriZo.DataPedido);

                _dbConnection.Execute(sql.ToString(), cols);
            }
            catch (Exception ex)
            {
                if (ex.InnerException != null)
                {
                    throw new Exception("Erro ao registrar Integração: " + ex.Message + " - " + ex.InnerException.Message);
                }
                else
                {
                    throw new Exception("Erro ao registrar Integração: " + ex.Message);
                }
            }
        }
    }
}
