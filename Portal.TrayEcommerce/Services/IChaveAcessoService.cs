/*
 * Creates a new store API key, or renews an existing one.
 */
using Portal.TrayEcommerce.Helpers;

namespace Portal.TrayEcommerce.Services
{
    public interface IChaveAcessoService
    {
        ChaveAcessoWebApi GerarChaveAcessoApi();
        ChaveAcessoWebApi AtualizarChaveAcessoApi();
    }
}
