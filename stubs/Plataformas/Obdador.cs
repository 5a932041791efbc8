// Substituto da API da plataforma Obdador, sob o prefixo /obdador do app das plataformas.
namespace Plataformas
{
    public static class Obdador
    {
        public static void Mapear(WebApplication app, Armazem armazem)
        {
        }
    }
}
