// Substituto das APIs v1 e v2 da plataforma LanriZo, sob o prefixo /lanrizo do app das plataformas.
namespace Plataformas
{
    public static class LanriZo
    {
        public static void Mapear(WebApplication app, Armazem armazem)
        {
        }
    }
}
