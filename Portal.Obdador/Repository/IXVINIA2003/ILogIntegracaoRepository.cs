/*
 * Saves one integration log row and reports success as a bool.
 */
using Portal.Obdador.Models.IXVINIA2003;

namespace Portal.Obdador.Repository.IXVINIA2003
{
    public interface ILogIntegracaoRepository
    {
        Boolean Salvar(LogIntegracao log);
    }
}
