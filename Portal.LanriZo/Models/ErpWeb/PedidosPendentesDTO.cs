using System.Collections.Generic;

namespace Portal.LanriZo.Models.ErpWeb
{
    /// <summary>
    /// Um pedido do ERP pendente de envio à plataforma, com o cliente a cadastrar antes do envio.
    /// </summary>
    public class PedidosPendentesDTO
    {
        public int NumeroDocumento { get; set; }
        public string CodOrigem { get; set; }
        public string CodOrigemBase { get; set; }
        public IList<ClientePedidoPendenteDTO> Pedidos { get; set; }
        public IList<PedidoItemDto> Itens { get; set; }
    }

    public class ClientePedidoPendenteDTO
    {
        /// <summary>
        /// Cadastros da entidade no ERP (IdEntidade); sem nenhum o cliente não é cadastrado.
        /// </summary>
        public ICollection<string> Bases { get; set; }

        /// <summary>
        /// JSON do cliente enviado a /clientes/integracao.
        /// </summary>
        public string Cliente { get; set; }
    }
}
