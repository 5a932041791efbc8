using IntegracaoB2B.Common.Helpers;
using Portal.CommercePlus.Models.IXVINIA2003;

namespace Portal.CommercePlus.Services
{
    public partial class PedidoService : IPedidoService
    {
        /// <summary>
        /// Monta a Entidade com os dados do cliente do pedido do site: o endereço do cliente serve também de
        /// endereço de cobrança e de entrega, e a cidade é obtida pelo CEP. Com entidadeBase, os dados são
        /// escritos nela; sem código, Codigo fica como está. Devolve null quando o pedido não traz cliente.
        /// </summary>
        private Entidade PreencherEntidade(dynamic pedidoSite, string numCnpj, int? codigo, Entidade entidadeBase)
        {
            dynamic cliente = pedidoSite.cliente;
            if (cliente == null)
                return null;

            dynamic endereco = cliente.endereco;
            var entidade = entidadeBase ?? new Entidade();

            if (codigo.HasValue)
                entidade.Codigo = codigo.Value;

            entidade.TipoPessoa = cliente.tipo.ToString().ToUpper().Equals("PF") ? 'F' : 'J';
            entidade.RazaoSocial = DynamicUtil.ToString(cliente.nome, true);
            entidade.NumCnpj = numCnpj;
            entidade.NumInscricao = DynamicUtil.ToString(cliente.ie, true);
            entidade.DataNascimento = DynamicUtil.ToDateTime(cliente.dtnascimento);
            entidade.Telefone1 = Utils.RemoverSeparadores(DynamicUtil.ToString(cliente.telefone, true));
            entidade.Telefone2 = Utils.RemoverSeparadores(DynamicUtil.ToString(cliente.celular, true));
            entidade.Email = DynamicUtil.ToString(cliente.email, true);

            entidade.Logradouro = DynamicUtil.ToString(endereco?.logradouro, true);
            entidade.NumeroEndereco = DynamicUtil.ToString(endereco?.numero, true);
            entidade.Complemento = DynamicUtil.ToString(endereco?.complemento, true);
            entidade.Bairro = DynamicUtil.ToString(endereco?.bairro, true);
            entidade.Cep = Utils.RemoverSeparadores(DynamicUtil.ToString(endereco?.cep, true));
            entidade.CodCidade = ObterCodigoCidade(entidade.Cep);

            entidade.LogradouroCob = entidade.Logradouro;
            entidade.NumeroEnderecoCob = entidade.NumeroEndereco;
            entidade.ComplementoCobranca = entidade.Complemento;
            entidade.BairroCob = entidade.Bairro;
            entidade.CodCidadeCob = entidade.CodCidade;

            entidade.LogradouroEntrega = entidade.Logradouro;
            entidade.NumeroEnderecoEntrega = entidade.NumeroEndereco;
            entidade.ComplementoEntrega = entidade.Complemento;
            entidade.BairroEntrega = entidade.Bairro;
            entidade.CodCidadeEntrega = entidade.CodCidade;

            return entidade;
        }
    }
}
