/*
 * Saves one integration log entry and reports the outcome as a bool.
 */
using Portal.CommercePlus.Models.IXVINIA2003;

namespace Portal.CommercePlus.Repository.Ixvinia2003
{
    public interface ILogIntegracaoCommercePlusRepository
    {
        bool Salvar(LogIntegracaoCommercePlus log);
    }
}
