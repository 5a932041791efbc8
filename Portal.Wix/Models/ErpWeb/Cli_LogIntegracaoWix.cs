/*
 * One Wix integration log row, recording success and the input data.
 */
namespace Portal.Wix.Models.ErpWeb
{
    public class Cli_LogIntegracaoWix
    {
        public DateTime DataLog { get; set; }
        public TipoIntegracaoEnum TipoIntegracao { get; set; }
        public bool FlagSucesso { get; set; }
        public string MensagemErro { get; set; }
        /// <summary>
        /// The XML and JSON input fields are both kept; the repository sets both to empty strings
        /// when it has no payload.
        /// </summary>
        public string XmlDadosEntrada { get; set; }
        public string JsonDadosEntrada { get; set; }
        public int IdRegistroGerado { get; set; }
        public string IdOrigem { get; set; }
    }
}
