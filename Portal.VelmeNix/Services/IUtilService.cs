/*
 * HTTP helpers for VelmeNix. PUT and POST take a table name; GET takes only the URL.
 */
using System.Threading.Tasks;

namespace Portal.VelmeNix.Services
{
    public interface IUtilService
    {
        Task<RetornosApiIXVINIA> PutAsync(string url, string postString, string tabela);
        Task<RetornosApiIXVINIA> PostAsync(string url, string postString, string tabela);
        Task<RetornosApiIXVINIA> GetAsync(string url);
    }
}
