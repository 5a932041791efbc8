/*
 * Stores one integration log row and returns a Boolean result.
 */
using Portal.JaldaZo.Models.Ixvinia2003;

namespace Portal.JaldaZo.Repository.Ixvinia2003
{
    public interface ILogIntegracaoRepository
    {
        Boolean Salvar(LogIntegracao log);
    }
}
