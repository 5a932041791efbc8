/*
 * Holds one integration log row for the e-commerce link.
 */
using System;

namespace Portal.Obdador.Models.IXVINIA2003
{
    /// <summary>
    /// Linha da tabela LogIntegracaoECommerce.
    /// </summary>
    public class LogIntegracao
    {
        public int? CodPlataforma { get; set; }
        public DateTime? DataLog { get; set; }
        public string Tabela { get; set; }
        public int? Operacao { get; set; }
        public string Observacoes { get; set; }
        public string Chave { get; set; }

        /// <summary>
        /// Recebimento is 0 and Envio 1 as integers; Operacao is an int?, so a cast is needed to
        /// store either one.
        /// </summary>
        public enum eTipoOperacaoIntegracao
        {
            Recebimento,
            Envio
        }
    }
}
