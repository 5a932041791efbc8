/*
 * Helpers for GET, POST and PUT against a URL, a CEP lookup, and setting the ERP order id on the
 * site. All of them answer with RetornosApiIxvinia.
 */
namespace Portal.CommercePlus.Services
{
    public interface IUtilService
    {
        Task<RetornosApiIxvinia> GetAsync(string url);
        Task<RetornosApiIxvinia> PostAsync(string url, string postString, string tabela);
        Task<RetornosApiIxvinia> PutAsync(string url, string postString, string tabela);
        Task<RetornosApiIxvinia> GetDadosCepAsync(string cep);
        Task<RetornosApiIxvinia> PutSetarIdPedidoIxviniaNoSite(string url, string postString);
    }
}
