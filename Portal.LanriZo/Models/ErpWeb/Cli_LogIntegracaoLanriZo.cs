/*
 * One LanriZo integration log entry: its type, success flag, error text, the JSON sent and
 * received, and the ids sent and generated.
 */
using System;

namespace Portal.LanriZo.Models.ErpWeb
{
    public class Cli_LogIntegracaoLanriZo
    {
        public int Id { get; set; }
        public DateTime DataLog { get; set; }
        /// <summary>
        /// Values come from TipoIntegracaoEnum, where Produto is 0 and Entidade is 3.
        /// </summary>
        public TipoIntegracaoEnum TipoIntegracao { get; set; }
        public bool Sucesso { get; set; }
        public string MensagemErro { get; set; }
        public string JsonEnviado { get; set; }
        public string JsonRecebido { get; set; }
        public string IdRegistroGerado { get; set; }
        public string IdRegistroEnviado { get; set; }
    }
}
