/*
 * Sync marker for one invoice; IdPlataforma is an int here rather than the short used by most
 * other markers.
 */
using System;

namespace Portal.TrayEcommerce.Models.ErpWeb
{
    public class SincNotaFiscal
    {
        public int IdNotaFiscal { get; set; }
        public int IdPlataforma { get; set; }
        public DateTime DataCriacao { get; set; }
        public bool FlagAtualizado { get; set; }
    }
}
