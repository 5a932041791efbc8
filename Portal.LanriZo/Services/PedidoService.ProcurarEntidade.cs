/*
 * Looks up a buyer's entity by document number, but first logs a failed entity integration and
 * throws if the document does not parse as a long.
 */
using Portal.LanriZo.Models;
using Portal.LanriZo.Models.ErpWeb;
using Portal.LanriZo.Repository;

namespace Portal.LanriZo.Services
{
    public partial class PedidoService : IPedidoService
    {
        private string ProcurarEntidade(dynamic comprador)
        {
            long cnpj;
            try
            {
                // The parsed value is discarded; the raw document string is what gets logged and
                // looked up.
                if (!long.TryParse(comprador.documento, out cnpj)) {
                    var logIntegracao = new Cli_LogIntegracaoLanriZo
                    {
                        Id = 0,
                        TipoIntegracao = TipoIntegracaoEnum.Entidade,
                        DataLog = DateTime.Now,
                        IdRegistroEnviado = comprador.documento,
                        IdRegistroGerado = string.Empty,
                        JsonEnviado = string.Empty,
                        JsonRecebido = string.Empty,
                        MensagemErro = $"Não foi possivel determinar número do CPF/CNPJ da Entidade: Documento: {comprador.documento}",
                        Sucesso = false
                    };

                    // The log is saved before throwing, so the failure is recorded even though the
                    // caller only sees the exception.
                    logIntegracaoLanriZoRepository.Salvar(logIntegracao);

                    throw new Exception(logIntegracao.MensagemErro!);
                }

                // The ! only silences the nullable warning; a null lookup result is returned
                // unchanged.
                return entidadeRepository.GetEntidadeDtoPorCnpj(comprador.documento)!;
            }
            catch (Exception ex)
            {
                // Every failure, including the one thrown above, is rewrapped with this prefix;
                // only the message is kept, not the inner exception.
                throw new Exception("Erro ao obter Entidade do Pedido: " + ex.Message);
            }
        }
    }
}
