/*
 * Looks up a city layout by name and state code.
 */
using Portal.TrayEcommerce.Models.ErpWeb;

namespace Portal.TrayEcommerce.Repository.ErpWeb
{
    public interface ICidadeRepository
    {
        Cidade GetLayoutCidadePorNomeUF(string nome, string codEstado);
    }
}
