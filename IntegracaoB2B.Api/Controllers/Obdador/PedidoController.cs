/*
 * Accepts an order as free-form JSON by POST and checks a key header against configuration. It
 * then hands the body to the order service and maps the service's numeric Status to an HTTP
 * response.
 */
using Portal.Obdador.Services;
using Microsoft.AspNetCore.Mvc;
using IntegracaoB2B.Common.Models.PortalObdador;
using Microsoft.Extensions.Primitives;
using System.Dynamic;

namespace IntegracaoB2B.Api.Controllers.Obdador
{
	[Route("api/Obdador/[controller]")]
	[ApiController]
	public class PedidoController : ControllerBase
	{
		readonly IPedidoService _pedidoService;
		/// <summary>
		/// Holds the expected OrderKey that every GerarPedido request must present in its header.
		/// </summary>
		readonly IConfigObdador _configObdador;

		public PedidoController(IPedidoService pedidoService, IConfigObdador configObdador)
		{
			_pedidoService = pedidoService;
			_configObdador = configObdador;
		}

		[HttpPost]
		[Route("GerarPedido")]
		public async Task<IActionResult> GerarPedido([FromBody] dynamic jsonPedido)
		{
			//VALIDAÇÃO DA CHAVE DO PEDIDO
			if (!Request.Headers.TryGetValue("OrderKey", out StringValues value) || !value[0].ToString().Equals(_configObdador.OrderKey))
				return Unauthorized();

			dynamic result = new ExpandoObject();
			dynamic retorno = await _pedidoService.GerarPedidoIxvinia(jsonPedido);

			// Status 200 returns the order number and message. Status 204 returns an empty body.
			// Any other value returns the same two fields with a 400.
			if ((int)retorno.Status == 200)
			{
				result.NumeroPedido = retorno.NumeroPedido;
				result.Mensagem = retorno.Mensagem;
				return Ok(result);
			}
			else if ((int)retorno.Status == 204)
			{
				return NoContent();
			}
			else
			{
				result.NumeroPedido = retorno.NumeroPedido;
				result.Mensagem = retorno.Mensagem;
				return BadRequest(result);
			}
		}
	}
}
