/*
 * Holds one customer or supplier record in the shape used for sending to the platform.
 */
using System;

namespace Portal.Obdador.Models.IXVINIA2003
{
    /// <summary>
    /// Cliente ou fornecedor lido de Entidades para envio à plataforma.
    /// </summary>
    public class Entidade
    {
        public string Codigo { get; set; }
        public string RazaoSocial { get; set; }
        public string TipoPessoa { get; set; }
        /// <summary>
        /// Stored as a number, so any leading zeros of the document are lost in this field; null
        /// when absent.
        /// </summary>
        public long? NumCnpj { get; set; }
        public string NumInscricao { get; set; }
        public string Telefone1 { get; set; }
        public string Telefone2 { get; set; }
        public string Contato { get; set; }
        public string Email { get; set; }
        public string Endereco { get; set; }
        public string Numero { get; set; }
        public string Bairro { get; set; }
        public string Complemento { get; set; }
        /// <summary>
        /// Kept as an integer, so a CEP with leading zeros loses them here; null when absent.
        /// </summary>
        public int? Cep { get; set; }
        public int? CodIbge { get; set; }
        public DateTime? DataCriacao { get; set; }
    }
}
