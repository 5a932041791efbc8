/*
 * Declares the operations that write an ERP order and its parts: the header with a promotional
 * list code, returning an int, packaging, item lines, notes, due dates, sold quantities per price
 * list, adjustment against an integration record and totals. It also covers order sync flags,
 * listing fiscal data, and the async NotaTemp insert and validation that PedidoRepository
 * implements.
 */
using Portal.CommercePlus.Models.IXVINIA2003;
using Portal.CommercePlus.Services;

namespace Portal.CommercePlus.Repository.Ixvinia2003
{
    public interface IPedidoRepository
    {
        bool AtualizarSincPedido(int codPedido, DateTime dataCriacao, bool atualizado, int? empresa = null);
        ItemPedidoDto GetLayoutItemPedidoDto(int idProduto, decimal quantVendida, int codLista);
        int PostLayoutPedido(Pedido pedidoIxvinia, int codListaPromocaoEntidade);
        void PostLayoutEmbalagens(Pedido pedido);
        List<MovEstoque> PostLayoutItensPedido(Pedido pedidoIxvinia);
        void PostIncluirObservacoes(Pedido pedidoIxvinia);
        void PostLayoutVencPedido(Pedido pedido);
        void PutQuantVendidaItemListaPreco(Pedido pedidoIxvinia, int codListaPromocaoEntidade);
        void AjustarPedido(Pedido pedidoIxvinia, IntegracaoPedido integracaoPedido);
        void TotalizarPedido(Pedido pedidoIxvinia);
        Task<List<DadosFiscais>> GetListDadosFiscais();
        Task InserirNotaTemp(NotfEletService notfEletService);
        Task<int> FinalizarValidacao(int idPedido);
    }
}
