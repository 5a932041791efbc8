/*
 * One integration log row keyed by type, origin code and generated record id.
 */
using System;

namespace Portal.LanriZo.Models.ErpWeb
{
    public class LogIntegracao
    {
        public int IdLogIntegracao { get; set; }
        public int IdUsuario { get; set; }
        public DateTime DataIntegracao { get; set; }
        /// <summary>
        /// Uses TipoLogIntegracaoEnum, where Pedido is 0 and NotaFiscal is 1.
        /// </summary>
        public TipoLogIntegracaoEnum TipoIntegracao { get; set; }
        public bool FlagSucesso { get; set; }
        public string MensagemErro { get; set; }
        public string DadosEntrada { get; set; }
        /// <summary>
        /// An int id, while CodOrigem holds the source order as text.
        /// </summary>
        public int IdRegistroGerado { get; set; }
        public string CodOrigem { get; set; }
    }
}
