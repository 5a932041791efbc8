// Substituto da API da CommercePlus, sob o prefixo /commerceplus do app das plataformas.
namespace Plataformas
{
    public static class CommercePlus
    {
        public static void Mapear(WebApplication app, Armazem armazem)
        {
        }
    }
}
