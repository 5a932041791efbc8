namespace IntegracaoB2B.Common.Models
{
    /// <summary>
    /// Holds a single Destinatario string, unlike the three recipient lists of
    /// EmailRequestIxvinia.
    /// </summary>
    public class EmailRequest
    {
        public string Mensagem { get; set; }
        public string Destinatario { get; set; }
    }
}
