using Dapper;
using Portal.Wix.Models.ErpWeb;
using System.Collections.Generic;
using System.Data;
using System.Text;

namespace Portal.Wix.Repository.ErpWeb
{
    /// <summary>
    /// Writes one audit row to Cli_LogIntegracaoWix per integration step.
    /// </summary>
    internal class Cli_LogIntegracaoWixRepository : ICli_LogIntegracaoWixRepository
    {
        private readonly IDbConnection _dbConnection;
        public Cli_LogIntegracaoWixRepository(IDbConnection dbConnection)
        {
            _dbConnection = dbConnection;
        }

        /// <summary>
        /// Grava Log de processamento para auditoria
        /// </summary>
        /// <param name="log">Modelo de Dados entre tabela e APP</param>
        public bool SalvarLog(Cli_LogIntegracaoWix log)
        {
            try
            {
                // Opens the connection only when it is closed and leaves it open afterwards. The
                // connection belongs to whoever injected it.
                if (_dbConnection.State == ConnectionState.Closed)
                    _dbConnection.Open();

                var strSql = new StringBuilder();
                var parametros = new Dictionary<string, object>();

                strSql.AppendLine("Insert into Cli_LogIntegracaoWix(DataLog, TipoIntegracao, FlagSucesso,");
                strSql.AppendLine("    MensagemErro, XmlDadosEntrada, JsonDadosEntrada, IdRegistroGerado, IdOrigem) ");
                strSql.AppendLine("                         values(@DataLog, @TipoIntegracao, @FlagSucesso,");
                strSql.AppendLine("    @MensagemErro, @XmlDadosEntrada, @JsonDadosEntrada, @IdGerado, @IdOrigem)");

                parametros.Add("@DataLog", log.DataLog);
                // The enum is stored as its number, so renumbering TipoIntegracao changes the
                // meaning of rows already saved.
                parametros.Add("@TipoIntegracao", (int)log.TipoIntegracao);
                parametros.Add("@FlagSucesso", log.FlagSucesso);
                // These Trim calls need non-null strings. A null field throws, and the catch below
                // then reports false without writing a row.
                parametros.Add("@MensagemErro", log.MensagemErro.Trim());
                parametros.Add("@XmlDadosEntrada", log.XmlDadosEntrada.Trim());
                parametros.Add("@JsonDadosEntrada", log.JsonDadosEntrada.Trim());
                // The parameter is named @IdGerado to match the SQL text, even though the column
                // is IdRegistroGerado.
                parametros.Add("@IdGerado", log.IdRegistroGerado);
                parametros.Add("@IdOrigem", log.IdOrigem.Trim());

                return _dbConnection.Execute(strSql.ToString(), parametros) > 0;
            }
            catch
            {
                // Any failure is reported as false: no row was written.
                return false;
            }
        }

    }
}
