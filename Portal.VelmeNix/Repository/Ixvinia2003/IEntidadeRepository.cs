/*
 * Finds an entity by its numeric CNPJ/CPF or by its code.
 */
using Portal.VelmeNix.Models.Ixvinia2003;

namespace Portal.VelmeNix.Repository.Ixvinia2003
{
    public interface IEntidadeRepository
    {
        /// <summary>
        /// Takes the document number as a long, so callers must strip formatting first.
        /// </summary>
        Entidade GetEntidadeByCnpj(long numCnpjCpf);
        Entidade GetEntidadeByCodigo(string codigo);
    }
}
