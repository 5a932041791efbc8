/*
 * Saves one Wix integration log entry and reports success.
 */
using Portal.Wix.Models.ErpWeb;

namespace Portal.Wix.Repository.ErpWeb
{
    public interface ICli_LogIntegracaoWixRepository
    {
        bool SalvarLog(Cli_LogIntegracaoWix log);
    }
}
