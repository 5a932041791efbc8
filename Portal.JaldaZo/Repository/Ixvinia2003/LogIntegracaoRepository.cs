/*
 * Writes one integration log entry as a row of LogIntegracaoECommerce using Dapper over the
 * injected connection, opening it first when it is closed, and reports whether the insert affected
 * a row.
 */
using Dapper;
using Portal.JaldaZo.Models.Ixvinia2003;
using System.Data;
using System.Text;
using IntegracaoB2B.Common.Models.PortalJaldaZo;
using IntegracaoB2B.Common.Helpers;

namespace Portal.JaldaZo.Repository.Ixvinia2003
{    
    public class LogIntegracaoRepository : ILogIntegracaoRepository
    {
        private readonly IDbConnection _dbConnection;
        private readonly IConfigJaldaZo _configJaldaZo;

        public LogIntegracaoRepository(IDbConnection dbConnection, IConfigJaldaZo configJaldaZo)
        {
            _dbConnection = dbConnection;
            _configJaldaZo = configJaldaZo;
        }

        /// <summary>
        /// Logs
        /// </summary>
        public Boolean Salvar(LogIntegracao log)
        {
            try
            {
                // Only the Closed state triggers Open, so an already open connection is reused and
                // is left open after the call.
                if (_dbConnection.State == ConnectionState.Closed)
                {
                    _dbConnection.Open();
                }

                var sql = new StringBuilder();
                var parameters = new Dictionary<string, object>();

                sql.AppendLine("Insert into LogIntegracaoECommerce(CodPlataforma, DataLog,");
                sql.AppendLine("   Tabela, Operacao, Observacoes, Chave) ");
                sql.AppendLine("      values(@Plataforma, @Data, @Tabela, @Operacao, @Obs, @Chave)");

                // Value on an empty nullable or Trim on a null string throws here, before any SQL
                // runs, and the catch wraps that error.
                parameters.Add("@Plataforma", log.CodPlataforma.Value);
                parameters.Add("@Data", log.DataLog.Value);
                parameters.Add("@Tabela", log.Tabela.Trim());
                parameters.Add("@Operacao", log.Operacao.Value);
                parameters.Add("@Obs", log.Observacoes.Trim());
                parameters.Add("@Chave", log.Chave.Trim());

                // Execute returns the affected row count, so one inserted row gives 1 and the
                // method returns true.
                return _dbConnection.Execute(sql.ToString(), parameters) > 0;
            }
            catch (Exception ex)
            {
                throw new Exception($"Erro ao registrar Log: {ex.Message}");
            }
        }
    }
}
