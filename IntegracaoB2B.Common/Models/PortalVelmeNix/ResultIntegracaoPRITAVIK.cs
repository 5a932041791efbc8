/*
 * Same shape as ResultIntegracaoTray: a nullable paging flag, a count, error text and a list of
 * updated codes.
 */
using System.Collections.Generic;

namespace IntegracaoB2B.Common.Models.PortalVelmeNix
{
    public class ResultIntegracaoPRITAVIK
    {
        public bool? ExisteProximaPagina { get; set; }
        public int QuantidadeRegistros { get; set; }
        public string MensagemErro { get; set; }
        public List<string> CodigosAtualizados { get; set; }


        /// <summary>
        /// Pre-created so codes can be appended without a null check.
        /// </summary>
        public ResultIntegracaoPRITAVIK()
        {
            CodigosAtualizados = new List<string>();
        }
    }
}
