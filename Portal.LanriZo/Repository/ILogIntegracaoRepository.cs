/*
 * Adds, updates and looks up integration log rows.
 */
using Portal.LanriZo.Models.ErpWeb;

namespace Portal.LanriZo.Repository
{
    public interface ILogIntegracaoRepository
    {
        void AddLogIntegracao(LogIntegracao logIntegracao);
        void UpdateLogIntegracao(LogIntegracao logIntegracao);
        LogIntegracao GetLogIntegracao(int tipoIntegracao, string codOrigem, int idIntegracao);
        /// <summary>
        /// Looks up a log row by the id of the generated order and the log type.
        /// </summary>
        LogIntegracao GetByIdPedidoGerado(int idPedidoGerado, TipoLogIntegracaoEnum tipoIntegracao);
    }
}
