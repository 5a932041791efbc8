/*
 * Declares entity data operations: lookup by CNPJ and state, the next code as a nullable int,
 * insert and update, and city lookups by name or IBGE code plus city creation. It also declares an
 * async BuscarAtivacao that yields a dynamic result.
 */
using Portal.CommercePlus.Models.IXVINIA2003;

namespace Portal.CommercePlus.Repository.Ixvinia2003
{
    public interface IEntidadeRepository
    {
        Entidade GetLayoutEntidadePorCnpj(string numCnpj, string uf);
        int? GetProximoCodigo();
        void IncluirEntidade(Entidade entidade);
        void AlterarEntidade(Entidade entidade);
        IBGECidade GetLayoutIbgeCidadePorNome(string nomeCidade, string uf);
        Cidade GetLayoutCidadePorIbge(string codigoIbge, string uf);
        Cidade CriarCidade(string nomeCidade, string uf, string codigoIbge);
        Task<dynamic> BuscarAtivacao();
    }
}
