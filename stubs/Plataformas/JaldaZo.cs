// Substituto da API da plataforma JaldaZo, sob o prefixo /jaldazo do app das plataformas.
namespace Plataformas
{
    public static class JaldaZo
    {
        public static void Mapear(WebApplication app, Armazem armazem)
        {
        }
    }
}
