// Substituto da API PRITAVIK (modo VelmeNix), sob o prefixo /pritavik do app das plataformas.
namespace Plataformas
{
    public static class VelmeNix
    {
        public static void Mapear(WebApplication app, Armazem armazem)
        {
        }
    }
}
