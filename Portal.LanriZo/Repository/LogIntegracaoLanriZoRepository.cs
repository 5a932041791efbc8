using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using Dapper;
using Portal.LanriZo.Models.ErpWeb;

namespace Portal.LanriZo.Repository
{
    /// <summary>
    /// Writes request and response traces for calls to the purchasing platform into
    /// Cli_LogIntegracaoLanriZo.
    /// </summary>
    public class LogIntegracaoLanriZoRepository : ILogIntegracaoLanriZoRepository
    {
        private IDbConnection _dbConnection;

        public LogIntegracaoLanriZoRepository(IDbConnection dbConnection)
        {
            _dbConnection = dbConnection;
        }

        /// <summary>
        /// Returns true when the insert affects at least one row.
        /// </summary>
        public bool Salvar(Cli_LogIntegracaoLanriZo log)
        {
            try
            {
                var sql = new StringBuilder();
                var par = new Dictionary<string, object>();

                sql.AppendLine("Insert into Cli_LogIntegracaoLanriZo(DataLog, TipoIntegracao, Sucesso,");
                sql.AppendLine("       MensagemErro, JsonEnviado, JsonRecebido, IdRegistroGerado, IdRegistroEnviado)");
                sql.AppendLine("                                  values(@DataLog, @TipoIntegracao, @Sucesso,");
                sql.AppendLine("     @MensagemErro, @JsonEnviado, @JsonRecebido, @IdGerado, @IdEnviado)");

                par.Add("@DataLog", log.DataLog);
                par.Add("@TipoIntegracao", (int)log.TipoIntegracao);
                par.Add("@Sucesso", log.Sucesso);
                // All text fields are trimmed before storage, so leading and trailing whitespace
                // in the JSON payloads and ids is not kept. A null field is stored as NULL.
                par.Add("@MensagemErro", log.MensagemErro?.Trim());
                par.Add("@JsonEnviado", log.JsonEnviado?.Trim());
                par.Add("@JsonRecebido", log.JsonRecebido?.Trim());
                par.Add("@IdGerado", log.IdRegistroGerado?.Trim());
                par.Add("@IdEnviado", log.IdRegistroEnviado?.Trim());

                if (_dbConnection.State == ConnectionState.Closed) _dbConnection.Open();

                return _dbConnection.Execute(sql.ToString(), par) > 0;
            }
            catch
            {
                return false;
            }
        }
    }
}
