/*
 * Result of a postal-code address lookup: a success flag, an optional message and the address
 * found. The constructor creates Dados up front, so it is never null on a new instance, even when
 * Sucesso is false.
 */
namespace Portal.TrayEcommerce.Models.ErpWeb
{
    public class EnderecoCepCorreios
    {
        public bool Sucesso { get; set; }
        public string? Mensagem { get; set; }
        public DadosEndereco Dados { get; set; }

        public class DadosEndereco
        {
            public string? CodLocalizacao { get; set; }
            public string? Logradouro { get; set; }
            public int Cep { get; set; }
            public string? Uf { get; set; }
            public string? Bairro { get; set; }
            public string? Cidade { get; set; }
        }

        public EnderecoCepCorreios()
        {
            this.Dados = new DadosEndereco();
        }
    }
}
