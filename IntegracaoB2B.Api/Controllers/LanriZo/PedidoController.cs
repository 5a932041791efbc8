/*
 * Three GET endpoints forward order sync, invoice sync and order processing to the injected order
 * service with no parameters and return its result unchanged. Any exception becomes a failed
 * ResultLanriZo with zero counts, no next page and a message naming the step. The HTTP call still
 * completes with a body in that case.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using IntegracaoB2B.Common.Models.PortalLanriZo;
using Portal.LanriZo.Services;

namespace IntegracaoB2B.Api.Controllers.LanriZo
{
    [Route("api/LanriZo/[controller]")]
    [ApiController]
    public class PedidoController : ControllerBase
    {
        /// <summary>
        /// Shared by all three actions; the controller holds no per-request state.
        /// </summary>
        private readonly IPedidoService _pedidoService;

        public PedidoController(IPedidoService pedidoService)
        {
            _pedidoService = pedidoService;
        }

        [HttpGet]
        [Route("SincronizarPedidos")]
        public async Task<ResultLanriZo> SincronizarPedidos()
        {
            try
            {
                return await _pedidoService.SincronizarPedidos();
            }
            catch (Exception ex)
            {
                // Failures are reported in the body, not through the status code, so a caller must
                // check Sucesso to detect them.
                return new ResultLanriZo()
                {
                    ExisteProximaPagina = false,
                    MensagemRetorno = "Erro ao sincronizar Pedidos: " + ex.Message,
                    QuantidadeRegistros = 0,
                    TotalAtualizados = 0,
                    Sucesso = false
                };
            }
        }

        [HttpGet]
        [Route("SincronizarNotas")]
        public async Task<ResultLanriZo> SincronizarNotas()
        {
            try
            {
                return await _pedidoService.SincronizarNotas();
            }
            catch (Exception ex)
            {
                return new ResultLanriZo()
                {
                    ExisteProximaPagina = false,
                    MensagemRetorno = "Erro ao sincronizar Notas Fiscais: " + ex.Message,
                    QuantidadeRegistros = 0,
                    TotalAtualizados = 0,
                    Sucesso = false
                };
            }
        }

        [HttpGet]
        [Route("ProcessarPedidos")]
        public async Task<ResultLanriZo> ProcessarPedidos()
        {
            try
            {
                // The service call here is ProcessarPedidosAsync, which is separate from
                // SincronizarPedidos. Processing and synchronizing are therefore distinct steps,
                // each triggered through its own route.
                return await _pedidoService.ProcessarPedidosAsync();
            }
            catch (Exception ex)
            {
                return new ResultLanriZo()
                {
                    ExisteProximaPagina = false,
                    MensagemRetorno = "Erro ao processar Pedidos: " + ex.Message,
                    QuantidadeRegistros = 0,
                    TotalAtualizados = 0,
                    Sucesso = false
                };
            }
        }
    }
}
