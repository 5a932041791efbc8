/*
 * Declares product reads (one product, a list filtered by an optional short tipoSelect, a
 * product's components) and updates of listing and sync state. It also declares checks that a
 * product is in a price list and that a promotional list applies to a product and sold quantity.
 */
using Portal.CommercePlus.Models.IXVINIA2003;

namespace Portal.CommercePlus.Repository.Ixvinia2003
{
    public interface IProdutoRepository
    {
        bool AtualizarAnuncio(Produto produtoIxvinia);
        bool AtualizarSincProduto(Produto produtoIxvinia);
        bool AtualizarSincEstoqueProduto(Produto produtoIxvinia);
        Produto GetLayoutProduto(int idProduto);
        List<ComposicaoProduto> GetListaComponentes(int codProduto);
        Task<List<Produto>> GetLayoutProdutos(short? tipoSelect = null);
        bool ProdutoExisteLista(int codProduto, int codLista);
        bool ListaPromocaoValida(int codLista, int codProduto, decimal qtdVendida);
    }
}
