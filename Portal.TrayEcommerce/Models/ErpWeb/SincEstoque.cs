/*
 * Sync marker for one product's stock in one company on one platform, with an updated flag.
 */
using System;

namespace Portal.TrayEcommerce.Models.ErpWeb
{
    public class SincEstoque
    {
        public int IdProduto { get; set; }
        public int IdEmpresaEstoque { get; set; }
        public short IdPlataforma { get; set; }
        public DateTime DataCriacao { get; set; }
        public bool FlagAtualizado { get; set; }
    }
}
