/*
 * Exposes three paged GET endpoints that pass a page number straight to the injected order service
 * and return its result unchanged. Every call is wrapped so that an exception becomes a result
 * with Sucesso false, zero counts, ExisteProximaPagina false and a message naming the operation
 * plus the exception text. The caller therefore always gets a body, never an unhandled server
 * error.
 */
using Microsoft.AspNetCore.Mvc;
using IntegracaoB2B.Common.Models.PortalCommercePlus;
using Portal.CommercePlus.Services;

namespace IntegracaoB2B.Api.Controllers.CommercePlus
{
    [Route("api/CommercePlus/[controller]")]
    [ApiController]
    public class PedidoController : ControllerBase
    {
        /// <summary>
        /// Injected order service. All three endpoints delegate to it, and the controller keeps no
        /// state of its own between requests.
        /// </summary>
        private readonly IPedidoService _pedidoService;

        public PedidoController(IPedidoService pedidoService)
        {
            _pedidoService = pedidoService;
        }

        [HttpGet]
        [Route("SincronizarPedidos/{pagina}")]
        public async Task<ResultIntegracaoCommercePlus> SincronizarPedidos(int pagina)
        {
            try
            {
                // The page number is not checked here. Whatever the route supplies, zero or
                // negative included, reaches the service as is.
                return await _pedidoService.SincronizarPedidos(pagina);
            }
            catch (Exception ex)
            {
                // ExisteProximaPagina false on failure means a caller that drives its page loop
                // from this flag stops at the failing page.
                return new ResultIntegracaoCommercePlus()
                {
                    ExisteProximaPagina = false,
                    QuantidadeRegistros = 0,
                    TotalAtualizados = 0,
                    Sucesso = false,
                    MensagemRetorno = "Erro ao sincronizar Pedidos: " + ex.Message
                };
            }
        }

        [HttpGet]
        [Route("SincronizarNotas/{pagina}")]
        public async Task<ResultIntegracaoCommercePlus> SincronizarNotas(int pagina)
        {
            try
            {
                return await _pedidoService.SincronizarNotas(pagina);
            }
            catch (Exception ex)
            {
                return new ResultIntegracaoCommercePlus()
                {
                    ExisteProximaPagina = false,
                    QuantidadeRegistros = 0,
                    TotalAtualizados = 0,
                    Sucesso = false,
                    MensagemRetorno = "Erro ao sincronizar Notas Fiscais: " + ex.Message
                };
            }
        }

        [HttpGet]
        [Route("AlterarStatusFaturadoExportaXmlNFe/{pagina}")]
        public async Task<ResultIntegracaoCommercePlus> AlterarStatusFaturadoExportaXmlNFe(int pagina)
        {
            try
            {
                return await _pedidoService.AlterarStatusFaturadoExportaXmlNFe(pagina);
            }
            catch (Exception ex)
            {
                // Only the message differs from the other two handlers: it says exporting rather
                // than synchronizing.
                return new ResultIntegracaoCommercePlus()
                {
                    ExisteProximaPagina = false,
                    QuantidadeRegistros = 0,
                    TotalAtualizados = 0,
                    Sucesso = false,
                    MensagemRetorno = "Erro ao exportar Notas Fiscais: " + ex.Message
                };
            }
        }
    }
}
