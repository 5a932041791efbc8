/*
 * Builds the ERP entity record from a dynamic buyer object. The person type, taxpayer code and
 * state-registration indicator come from the document's length. Name and address fields are
 * uppercased and passed through RemoverCaracteresEspeciais, and the phone falls back to the mobile
 * number.
 */
using IntegracaoB2B.Common.Helpers;
using Newtonsoft.Json;
using Portal.LanriZo.Models.ErpWeb;

namespace Portal.LanriZo.Services;

public partial class PedidoService : IPedidoService
{
    private EntidadeDto MontarDadosEntidade(dynamic comprador, string idEntidade)
    {
        EntidadeDto entidadeDto = new EntidadeDto();

        if (string.IsNullOrEmpty(idEntidade))
        {
            entidadeDto.IdTipoEntidade = configLanriZo.TipoEntidade;
        }
        else
        {
            // The first character of the given id becomes the entity type, so "C123" gives "C"; an
            // empty or null id uses the configured default instead.
            entidadeDto.IdTipoEntidade = idEntidade.Substring(0, 1);
        }

        // Documents shorter than 14 characters, such as an 11-digit CPF, are treated as
        // individuals (F); 14 or more are treated as companies (J).
        if ((comprador.documento).Length < 14)
        {
            entidadeDto.TipoPessoa = "F";
            entidadeDto.TipoContribuinte = 0;
            entidadeDto.TipoIndicadorIE = (short)9;
        }
        else
        {
            entidadeDto.TipoPessoa = "J";
            entidadeDto.TipoContribuinte = 1;
            // A company gets indicator 1 only when rg_ie has a value; otherwise it gets 9, like an
            // individual.
            entidadeDto.TipoIndicadorIE =
                (string.IsNullOrEmpty(comprador.rg_ie)
                    ? (short)9
                    : (short)1);
        }

        entidadeDto.CPF_CNPJ = comprador.documento;
        entidadeDto.RazaoSocial = Utils.RemoverCaracteresEspeciais(comprador.nome.ToUpper(), true);
        entidadeDto.Logradouro = Utils.RemoverCaracteresEspeciais(comprador.endereco.ToUpper(), true);
        entidadeDto.Numero = comprador.numero;
        entidadeDto.Complemento = Utils.RemoverCaracteresEspeciais(comprador.complemento.ToUpper(), true);
        entidadeDto.Bairro = Utils.RemoverCaracteresEspeciais(comprador.bairro.ToUpper(), true);
        entidadeDto.NomeCidade = Utils.RemoverCaracteresEspeciais(comprador.cidade.ToUpper(), true);
        entidadeDto.UF = comprador.uf.ToUpper();
        entidadeDto.CEP = Utils.RemoverCaracteresEspeciais(comprador.cep, true);

        // fone is skipped when it is empty or the literal text "null"; celular is then tried under
        // the same test, and the fallback is an empty string.
        entidadeDto.Telefone = !string.IsNullOrEmpty(comprador.fone) && !comprador.fone.Equals("null")
            ? comprador.fone
            : (!string.IsNullOrEmpty(comprador.celular) && !comprador.celular.Equals("null")
                ? comprador.celular
                : string.Empty);
        entidadeDto.Email = comprador.email;

        // A null email is stored as an empty string.
        if (string.IsNullOrEmpty(entidadeDto.Email))
        {
            entidadeDto.Email = "";
        }

        // A null config value counts as false, and forcing an update also requires an entity id.
        entidadeDto.ForcarAtualizacaoEntidade =
            (configLanriZo.ForcarAtualizacaoEntidade ?? false)
            && !string.IsNullOrEmpty(idEntidade);

        return entidadeDto;
    }
}
