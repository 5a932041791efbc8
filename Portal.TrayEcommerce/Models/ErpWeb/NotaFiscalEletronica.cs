/*
 * Issued invoice with its access key, XML and totals. The repository's SetarFaturamento copies
 * IdNotaFiscal and IdEmpresa onto the integration record that IdRegistro points to. ItensNota has
 * no initializer, so it stays null until assigned.
 */
using System;
using System.Collections.Generic;

namespace Portal.TrayEcommerce.Models.ErpWeb
{
    public class NotaFiscalEletronica
    {
        public int IdNotaFiscal { get; set; }
        public int IdEmpresa { get; set; }
        public int NumeroDocumento { get; set; }
        public string Serie { get; set; }
        public DateTime DataEmissao { get; set; }
        public decimal ValorTotalNota { get; set; }
        public string NFeChaveAcesso { get; set; }
        public string NFeXML { get; set; }
        public int IdPedido { get; set; }
        public int IdPedidoOrigem { get; set; }
        public int IdRegistro { get; set; }

        public DateTime DataCriacao { get; set; }

        public List<ProdutosCFOP> ItensNota { get; set; }
    }
}
