/*
 * Header record that links one order collected from the platform (IdPedidoOrigem) to the ERP order
 * it produced (IdEmpresaPedidoGerado, IdPedidoGerado), together with its totals, raw payloads,
 * tracking code and items. The constructor starts ItensIntegracao as an empty list, so a new
 * record can be filled item by item without a null check. Readers in the repository replace that
 * list with the rows they load.
 */
using IntegracaoB2B.Common.Models.PortalTrayEcommerce;
using System;
using System.Collections.Generic;

namespace Portal.TrayEcommerce.Models.ErpWeb
{
    public class Cli_TrayIntegracaoPedido
    {
        public int IdRegistro { get; set; }
        public short IdPlataforma { get; set; }
        public string IdPedidoOrigem { get; set; }
        public DateTime DataColeta { get; set; }
        public int IdEmpresaPedidoGerado { get; set; }
        public int IdPedidoGerado { get; set; }
        public decimal ValorProdutos { get; set; }
        public decimal ValorFrete { get; set; }
        public decimal ValorDesconto { get; set; }
        public decimal TotalPedido { get; set; }
        public string Observacoes { get; set; }
        public int NumeroItens { get; set; }
        public string XmlJsonPedido { get; set; }
        public string JsonPedido { get; set; }
        public string CodCondPagto { get; set; }
        public int EmpresaControle { get; set; }
        public int CodControle { get; set; }
        public string CodRastreio { get; set; }
        public DateTime? DataFaturamento { get; set; }

        public List<Cli_TrayIntegracaoPedidoItem> ItensIntegracao { get; set; }

        public Cli_TrayIntegracaoPedido()
        {
            ItensIntegracao = new List<Cli_TrayIntegracaoPedidoItem>();
        }
    }
}
