// Substituto da API de lojas Wix (Stores v1/v2), sob o prefixo /wix do app das plataformas.
namespace Plataformas
{
    public static class Wix
    {
        public static void Mapear(WebApplication app, Armazem armazem)
        {
        }
    }
}
