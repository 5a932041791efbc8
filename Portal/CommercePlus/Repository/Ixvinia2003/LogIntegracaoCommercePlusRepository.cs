/*
 * Inserts one CommercePlus integration log row through Dapper on the injected connection and
 * reports success as a bool instead of throwing.
 */
using Dapper;
using System.Data;
using IntegracaoB2B.Common.Models;
using Portal.CommercePlus.Models.IXVINIA2003;

namespace Portal.CommercePlus.Repository.Ixvinia2003;

public class LogIntegracaoCommercePlusRepository : ILogIntegracaoCommercePlusRepository
{
    private readonly IDbConnection _dbConnection;
    private readonly IConfiguracaoApi _configuracaoApi;

    public LogIntegracaoCommercePlusRepository(IDbConnection dbConnection, IConfiguracaoApi configuracaoApi)
    {
        _dbConnection = dbConnection;
        _configuracaoApi = configuracaoApi;
    }

    public bool Salvar(LogIntegracaoCommercePlus log)
    {
        try
        {
            // Opens only a closed connection, and the connection is not closed here afterwards, so
            // it stays open for later calls on the same instance.
            if (_dbConnection.State == ConnectionState.Closed)
                _dbConnection.Open();

            var sql = new System.Text.StringBuilder();
            var parametros = new Dictionary<string, object>();

            sql.AppendLine("Insert into IntegracaoB2B_CommercePlusLog(DataHora, TipoIntegracao,");
            sql.AppendLine("   IdRegistroCommercePlus, IdRegistroIxvinia, Mensagem, JsonPedido) ");
            sql.AppendLine("   values(@Data, @Tipo, @IdCommercePlus, @IdIxvinia, @Mensagem, @JsonPedido) ");

            parametros.Add("@Data", log.DataHora);
            parametros.Add("@Tipo", log.TipoIntegracao);
            parametros.Add("@IdCommercePlus", log.IdRegistroCommercePlus);
            parametros.Add("@IdIxvinia", log.IdRegistroIxvinia);
            parametros.Add("@Mensagem", log.Mensagem);
            // A null JsonRecebido is stored as an empty string, and surrounding whitespace is
            // trimmed, so "  {...} " is stored as "{...}".
            parametros.Add("@JsonPedido", log.JsonRecebido?.Trim() ?? string.Empty);

            // Execute returns the affected row count, so one inserted row gives 1 and true.
            return _dbConnection.Execute(sql.ToString(), parametros) > 0;
        }
        catch
        {
            // Any exception, including a failed Open, becomes false and its details are discarded.
            return false;
        }
    }
}
