/*
 * One logged integration event: when it happened, what kind it was, the ids on each side as text,
 * and a message.
 */
using System;

namespace Portal.TrayEcommerce.Models.ErpWeb
{
    public class IntegracaoTray
    {
        public int IdRegistro { get; set; }
        public DateTime DataHora { get; set; }
        public string TipoIntegracao { get; set; }
        public string IdRegistroTray { get; set; }
        public string IdRegistroIxvinia { get; set; }
        public string Mensagem { get; set; }
    }
}
