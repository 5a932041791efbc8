// Substituto da web API do ERP (UrlApiIntegracaoIxvinia: /token, /v1/faturamento/pedido/add), sob o prefixo /erp do app das plataformas.
namespace Plataformas
{
    public static class ErpWebApi
    {
        public static void Mapear(WebApplication app, Armazem armazem)
        {
        }
    }
}
