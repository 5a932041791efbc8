/*
 * Reads pending products and stock, looks up and updates brands and groups, and records ad and
 * sync results.
 */
using Portal.JaldaZo.Models.Ixvinia2003;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Portal.JaldaZo.Repository.Ixvinia2003
{
    public interface IProdutoRepository
    {
        /// <summary>
        /// Products and stock are two separate pending lists, each read asynchronously.
        /// </summary>
        Task<List<Produto>> GetProdutosPendentes();
        Task<List<Produto>> GetEstoquePendente();
        Marca GetMarca(string codMarca);
        Grupo GetGrupo(int codGrupo);
        void AtualizarMarca(Marca marca);
        void AtualizarGrupo(Grupo grupo);
        void AtualizarAnuncio(Produto produto);
        /// <summary>
        /// Sync and stock-sync results are recorded per Produto.
        /// </summary>
        void AtualizarSincProduto(Produto produto);
        void AtualizarSincEstoque(Produto produto);
    }
}
