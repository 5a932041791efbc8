/*
 * Generates a Tray access key on demand and keeps it in the static Utils.ChaveAcessoAtual. Every
 * request and service that reads the key shares it until the next call replaces it, and the
 * endpoint reports only success or failure, never the key itself.
 */
using System;
using System.Net.Http;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Portal.TrayEcommerce.Services;
using Portal.TrayEcommerce.Helpers;

namespace IntegracaoB2B.Api.Controllers.TrayEcommerce
{
    [Route("api/TrayEcommerce/[controller]")]
    [ApiController]
    public class ChaveAcessoController : ControllerBase
    {

        private readonly IHttpClientFactory _httpClientFactory;
        private readonly IChaveAcessoService _chaveAcessoService;
        public ChaveAcessoController(IHttpClientFactory httpClientFactory, IChaveAcessoService chaveAcessoService)
        {
            _httpClientFactory = httpClientFactory;
            _chaveAcessoService = chaveAcessoService;
        }

        [HttpGet]
        [Route("Autenticar")]
        public IActionResult Autenticar() {
            try {
                // The key is stored before the null check, so a failed generation also clears any
                // key kept from an earlier call.
                Utils.ChaveAcessoAtual = _chaveAcessoService.GerarChaveAcessoApi();

                if (Utils.ChaveAcessoAtual == null) {
                    return BadRequest("Falha na autenticação: Não foi gerada chave de acesso!");
                }
                return Ok("Autenticado com sucesso");
            }
            catch(Exception e) {
                return BadRequest("Erro ao criar autenticação (Chave de Acesso)! " + e.Message);
            }
        }
    }
}
