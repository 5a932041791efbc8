/*
 * Request body that EmailService posts as JSON, with sender, recipient strings, optional flags,
 * keys, a user id and file attachments.
 */
namespace IntegracaoB2B.Common.Models
{
    public class EmailRequestIxvinia
    {
        public string NomeRemetente { get; set; }
        public string Titulo { get; set; }
        public string Mensagem { get; set; }
        public string Destinatarios { get; set; }
        public string DestinatariosCC { get; set; }
        public string DestinatariosCCO { get; set; }
        public string Remetente { get; set; }
        /// <summary>
        /// These three flags are nullable, so an unset flag is sent as JSON null rather than false.
        /// </summary>
        public bool? Prioridade { get; set; }
        public bool? ReceberCopia { get; set; }
        public bool? SolicitarConfirmacao { get; set; }
        public string ChaveEmpresaEmail { get; set; }
        public string ChaveConfirmacao { get; set; }
        public int IdUsuario { get; set; }
        public List<ArquivoAnexoIxvinia> Anexos { get; set; }
    }

    public class ArquivoAnexoIxvinia
    {
        public string NomeArquivo { get; set; }
        /// <summary>
        /// Sent as a base64 string in the JSON body.
        /// </summary>
        public byte[] Arquivo { get; set; }
    }
}
