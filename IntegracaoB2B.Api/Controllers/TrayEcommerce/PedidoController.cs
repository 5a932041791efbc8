/*
 * Exposes order sync, invoice sync and token retrieval, each delegating to the order service and
 * translating its result into a ResultIntegracaoTray. The service returns a count, a
 * comma-separated id string in IdSite and a list of messages. The controller splits the ids into
 * CodigosAtualizados and folds the messages into MensagemErro. Errors travel in MensagemErro
 * rather than as HTTP failures, and an empty MensagemErro means the service reported no message.
 */
using Portal.TrayEcommerce.Models.ClassesTray;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Mvc;
using IntegracaoB2B.Common.Models.PortalTrayEcommerce;
using System.Text;
using Portal.TrayEcommerce.Services;
namespace IntegracaoB2B.Api.Controllers.TrayEcommerce
{
    [Route("api/TrayEcommerce/[controller]")]
    [ApiController]
    public class PedidoController : ControllerBase
    {
        private readonly IPedidoService _pedidoService;
        public PedidoController(IPedidoService pedidoService)
        {
            _pedidoService = pedidoService;
        }


        [HttpGet]
        [Route("SincronizarPedidos")]
        public async Task<ResultIntegracaoTray> SincronizarPedidos()
        {
            try
            {
                ResultIntegracaoTray ret = new ResultIntegracaoTray();
                ret.ExisteProximaPagina = false;
                ret.MensagemErro = string.Empty;
                ret.QuantidadeRegistros = 0;                
                var result = await _pedidoService.SincronizarPedidosTray();
                // The count starts at zero and takes the service's figure only after the call
                // returns.
                ret.QuantidadeRegistros = result.QuantidadeRegistros;
                // IdSite holds comma-separated ids, so "12,40" becomes the two entries "12" and
                // "40". An empty or null value adds nothing.
                if (!string.IsNullOrEmpty(result.IdSite))
                    ret.CodigosAtualizados.AddRange(result.IdSite.Split(','));
                if (result.Mensagens.Count > 0)
                {
                    // A single message is copied as is. With several, each is followed by " - ",
                    // so A and B give "A - B - " with a trailing separator.
                    if (result.Mensagens.Count == 1)
                    {
                        ret.MensagemErro = result.Mensagens[0];
                    }
                    else
                    {
                        StringBuilder strMensagens = new StringBuilder();
                        foreach(string msg in result.Mensagens)                        
                            strMensagens.Append($"{msg} - ");                        
                        ret.MensagemErro = strMensagens.ToString();
                    }
                }
                return ret;
            }
            catch (Exception ex)
            {
                var mensagem = "Erro ao sincronizar Pedidos: " + ex.Message;
                // On failure CodigosAtualizados is set to null rather than an empty list, so
                // consumers must handle a missing list.
                return new ResultIntegracaoTray()
                {
                    CodigosAtualizados = null,
                    ExisteProximaPagina = false,
                    MensagemErro = mensagem,
                    QuantidadeRegistros = 0
                };
            }
        }

        [HttpGet]
        [Route("SincronizarNotas")]
        public async Task<ResultIntegracaoTray> SincronizarNotas()
        {
            try
            {
                ResultIntegracaoTray ret = new ResultIntegracaoTray();
                ret.ExisteProximaPagina = false;
                ret.MensagemErro = string.Empty;
                ret.QuantidadeRegistros = 0;
                // Invoice sync reports only messages. QuantidadeRegistros stays 0 and no ids are
                // copied, whatever the service returns.
                var result = await _pedidoService.SincronizarNotas();
                if (result.Mensagens.Count > 0)
                {
                    if (result.Mensagens.Count == 1)
                    {
                        ret.MensagemErro = result.Mensagens[0];
                    }
                    else
                    {
                        StringBuilder strMensagens = new StringBuilder();
                        foreach (string msg in result.Mensagens)
                            strMensagens.Append($"{msg} - ");
                        ret.MensagemErro = strMensagens.ToString();
                    }
                }
                return ret;
            }
            catch (Exception ex)
            {
                var mensagem = "Erro ao sincronizar Notas Fiscais: " + ex.Message;
                return new ResultIntegracaoTray()
                {
                    CodigosAtualizados = null,
                    ExisteProximaPagina = false,
                    MensagemErro = mensagem,
                    QuantidadeRegistros = 0
                };
            }
        }


		[HttpGet]
		[Route("ObterToken")]
		public async Task<ResultIntegracaoTray> ObterToken()
		{
			// Defaults are set before the try so the catch only needs to fill MensagemErro and
			// still returns a complete object.
			ResultIntegracaoTray ret = new ResultIntegracaoTray();
			ret.CodigosAtualizados = null;
			ret.ExisteProximaPagina = false;
			ret.MensagemErro = string.Empty;
			ret.QuantidadeRegistros = 0;

			try
			{
				var result = await _pedidoService.GetToken();
				if (result.Sucesso == false)
				{
                    // Messages are concatenated with no separator between them.
                    foreach (var item in result.Mensagens)
					    ret.MensagemErro += item;
					return ret;
				}

				// On success the token, taken from IdSite, is returned as the second entry of
				// CodigosAtualizados, after a fixed success line.
				ret.CodigosAtualizados = new()
				{
					"Token obtido com sucesso!",
					"Token=" + result.IdSite
				};
			}
			catch (Exception ex)
			{
				ret.MensagemErro = "Erro ao obter token: " + ex.Message;
			}

			return ret;
		}
    }
}
