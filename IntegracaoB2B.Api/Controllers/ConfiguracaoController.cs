/*
 * Exposes the configuration singleton that Startup builds and registers as IConfiguracaoApi. A GET
 * to api/Configuracao/ObterConfiguracao returns the active mode, the e-mail recipient and the
 * portal settings it holds, serialized with the member-casing JSON options.
 */
using IntegracaoB2B.Common.Models;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace IntegracaoB2B.Api.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class ConfiguracaoController : ControllerBase
    {
        private readonly IConfiguracaoApi _configuracaoApi;

        public ConfiguracaoController(IConfiguracaoApi configuracaoApi)
        {
            _configuracaoApi = configuracaoApi;
        }

        [HttpGet]
        [Route("ObterConfiguracao")]
        public IActionResult ObterConfiguracao() {
            try {
                return Ok(_configuracaoApi);               
            } catch(Exception ex) {
                return BadRequest("Erros ao ObterConfiguracao: " + ex.Message);
            }
        }
    }
}
