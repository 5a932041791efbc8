/*
 * Runs one pass of customer import from Tray. The service lists the customers, each one is fetched
 * again by id for its full record, and TratarEntidade is applied to it. Customers are handled one
 * after another, each awaited before the next, and the outcome comes back as a
 * ResultIntegracaoTray instead of an HTTP status.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using IntegracaoB2B.Common.Models;
using Portal.TrayEcommerce.Repository.ErpWeb;
using Portal.TrayEcommerce.Services;
using Portal.TrayEcommerce.Models.ErpWeb;
using Portal.TrayEcommerce.Models.ClassesTray;
using Portal.TrayEcommerce.Helpers;
using Newtonsoft.Json.Linq;
using IntegracaoB2B.Common.Models.PortalTrayEcommerce;

namespace IntegracaoB2B.Api.Controllers.TrayEcommerce
{
    [Route("api/TrayEcommerce/[controller]")]
    [ApiController]
    public class EntidadeController : ControllerBase
    {
        private readonly IHttpClientFactory _httpClientFactory;
        private readonly IConfigTrayEcommerce _configTrayEcommerce;
        private readonly IEntidadeRepository _entidadeRepository;
        private readonly ICidadeRepository _cidadeRepository;
        private readonly IEntidadeService _entidadeService;
        public EntidadeController(IHttpClientFactory httpClientFactory, IConfigTrayEcommerce configTrayEcommerce, IEntidadeRepository entidadeRepository, ICidadeRepository cidadeRepository, IEntidadeService entidadeService)
        {
            _httpClientFactory = httpClientFactory;
            _configTrayEcommerce = configTrayEcommerce;
            _entidadeRepository = entidadeRepository;
            _cidadeRepository = cidadeRepository;
            _entidadeService = entidadeService;
        }

        [HttpGet]
        [Route("IntegrarEntidade")]
        public async Task<ResultIntegracaoTray> IntegrarEntidade() {
            try
            {
                var ret = new ResultIntegracaoTray();
                var listaCustomer = await _entidadeService.GetClientesTray();
                // Always false here, because the whole list comes from the single GetClientesTray
                // call.
                ret.ExisteProximaPagina = false;
                // QuantidadeRegistros counts the customers listed, not those handled. For example,
                // three listed, one not found by id and one whose TratarEntidade fails gives 3
                // here and a single id in CodigosAtualizados.
                ret.QuantidadeRegistros = listaCustomer.Count;
                foreach(var item in listaCustomer) {
                    var customer = await _entidadeService.GetClienteTrayPorId(item.id);
                    // A customer whose lookup by id returns null is skipped without being recorded
                    // as an error.
                    if (customer != null) {
                        var retEntidade = await _entidadeService.TratarEntidade(customer);
                        if (retEntidade.Sucesso) {
                            ret.CodigosAtualizados.Add(customer.id);
                        }
                    }
                }
                return ret;
            }
            catch(Exception e)
            {
                // Any exception, including Count failing on a null list, ends the pass and returns
                // a result carrying only MensagemErro. The status is HTTP 200 because the method
                // returns the model itself, and ids already processed in this pass are not
                // reported.
                return new ResultIntegracaoTray() { MensagemErro = "Erro ao atualizar Produtos! " + e.Message };
            }
        }
    }
}
