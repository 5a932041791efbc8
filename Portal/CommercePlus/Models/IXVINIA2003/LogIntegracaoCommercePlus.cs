/*
 * One integration log entry: timestamp, kind of integration, the record ids on both sides as text,
 * a message and the received JSON.
 */
namespace Portal.CommercePlus.Models.IXVINIA2003
{
    public class LogIntegracaoCommercePlus
    {
        public DateTime DataHora { get; set; }
        public string TipoIntegracao { get; set; }
        public string IdRegistroCommercePlus { get; set; }
        public string IdRegistroIxvinia { get; set; }
        public string Mensagem { get; set; }
        public string JsonRecebido { get; set; }
    }
}
