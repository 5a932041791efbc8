/*
 * Exposes two GET endpoints that each hand client or supplier synchronization to the injected
 * entity service and return its integration result unchanged.
 */
using IntegracaoB2B.Common.Models.PortalTrayEcommerce;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using IntegracaoB2B.Common.Models.PortalObdador;
using Portal.Obdador.Services;

namespace IntegracaoB2B.Api.Controllers.Obdador
{
	/// <summary>
	/// The [controller] token resolves to "Entidade", so the routes become
	/// api/Obdador/Entidade/SincronizarClientes and api/Obdador/Entidade/SincronizarFornecedores.
	/// </summary>
	[Route("api/Obdador/[controller]")]
	[ApiController]
	public class EntidadeController : ControllerBase
	{
		private IHttpClientFactory _httpClientFactory;
		/// <summary>
		/// Supplied by dependency injection, and both endpoints run through it.
		/// </summary>
		private IEntidadeService _entidadeService;
		public EntidadeController(IHttpClientFactory httpClientFactory,
								  IEntidadeService entidadeService)
		{
			_httpClientFactory = httpClientFactory;
			_entidadeService = entidadeService;
		}


		[HttpGet]
		[Route("SincronizarClientes")]
		public async Task<ResultIntegracaoObdador> SincronizarClientes()
		{
			return await _entidadeService.SincronizarClientes();
		}


		[HttpGet]
		[Route("SincronizarFornecedores")]
		public async Task<ResultIntegracaoObdador> SincronizarFornecedores()
		{
			return await _entidadeService.SincronizarFornecedores();
		}
	}
}
