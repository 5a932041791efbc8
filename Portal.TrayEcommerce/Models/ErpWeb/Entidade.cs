/*
 * Person or company record with two address sets: the main one and a billing one whose fields end
 * in Cob. Document numbers, postal codes and phones are text, so their formatting is kept exactly
 * as given. IdCidade is required while IdCidadeCob is nullable, so a record can exist with no
 * billing city. DataFundacao is also optional, unlike DataCadastro.
 */
using System;

namespace Portal.TrayEcommerce.Models.ErpWeb
{
    public class Entidade
    {
        public string IdEntidade { get; set; }
        public int TipoContribuinte { get; set; }
        public string IdTipoEntidade { get; set; }
        public string RazaoSocial { get; set; }
        public string NomeFantasia { get; set; }
        public string TipoPessoa { get; set; }
        public string NumCNPJ { get; set; }
        public string NumInscricaoEstadual { get; set; }
        public string NumInscricaoMunicipal { get; set; }
        public DateTime? DataFundacao { get; set; }
        public DateTime DataCadastro { get; set; }
        public string Logradouro { get; set; }
        public string Numero { get; set; }
        public string Complemento { get; set; }
        public string Bairro { get; set; }
        public string CEP { get; set; }
        public int IdCidade { get; set; }
        public string TelefoneCom1 { get; set; }
        public string TelefoneCom2 { get; set; }
        public string TelefoneRes { get; set; }
        public string TelefoneCel { get; set; }
        public string Email { get; set; }
        public string LogradouroCob { get; set; }
        public string NumeroCob { get; set; }
        public string ComplementoCob { get; set; }
        public string BairroCob { get; set; }
        public string CEPCob { get; set; }
        public int? IdCidadeCob { get; set; }
        public string TelefoneCob { get; set; }
    }
}
