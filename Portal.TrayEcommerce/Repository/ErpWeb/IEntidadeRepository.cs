/*
 * Entity access keyed by CNPJ. It reads an entity, inserts one, gives the default taxpayer type
 * and gives the next code for an entity type.
 */
using Portal.TrayEcommerce.Models.ErpWeb;

namespace Portal.TrayEcommerce.Repository.ErpWeb
{
    public interface IEntidadeRepository
    {
        Entidade GetEntidadePorCnpj(string numCnpj);
        /// <summary>
        /// Returns a string rather than an Entidade object.
        /// </summary>
        string GetEntidadeIntegracaoDtoPorCnpj(string numCnpj);
        bool Incluir(Entidade entidade);
        int GetTipoContribuintePadrao();
        int GetObterProximoCodigo(string tipoEntidade);
    }
}
