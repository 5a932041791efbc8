/*
 * Maps one row of the integration log, with nullable fields for the values a row may lack.
 */
using System;

namespace Portal.JaldaZo.Models.Ixvinia2003
{
    /// <summary>
    /// Linha da tabela LogIntegracaoECommerce.
    /// </summary>
    public class LogIntegracao
    {
        public int IdLog { get; set; }
        public int? CodPlataforma { get; set; }
        public DateTime? DataLog { get; set; }
        public string Tabela { get; set; }
        /// <summary>
        /// A nullable int code, so a row can be saved without one.
        /// </summary>
        public int? Operacao { get; set; }
        public string Observacoes { get; set; }
        /// <summary>
        /// The key is kept as text.
        /// </summary>
        public string Chave { get; set; }
    }
}
