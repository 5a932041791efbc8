/*
 * Reads one company by id.
 */
using Portal.Wix.Models.ErpWeb;

namespace Portal.Wix.Repository.ErpWeb
{
    public interface IEmpresaRepository
    {
        Empresa GetEmpresa(int id);
    }
}
