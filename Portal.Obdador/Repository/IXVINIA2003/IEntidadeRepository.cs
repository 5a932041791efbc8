/*
 * Repository for customers and suppliers awaiting sync, marking an entity as synced, and looking
 * up a carrier by entity code.
 */
using Portal.Obdador.Models.IXVINIA2003;

namespace Portal.Obdador.Repository.IXVINIA2003
{
    public interface IEntidadeRepository
    {
        Task<List<Entidade>> GetClientesPendentes();
        Task<List<Entidade>> GetFornecedoresPendentes();
        void AtualizarSincEntidade(Entidade entidade);
        /// <summary>
        /// Returns dynamic, so the shape of the carrier data is known only at run time.
        /// </summary>
        dynamic GetTransportadora(string codEntidade);
    }
}
