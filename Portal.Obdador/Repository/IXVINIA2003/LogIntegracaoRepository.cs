/*
 * Saves one integration log entry per call into LogIntegracaoECommerce through Dapper on the
 * injected connection. The connection is opened when closed and is left open afterwards.
 */
using Dapper;
using Portal.Obdador.Models.IXVINIA2003;
using System.Data;
using System.Text;
using IntegracaoB2B.Common.Models.PortalObdador;

namespace Portal.Obdador.Repository.IXVINIA2003
{
    /// <summary>
    /// Grava os eventos da integração em LogIntegracaoECommerce, uma linha por chamada.
    /// </summary>
    public class LogIntegracaoRepository : ILogIntegracaoRepository
    {
        private readonly IDbConnection _dbConnection;
        private readonly IConfigObdador _configObdador;

        public LogIntegracaoRepository(IDbConnection dbConnection, IConfigObdador configObdador)
        {
            _dbConnection = dbConnection;
            _configObdador = configObdador;
        }

        /// <summary>
        /// Returns true when the insert affects at least one row. Every field must be set: the
        /// Value reads throw on a null CodPlataforma, DataLog or Operacao, and Trim throws on a
        /// null Tabela, Observacoes or Chave. The RegistraLog methods in the other repositories
        /// fill in the first three.
        /// </summary>
        public Boolean Salvar(LogIntegracao log)
        {
            try
            {
                if (_dbConnection.State == ConnectionState.Closed)
                {
                    _dbConnection.Open();
                }

                var sql = new StringBuilder();
                var parameters = new Dictionary<string, object>();

                sql.AppendLine("Insert into LogIntegracaoECommerce(CodPlataforma, DataLog,");
                sql.AppendLine("   Tabela, Operacao, Observacoes, Chave) ");
                sql.AppendLine("      values(@Plataforma, @Data, @Tabela, @Operacao, @Obs, @Chave)");

                parameters.Add("@Plataforma", log.CodPlataforma.Value);
                parameters.Add("@Data", log.DataLog.Value);
                parameters.Add("@Tabela", log.Tabela.Trim());
                parameters.Add("@Operacao", log.Operacao.Value);
                parameters.Add("@Obs", log.Observacoes.Trim());
                parameters.Add("@Chave", log.Chave.Trim());

                return _dbConnection.Execute(sql.ToString(), parameters) > 0;
            }
            catch (Exception ex)
            {
                // Any failure, including those null cases, becomes a plain Exception that carries
                // only the message. The repositories that call this method catch the exception and
                // ignore it.
                throw new Exception($"Erro ao registrar Log: {ex.Message}");
            }
        }
    }
}
