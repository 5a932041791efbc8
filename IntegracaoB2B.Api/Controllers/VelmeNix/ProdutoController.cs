/*
 * Exposes two VelmeNix endpoints that pass their work to IProdutoService. A GET runs the
 * pending-product integration, and a POST calculates taxes for a JSON request. Both actions catch
 * every exception and return it as an ordinary response body that carries the error text.
 */
using System;
using System.Dynamic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using IntegracaoB2B.Common.Models.PortalVelmeNix;
using Portal.VelmeNix.Services;

namespace IntegracaoB2B.Api.Controllers.VelmeNix
{
	[Route("api/VelmeNix/[controller]")]
	[ApiController]
	public class ProdutoController : ControllerBase
	{
		readonly IProdutoService _produtoService;

		public ProdutoController(IProdutoService produtoService)
		{
			_produtoService = produtoService;
		}

		[HttpGet]
		[Route("IntegrarProdutosPendentesIxvinia")]
		public async Task<ResultIntegracaoPRITAVIK> IntegrarProdutosPendentesIxvinia()
		{
			try
			{
				return await _produtoService.ProcessarIntegracaoPRITAVIK();
			}
			catch (Exception ex)
			{
				// ExisteProximaPagina is false here, so a caller that pages on this flag stops
				// after any failure.
				return new ResultIntegracaoPRITAVIK() { ExisteProximaPagina = false, MensagemErro = "Erro ao integrar Produtos! " + ex.Message };
			}
		}

		[HttpPost]
		[Route("CalcularImpostos")]
		public object CalcularImpostos([FromBody] JObject json)
		{
			try
			{
				// The service reads the request as dynamic and expects "itens" as a List<dynamic>,
				// which is what the ExpandoObject converter gives for a JSON array.
				dynamic objRequest = JsonConvert.DeserializeObject<ExpandoObject>(json.ToString(), new ExpandoObjectConverter());

				return _produtoService.CalcularImpostos(objRequest);
			}
			catch (Exception ex)
			{
				// The error reply is built dynamically with lowercase mensagem and status fields.
				// The status value "error" is what marks the call as failed.
				dynamic retCalc = new ExpandoObject();
				retCalc.mensagem = "Erro ao processar cálculo de imposto: " + ex.Message;
				retCalc.status = "error";

				return retCalc;
			}
		}
	}
}
