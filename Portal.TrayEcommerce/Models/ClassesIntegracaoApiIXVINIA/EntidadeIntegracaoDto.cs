namespace Portal.TrayEcommerce.Models.ClassesIntegracaoApiIXVINIA
{
    /// <summary>
    /// Customer sent along with an order for the ERP web API to register. TipoPessoa is "F" or "J".
    /// </summary>
    public class EntidadeIntegracaoDto
    {
        public string TipoPessoa { get; set; }
        public int TipoContribuinte { get; set; }
        public string CPF_CNPJ { get; set; }
        public string RazaoSocial { get; set; }
        public short TipoIndicadorIE { get; set; }
        public string Logradouro { get; set; }
        public string Numero { get; set; }
        public string Complemento { get; set; }
        public string Bairro { get; set; }
        public string NomeCidade { get; set; }
        public string UF { get; set; }
        public string CEP { get; set; }
        public string Telefone { get; set; }
        public string Email { get; set; }
    }
}
