/*
 * Sync marker for one product; every field is nullable, so any of them may be absent.
 */
using System;

namespace Portal.TrayEcommerce.Models.ErpWeb
{
    public class SincProduto
    {
        public int? IdProduto { get; set; }
        public int? IdPlataforma { get; set; }
        public DateTime? DataCriacao { get; set; }
        public bool? FlagAtualizado { get; set; }
    }
}
