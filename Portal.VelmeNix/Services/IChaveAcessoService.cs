/*
 * Creates the API access key.
 */
namespace Portal.VelmeNix.Services
{
    public interface IChaveAcessoService
    {
        ChaveAcessoWebApi GerarChaveAcessoApi();
    }
}
