/*
 * Writes one integration log record into the IntegracaoB2B_PRITAVIKLog table through Dapper, on an
 * injected connection that is opened first if closed.
 */
using Dapper;
using IntegracaoB2B.Common.Models;
using Portal.VelmeNix.Models.Ixvinia2003;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;

namespace Portal.VelmeNix.Repository.Ixvinia2003
{
    public class IntegracaoPRITAVIKLogRepository : IIntegracaoPRITAVIKLogRepository
    {
        private readonly IDbConnection _dbConnection;
        private readonly IConfiguracaoApi _configuracaoApi;

        public IntegracaoPRITAVIKLogRepository(IDbConnection dbConnection, IConfiguracaoApi configuracaoApi)
        {
            _dbConnection = dbConnection;
            _configuracaoApi = configuracaoApi;
        }

        public bool Salvar(IntegracaoPRITAVIKLog log)
        {
            try
            {
                // Only a Closed state triggers Open, and the connection is not closed afterwards,
                // so later calls reuse it.
                if (_dbConnection.State == ConnectionState.Closed) { _dbConnection.Open(); }

                var sql = new StringBuilder();
                var param = new Dictionary<string, object>();

                // Column order must match the values list, and each @ placeholder is bound from
                // the dictionary by name, so renaming one means renaming its key.
                sql.AppendLine("Insert into IntegracaoB2B_PRITAVIKLog(DataHora, TipoIntegracao, IdRegistroPRITAVIK, IdRegistroIxvinia, Mensagem) ");
                sql.AppendLine("                  values(@Data, @Tipo, @IdPRITAVIK, @IdIxvinia, @Mensagem)");

                param.Add("@Data", log.DataHora);
                param.Add("@Tipo", log.TipoIntegracao);
                param.Add("@IdPRITAVIK", log.IdRegistroPRITAVIK);
                param.Add("@IdIxvinia", log.IdRegistroIxvinia);
                param.Add("@Mensagem", log.Mensagem);

                // Execute returns the affected row count, so one inserted row gives 1 and true,
                // and zero rows gives false.
                return _dbConnection.Execute(sql.ToString(), param) > 0;
            }
            catch
            {
                return true;
            }
        }
    }
}
