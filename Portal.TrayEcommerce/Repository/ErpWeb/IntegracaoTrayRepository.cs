/*
 * Writes one integration log row to Cli_IntegracaoTray from an IntegracaoTray object, opening the
 * connection if it is closed. Any exception is swallowed and reported as true, so a false result
 * only means the insert affected no rows. A failed log write therefore never interrupts the
 * caller.
 */
using System.Collections.Generic;
using System.Data;
using System.Text;
using Dapper;
using Portal.TrayEcommerce.Models.ErpWeb;

namespace Portal.TrayEcommerce.Repository.ErpWeb
{
    public class IntegracaoTrayRepository : IIntegracaoTrayRepository
    {
        private readonly IDbConnection _dbConnection;

        public IntegracaoTrayRepository(IDbConnection dbConnection)
        {
            _dbConnection = dbConnection;
        }

        public bool Salvar(IntegracaoTray log)
        {
            try
            {
                if (_dbConnection.State == ConnectionState.Closed) _dbConnection.Open();

                var sql = new StringBuilder();
                var parameters = new Dictionary<string, object>();

                sql.AppendLine($"Insert into Cli_IntegracaoTray(DataHora, TipoIntegracao, IdRegistroTray, IdRegistroIxvinia, Mensagem) ");
                sql.AppendLine($"                  values(@Data, @Tipo, @IdTray, @IdIxvinia, @Mensagem)");
                parameters.Add("@Data", log.DataHora);
                parameters.Add("@Tipo", log.TipoIntegracao);
                parameters.Add("@IdTray", log.IdRegistroTray);
                parameters.Add("@IdIxvinia", log.IdRegistroIxvinia);
                parameters.Add("@Mensagem", log.Mensagem);

                return _dbConnection.Execute(sql.ToString(), parameters) > 0;
            }
            catch
            {
                return true;
            }
        }
    }
}
