/*
 * Reply that EmailService parses from the mail API on success and on status 500.
 */
namespace IntegracaoB2B.Common.Models
{
    public class EmailResponse
    {
        public int IdEmail { get; set; }
        public string Codigo { get; set; }
        public string Mensagem { get; set; }
        public bool IsSucesso { get; set; }
    }
}
