/*
 * Saves one store integration log entry and reports success.
 */
using Portal.TrayEcommerce.Models.ErpWeb;

namespace Portal.TrayEcommerce.Repository.ErpWeb
{
    public interface IIntegracaoTrayRepository
    {
        bool Salvar(IntegracaoTray log);
    }
}
