/*
 * Reads store customers as a list or by id, and handles one customer toward the ERP.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Portal.TrayEcommerce.Models.ClassesTray;

namespace Portal.TrayEcommerce.Services
{
    public interface IEntidadeService
    {
        Task<List<CustomerObj>> GetClientesTray();
        Task<Customer> GetClienteTrayPorId(string id);
        Task<RetornosApiIXVINIA> TratarEntidade(Customer customer);
    }
}
