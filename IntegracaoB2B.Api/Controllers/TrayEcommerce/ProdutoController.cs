/*
 * Drives two product flows: a paged check of ProductObj records fetched by page number, and a push
 * of pending local products through the product service followed by image upload and a local sync
 * mark. Results are summarized in a ResultIntegracaoTray, where CodigosAtualizados lists the
 * successful items and MensagemErro collects the failures. The push flow always writes a closing
 * entry to the integration log through the integration repository, even when it fails.
 */
using Portal.TrayEcommerce.Models.ErpWeb;
using Portal.TrayEcommerce.Repository.ErpWeb;
using Portal.TrayEcommerce.Services;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Net.Http.Headers;
using IntegracaoB2B.Common.Models.PortalTrayEcommerce;
using Portal.TrayEcommerce.Helpers;
using Portal.TrayEcommerce.Models.ClassesTray;

namespace IntegracaoB2B.Api.Controllers.TrayEcommerce
{
	[Route("api/TrayEcommerce/[controller]")]
	[ApiController]
	public class ProdutoController : ControllerBase
	{
		private readonly IHttpClientFactory _httpClientFactory;
		private readonly IConfigTrayEcommerce _configTrayEcommerce;
		private readonly IProdutoRepository _produtoRepository;
		private readonly IProdutoService _produtoService;
		private readonly IIntegracaoTrayRepository _integracaoTrayRepository;
		public ProdutoController(IHttpClientFactory httpClientFactory,
								 IConfigTrayEcommerce configTrayEcommerce,
								 IProdutoRepository produtoRepository,
								 IProdutoService produtoService,
								 IIntegracaoTrayRepository integracaoTrayRepository)
		{
			_httpClientFactory = httpClientFactory;
			_configTrayEcommerce = configTrayEcommerce;
			_produtoRepository = produtoRepository;
			_produtoService = produtoService;
			_integracaoTrayRepository = integracaoTrayRepository;
		}


		[HttpGet]
		[Route("IntegrarProduto/{Pagina}")]
		public async Task<ResultIntegracaoTray> AtualizarTodosProdutos(int pagina)
		{
			try
			{
				ResultIntegracaoTray ret = new ResultIntegracaoTray();
				List<ProductObj> produtosTray = await _produtoService.GetListaProdutos(pagina);
				// ExisteProximaPagina is true whenever this page had products, so an empty page is
				// the end signal.
				ret.ExisteProximaPagina = produtosTray.Count > 0;
				ret.QuantidadeRegistros = produtosTray.Count;
				foreach (ProductObj produtoTray in produtosTray)
				{
					var result = await _produtoService.ChecarAtualizacaoOrigemTray(produtoTray);
					// Successful checks are listed by the ProductObj reference, not by a local id.
					if (result.Sucesso)
						ret.CodigosAtualizados.Add(produtoTray.reference);
				}
				return ret;
			}
			catch (Exception ex)
			{
				return new ResultIntegracaoTray()
				{
					MensagemErro = "Erro ao atualizar Produtos! " + ex.Message,
				};
			}
		}


		[HttpGet]
		[Route("SincronizarProdutos")]
		public async Task<ResultIntegracaoTray> SincronizarProdutos()
		{
			try
			{
				ResultIntegracaoTray ret = new ResultIntegracaoTray();
				ret.ExisteProximaPagina = false;
				ret.MensagemErro = string.Empty;

				var produtosIxvinia = _produtoService.GetListaProdutosIxvinia().Result;
				if (produtosIxvinia != null) { 
					ret.QuantidadeRegistros = produtosIxvinia.Count;
					ret.ExisteProximaPagina = produtosIxvinia.Count > 0;
				}
				// With no pending products, the next-page flag is cleared and
				// Utils.ChaveAcessoAtual is reset to null.
				if (produtosIxvinia == null || produtosIxvinia?.Count == 0)
				{
					ret.ExisteProximaPagina = false;
					Utils.ChaveAcessoAtual = null;
				}

				foreach (Produto produto in produtosIxvinia)
				{				
					var result = await _produtoService.ProcessarProdutoIxvinia(produto);					
					if (result.Sucesso)
					{
						// A product with no RefSiteIntegracao takes the id returned by the
						// service, which is stored through SetarIdSiteProduto. An existing
						// reference is left unchanged.
						if (string.IsNullOrEmpty(produto.RefSiteIntegracao))
						{
							produto.RefSiteIntegracao = result.IdSite;
							_produtoService.SetarIdSiteProduto(produto);
						}
						// The local sync mark is written only for products whose push succeeded.
						_produtoRepository.AtualizarSincProduto(produto);
						ret.CodigosAtualizados.Add(produto.IdProduto.ToString());
						// Images are sent only when the configuration allows them and at least one
						// of the two image URLs is set. This happens after the site id has been
						// stored.
						if (!_configTrayEcommerce.NaoEnviarImagens && (!string.IsNullOrEmpty(produto.UrlImagem) || !string.IsNullOrEmpty(produto.UrlImagem2)))
						{
							await _produtoService.ProcessarImagensProduto(produto);
						}
					}
					else 
					{
						// Failure messages are joined with " - ", with no trailing separator.
						foreach (string msg in result.Mensagens)
						{
							if (string.IsNullOrEmpty(ret.MensagemErro))
								ret.MensagemErro = msg;
							else
								ret.MensagemErro += " - " + msg;
						}
					}
				}
				return ret;
			}
			catch (Exception ex)
			{				
				return new ResultIntegracaoTray()
				{
					MensagemErro = "Erro ao integrar Produtos! " + ex.Message,
				};
			}
			finally
			{
				// The finally block runs on both success and failure. An error while saving this
				// log entry is swallowed so it cannot replace the method's result.
				var itLog = new IntegracaoTray()
				{
					IdRegistro = 0,
					DataHora = DateTime.Now,
					IdRegistroIxvinia = string.Empty,
					IdRegistroTray = string.Empty,
					Mensagem = "Fim do processamento de produtos",
					TipoIntegracao = "Produto"
				};
				try
				{
					_integracaoTrayRepository.Salvar(itLog);
				}
				catch { }
			}
		}
	}
}
