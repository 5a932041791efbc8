/*
 * Carries one invoice for sending: series and number, access key, XML, carrier and tracking data,
 * status, and the linked order.
 */
using System;

namespace Portal.LanriZo.Models.ErpWeb
{
    public class NotaFiscalDTO
    {
        public int IdNotaFiscal { get; set; }
        public int IdPlataforma { get; set; }
        public string Serie { get; set; }
        public int NumeroDocumento { get; set; }
        public string Especie { get; set; }
        public DateTime DataEmissao { get; set; }
        public string ChaveDeAcesso { get; set; }
        public string NumInscricao { get; set; }
        /// <summary>
        /// Holds the invoice XML as a string.
        /// </summary>
        public string NFeXml { get; set; }
        public string NomeTransportadora { get; set; }
        public string FormaEnvio { get; set; }
        public string UrlRastreio { get; set; }
        public string CodRastreio { get; set; }
        public string Status { get; set; }
        /// <summary>
        /// Links the invoice to its order.
        /// </summary>
        public int IdPedido { get; set; }
        /// <summary>
        /// The creation time of the pending record, used when marking the invoice as synced.
        /// </summary>
        public DateTime DataCriacao { get; set; }
    }
}
