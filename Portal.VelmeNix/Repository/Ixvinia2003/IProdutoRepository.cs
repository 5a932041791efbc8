/*
 * Product data for VelmeNix: layouts, looking up a code by manufacturer number, tax calculation,
 * and listing and sync updates.
 */
using Portal.VelmeNix.Models.Ixvinia2003;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Portal.VelmeNix.Repository.Ixvinia2003
{
    public interface IProdutoRepository
    {
        Task<List<Produto>> GetLayoutProdutos();
        Produto GetLayoutProduto(int idProduto);
        /// <summary>
        /// Returns a plain int, so there is no null to show that the product was not found.
        /// </summary>
        int GetCodProdutoByNumFabricante(string numFabricante);
        /// <summary>
        /// Returns dynamic, so the tax fields are known only at run time.
        /// </summary>
        dynamic CalcularImpostos(int idProduto, string codEntidade, decimal valorTotal, decimal acrescimoIcms);
        bool AtualizarSincProduto(Produto produtoIxvinia);
        bool AtualizarAnuncio(Produto produtoIxvinia);
        bool InativarAnuncio(Produto produtoIxvinia);
    }
}
