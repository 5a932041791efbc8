/*
 * One product sync row: product, platform, creation time and updated flag.
 */
using System;

namespace Portal.LanriZo.Models.ErpWeb
{
    public class SincProduto
    {
        public int IdProduto { get; set; }
        public int IdPlataforma { get; set; }
        public DateTime? DataCriacao { get; set; }
        public bool FlagAtualizado { get; set; }
    }
}
