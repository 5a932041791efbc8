/*
 * Holds one order's fiscal record, a list of which GetListDadosFiscais returns. It carries the
 * company and order codes, creation date, control type and code, document number, series, NFe
 * access key and XML, origin order number, order status and the NotaAutorizada integer.
 */
namespace Portal.CommercePlus.Models.IXVINIA2003
{
    public class DadosFiscais
    {
        public int Empresa { get; set; }
        public int CodPedido { get; set; }
        public DateTime DataCriacao { get; set; }
        public int TipoControle { get; set; }
        public int CodControle { get; set; }
        public int NumDocumento { get; set; }
        public string Serie { get; set; }
        public string ChaveAcessoNFe { get; set; }
        public string ArquivoXmlNFe { get; set; }
        public string NumeroPedidoOrigem { get; set; }
        public int CodStatusPed { get; set; }
        public int NotaAutorizada { get; set; }
    }
}
