using System;

namespace Portal.TrayEcommerce.Models.ErpWeb
{
    /// <summary>
    /// Sync marker for one entity on one platform, with a creation time and an updated flag.
    /// </summary>
    public class SincEntidade
    {
        public string IdEntidade { get; set; }
        public short IdPlataforma { get; set; }
        public DateTime DataCriacao { get; set; }
        public bool FlagAtualizado { get; set; }
    }
}
