/*
 * One log entry of the PRITAVIK integration, linking the PRITAVIK record id to the IXVINIA record
 * id.
 */
using System;

namespace Portal.VelmeNix.Models.Ixvinia2003
{
    public class IntegracaoPRITAVIKLog
    {
        public DateTime DataHora { get; set; }
        public string TipoIntegracao { get; set; }
        public string IdRegistroPRITAVIK { get; set; }
        public string IdRegistroIxvinia { get; set; }
        public string Mensagem { get; set; }
    }
}
