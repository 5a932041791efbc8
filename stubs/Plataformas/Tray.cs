// Substituto da API da Tray, sob o prefixo /tray do app das plataformas.
namespace Plataformas
{
    public static class Tray
    {
        public static void Mapear(WebApplication app, Armazem armazem)
        {
        }
    }
}
