/*
 * Exposes Wix product endpoints. One returns the site's product list from IProdutoService. The
 * other pushes the products the repository reports as pending. A pending product that has a site
 * reference gets a price update, and one without a reference is created on the site. Each success
 * is recorded through ISincProdutoRepository, and newly created products also get their site
 * reference saved back. The response counts the successes and sets ExisteProximaPagina, so a
 * caller can keep calling while products are still being processed.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using IntegracaoB2B.Common.Models;
using Portal.Wix.Services;
using IntegracaoB2B.Common.Models.PortalWix;
using Portal.Wix.Models.ErpWeb;
using Portal.Wix.Repository.ErpWeb;

namespace IntegracaoB2B.Api.Controllers.Wix
{
    [Route("api/Wix/[controller]")]
    [ApiController]
    public class ProdutoController : ControllerBase
    {
        private readonly IProdutoRepository _produtoRepository;
        private readonly IProdutoService _produtoService;
        private readonly ISincProdutoRepository _sincProdutoRepository;

        public ProdutoController(IProdutoRepository produtoRepository, IProdutoService produtoService, ISincProdutoRepository sincProdutoRepository)
        {
            _produtoRepository = produtoRepository;
            _produtoService = produtoService;
            _sincProdutoRepository = sincProdutoRepository;
        }

        [HttpGet]
        [Route("ListarProdutosSite")]
        public async Task<ResultIntegracaoWix> ListarProdutosSite() {
            return await _produtoService.GetProdutosSite();
        }

        [HttpGet]
        [Route("SincronizarProdutos")]
        public async Task<ResultIntegracaoWix> SincronizarProdutos() {
            // The result starts as a success with zero counts, so an empty run still reports
            // Sucesso true.
            var ret = new ResultIntegracaoWix() {
                Sucesso = true,
                ExisteProximaPagina = false,
                QuantidadeRegistros = 0,
                TotalAtualizados = 0,
                MensagemRetorno = string.Empty
            };
            // The pending list is read synchronously through .Result. A null list and an empty
            // list both mean nothing to send.
            var listaProdutos = _produtoRepository.GetProdutosPendentesAtualizacao().Result;
            var totalerros = 0;

            if (listaProdutos != null && listaProdutos.Count > 0) {
                ret.QuantidadeRegistros = listaProdutos.Count;
                bool fl_novo = false;
                foreach (var produto in listaProdutos) {
                    var produtoAtualizado = produto;
                    // produtoAtualizado may be replaced by IncluirProduto's result, so the
                    // original's empty RefProdutoSite is recorded first. It decides later whether
                    // SetRefProdutoSite runs.
                    fl_novo = string.IsNullOrEmpty(produto.RefProdutoSite);
                    if (!string.IsNullOrEmpty(produto.RefProdutoSite)) {
                        // On this path produtoAtualizado is the same instance as produto, so only
                        // its Atualizado flag changes.
                        produtoAtualizado.Atualizado = await _produtoService.AtualizarPreco(produto);
                    }else {
                        produtoAtualizado = await _produtoService.IncluirProduto(produto);
                    }

                    if(produtoAtualizado.Atualizado) {
                        ret.TotalAtualizados++;
                        // Only successful items reach the sync table. The call uses the IdProduto,
                        // Atualizado and DataCriacao of the object that came back from the
                        // service.
                        _sincProdutoRepository.AtualizaSincProduto(produtoAtualizado.IdProduto, produtoAtualizado.Atualizado, produtoAtualizado.DataCriacao);
                        if (fl_novo) {
                            _produtoRepository.SetRefProdutoSite(produtoAtualizado);
                        }
                    }else {
                        // Failed items are counted, but nothing is written for them.
                        totalerros++;
                    }
                }
            }

            ret.MensagemRetorno = $"{ret.TotalAtualizados} de {ret.QuantidadeRegistros} produtos atualizados com sucesso!"; 
            // For example, 5 pending with 2 failures gives "3 de 5 ..." and ExisteProximaPagina
            // true. 5 failures gives Sucesso false and no next page. An empty list gives "0 de 0
            // ..." with Sucesso still true.
            if (listaProdutos == null || listaProdutos.Count == 0) {
                ret.ExisteProximaPagina = false;
            } else if (totalerros == ret.QuantidadeRegistros) {
                ret.Sucesso = false;
                ret.ExisteProximaPagina = false;
            }else {
                ret.ExisteProximaPagina = true;
            }
            return ret;
        }
    }
}
