/*
 * Offers two unpaged GET endpoints, one for the product catalog and one for stock. Each forwards
 * to the injected product service and returns its result as is. Any exception is turned into a
 * failed result with zero counts, no next page and a message prefixed with the operation name.
 */
using Microsoft.AspNetCore.Mvc;
using IntegracaoB2B.Common.Models.PortalCommercePlus;
using Portal.CommercePlus.Services;

namespace IntegracaoB2B.Api.Controllers.CommercePlus
{
    [Route("api/CommercePlus/[controller]")]
    [ApiController]
    public class ProdutoController : ControllerBase
    {
        /// <summary>
        /// Single dependency shared by both endpoints; the controller holds no other state.
        /// </summary>
        private readonly IProdutoService _produtoService;

        public ProdutoController(IProdutoService produtoService)
        {
            _produtoService = produtoService;
        }

        [HttpGet]
        [Route("SincronizarProdutos")]
        public async Task<ResultIntegracaoCommercePlus> SincronizarProdutos()
        {
            // There is no page parameter here, unlike the order endpoints, so any batching is
            // decided inside the service.
            try
            {
                return await _produtoService.SincronizarProdutos();
            }
            catch (Exception ex)
            {
                return new ResultIntegracaoCommercePlus()
                {
                    ExisteProximaPagina = false,
                    QuantidadeRegistros = 0,
                    TotalAtualizados = 0,
                    Sucesso = false,
                    MensagemRetorno = "Erro ao sincronizar Produtos: " + ex.Message
                };
            }
        }

        [HttpGet]
        [Route("SincronizarEstoque")]
        public async Task<ResultIntegracaoCommercePlus> SincronizarEstoque()
        {
            try
            {
                return await _produtoService.SincronizarEstoque();
            }
            catch (Exception ex)
            {
                return new ResultIntegracaoCommercePlus()
                {
                    ExisteProximaPagina = false,
                    QuantidadeRegistros = 0,
                    TotalAtualizados = 0,
                    Sucesso = false,
                    MensagemRetorno = "Erro ao sincronizar Estoque: " + ex.Message
                };
            }
        }
    }
}
