// Substituto das consultas de CEP (hosts fixos server.example:88 e api-server.example:88, alcançados pelo HTTP_PROXY); respondem no app das plataformas.
namespace Plataformas
{
    public static class Cep
    {
        public static void Mapear(WebApplication app, Armazem armazem)
        {
        }
    }
}
