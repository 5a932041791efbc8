/*
 * Saves one Cli_LogIntegracaoLanriZo row and reports the outcome as a bool.
 */
using Portal.LanriZo.Models.ErpWeb;

namespace Portal.LanriZo.Repository
{
    public interface ILogIntegracaoLanriZoRepository
    {
        bool Salvar(Cli_LogIntegracaoLanriZo log);
    }
}
