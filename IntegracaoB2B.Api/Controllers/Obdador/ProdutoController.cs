/*
 * Offers a product sync endpoint that forwards to the product service, plus a key-protected stock
 * lookup by ERP id. The lookup maps the service's Status to an HTTP response.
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
	public class ProdutoController : ControllerBase
	{
		readonly IHttpClientFactory _httpClientFactory;
		readonly IProdutoService _produtoService;
		/// <summary>
		/// Source of the ProductKey that the stock lookup compares against the request header.
		/// </summary>
		readonly IConfigObdador _configObdador;

		public ProdutoController(IHttpClientFactory clientFactory, IProdutoService produtoService, IConfigObdador configObdador)
		{
			_httpClientFactory = clientFactory;
			_produtoService	= produtoService;
			_configObdador = configObdador;
		}

		[HttpGet]
		[Route("SincronizarProdutos")]
		public async Task<ResultIntegracaoObdador> SincronizarProdutos()
		{
			// There is no try/catch here, so a service exception is not turned into a result body
			// as it is in the other sync endpoints.
			return await _produtoService.SincronizarProdutos();
		}

		[HttpGet]
		[Route("Estoque/{IdErp}")]
		public IActionResult ObterEstoqueProduto(int IdErp)
		{
			//VALIDAÇÃO DA CHAVE DO PRODUTO
			if (!Request.Headers.TryGetValue("ProductKey", out StringValues value) || !value[0].ToString().Equals(_configObdador.ProductKey))
				return Unauthorized();

			dynamic result = new ExpandoObject();
			dynamic retorno = _produtoService.ObterEstoqueProduto(IdErp);

			// Status 200 yields the code, available quantity and message. Status 404 yields the
			// code and message as Not Found. Any other status yields the code and message as Bad
			// Request.
			if ((int)retorno.Status == 200)
			{
				result.CodProduto = retorno.CodProduto;
				result.QuantDisponivel = retorno.QuantDisponivel;
				result.Mensagem = retorno.Mensagem;
				return Ok(result);
			}
			else if ((int)retorno.Status == 404)
			{
				result.CodProduto = retorno.CodProduto;
				result.Mensagem = retorno.Mensagem;
				return NotFound(result);
			}
			else
			{
				result.CodProduto = retorno.CodProduto;
				result.Mensagem = retorno.Mensagem;
				return BadRequest(result);
			}
		}
	}
}
