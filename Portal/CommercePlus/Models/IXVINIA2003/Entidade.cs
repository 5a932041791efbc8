/*
 * Holds one entity record as IEntidadeRepository finds it by CNPJ and state, inserts it under a
 * code from GetProximoCodigo, or alters it. It groups identity fields (code, person type, name,
 * CNPJ, registration), two price-list codes, birth date and contact data. It also has three
 * address blocks: the main one, a Cob one and an Entrega one, each tied to a city by an integer
 * code rather than a name.
 */
namespace Portal.CommercePlus.Models.IXVINIA2003
{
    public class Entidade
    {
        public int Codigo { get; set; }
        /// <summary>
        /// Two price lists are kept per entity, a regular one and a promotional one;
        /// IPedidoRepository takes the promotional code as a separate argument when posting and
        /// updating orders.
        /// </summary>
        public int CodListaPreco { get; set; }
        public int CodListaPrecoPromocional { get; set; }
        public char TipoPessoa { get; set; }
        public string RazaoSocial { get; set; }
        public string NumCnpj { get; set; }
        public string NumInscricao { get; set; }
        public string Logradouro { get; set; }
        public string NumeroEndereco { get; set; }
        public string Complemento { get; set; }
        public string Bairro { get; set; }
        public string Cep { get; set; }
        public int CodCidade { get; set; }
        public DateTime? DataNascimento { get; set; }
        public string Telefone1 { get; set; }
        public string Telefone2 { get; set; }
        public string Email { get; set; }
        public string LogradouroCob { get; set; }
        public string NumeroEnderecoCob { get; set; }
        public string ComplementoCobranca { get; set; }
        public string BairroCob { get; set; }
        public int CodCidadeCob { get; set; }
        public string LogradouroEntrega { get; set; }
        public string NumeroEnderecoEntrega { get; set; }
        public string ComplementoEntrega { get; set; }
        public string BairroEntrega { get; set; }
        public int CodCidadeEntrega { get; set; }
    }
}
