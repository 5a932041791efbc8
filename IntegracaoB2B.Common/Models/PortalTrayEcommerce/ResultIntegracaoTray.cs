/*
 * Page result listing the codes of updated records, with a nullable paging flag, a count and error
 * text.
 */
namespace IntegracaoB2B.Common.Models.PortalTrayEcommerce
{
    public class ResultIntegracaoTray
    {
        public bool? ExisteProximaPagina { get; set; }
        public int QuantidadeRegistros { get; set; }
        public string MensagemErro { get; set; }
        public List<string> CodigosAtualizados { get; set; }


        /// <summary>
        /// Starting with an empty list lets callers add codes without a null check.
        /// </summary>
        public ResultIntegracaoTray()
        {
            CodigosAtualizados = new List<string>();
        }
    }
}
