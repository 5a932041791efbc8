/*
 * Sync marker for one order of one company on one platform, with a creation time and an updated
 * flag.
 */
using System;

namespace Portal.TrayEcommerce.Models.ErpWeb
{
    public class SincPedido
    {
        public int IdPedido { get; set; }
        public short IdPlataforma { get; set; }
        public int IdEmpresa { get; set; }
        public DateTime DataCriacao { get; set; }
        public bool FlagAtualizado { get; set; }
    }
}
