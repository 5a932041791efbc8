/*
 * Runs two batch jobs, product sync and stock sync. Each reads the pending list from the product
 * repository and sends every item through the product service one at a time. The controller
 * aggregates the per-item outcomes into a ResultLanriZo: the record count, the number updated, the
 * ids that succeeded and a joined error message. Product sync first asks the service for the
 * platform's integrations so prices go out with each product; stock sync skips that step.
 * Exceptions are caught and reported in the result.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using IntegracaoB2B.Common.Models.PortalLanriZo;
using Portal.LanriZo.Repository;
using Portal.LanriZo.Services;

namespace IntegracaoB2B.Api.Controllers.LanriZo
{
    [Route("api/LanriZo/[controller]")]
    [ApiController]
    public class ProdutoController : ControllerBase
    {
        /// <summary>
        /// Supplies the pending work lists; the service does the per-item work.
        /// </summary>
        private readonly IProdutoRepository _produtoRepository;
        private readonly IProdutoService _produtoService;

        public ProdutoController(IProdutoRepository produtoRepository, IProdutoService produtoService)
        {
            _produtoRepository = produtoRepository;
            _produtoService = produtoService;
        }

        [HttpGet]
        [Route("SincronizarProdutos")]
        public async Task<ResultLanriZo> SincronizarProdutos() {
            // Starts with Sucesso true. It turns false only when an item fails or an exception is
            // caught.
            var ret = new ResultLanriZo() {
                ExisteProximaPagina = false,
                MensagemRetorno = string.Empty,
                QuantidadeRegistros = 0,
                TotalAtualizados = 0,
                Sucesso = true
            };
            var mensagens = new StringBuilder();

            try {
                // The platform's integrations are read first, in this same scope, so that
                // SincronizarProduto also sends the prices to the marketplaces.
                _produtoService.GetIntegracoes();

                var produtos = await _produtoRepository.GetProdutosPendentesSincronizacao();
                // With nothing pending the method returns early as a success, with zero counts and
                // ExisteProximaPagina false.
                if (produtos.Count == 0) {
                    ret.Sucesso = true;
                    ret.MensagemRetorno = "Nenhum produto pendente de sincronização";
                    return ret;
                }

                var listaAtualizados = new List<int>();
                ret.QuantidadeRegistros = produtos.Count;
                // Any non-empty batch sets this flag to true, so it reads false only when the
                // pending list was empty.
                ret.ExisteProximaPagina = produtos.Count > 0;

                foreach (var item in produtos) {
                    // A failing item does not stop the loop. Its messages are appended and the run
                    // as a whole is marked failed.
                    var retSinc = await _produtoService.SincronizarProduto(item);
                    if (retSinc.Sucesso) {
                        ret.TotalAtualizados++;
                        listaAtualizados.Add(item.IdProduto);
                    } else {
                        foreach(var msg in retSinc.Mensagens) {
                            // Messages are joined with ", ", so failures X and Y give "X, Y".
                            if (mensagens.Length == 0) {
                                mensagens.Append(msg);
                            }else {
                                mensagens.Append($", {msg}");
                            }
                        }
                        ret.Sucesso = false;
                    }
                }

                var codigosAtualizados = string.Empty;
                if (listaAtualizados.Count > 0)  {
                    // Ids of the successful items, comma-separated without spaces; empty when none
                    // succeeded.
                    codigosAtualizados = string.Join(',', listaAtualizados);
                }
                if (mensagens.Length > 0) {
                    // Collected messages come first, followed by the ids that did succeed.
                    ret.MensagemRetorno = $"{mensagens.ToString()} - Códigos Atualizados: {codigosAtualizados}";
                }else {
                    // With no messages, equal counts mean every item succeeded. Unequal counts can
                    // only come from a failed item that reported no message.
                    if (ret.TotalAtualizados == ret.QuantidadeRegistros) {
                        ret.MensagemRetorno = "Sincronização de Produtos realizada com sucesso. Códigos atualizados: " + codigosAtualizados;
                    }else {
                        ret.MensagemRetorno = "Sincronização de Produtos realizada com erros. Códigos atualizados: " + codigosAtualizados;
                    }
                }

            } catch(Exception ex) {
                ret.Sucesso = false;
                // Counts gathered before the exception stay in the result; only Sucesso and the
                // message are overwritten.
                ret.MensagemRetorno = ex.Message;
            }

            return ret;
        }

        [HttpGet]
        [Route("SincronizarEstoque")]
        public async Task<ResultLanriZo> SincronizarEstoque() {
            var ret = new ResultLanriZo() {
                ExisteProximaPagina = false,
                MensagemRetorno = string.Empty,
                QuantidadeRegistros = 0,
                TotalAtualizados = 0,
                Sucesso = true
            };
            var mensagens = new StringBuilder();

            try {
                // Stock sync goes straight to the repository, without the GetIntegracoes step that
                // product sync performs.
                var produtos = await _produtoRepository.GetProdutosEstoquePendentesSincronizacao();
                if (produtos.Count == 0) {
                    ret.Sucesso = true;
                    ret.MensagemRetorno = "Nenhum produto com estoque pendente de atualização";
                    return ret;
                }

                var listaAtualizados = new List<int>();
                ret.QuantidadeRegistros = produtos.Count;
                ret.ExisteProximaPagina = produtos.Count > 0;

                foreach (var item in produtos) {
                    // Uses the same per-item pattern as product sync, calling SincronizarEstoque
                    // on the service for each pending item.
                    var retSinc = await _produtoService.SincronizarEstoque(item);
                    if (retSinc.Sucesso) {
                        ret.TotalAtualizados++;
                        listaAtualizados.Add(item.IdProduto);
                    } else {
                        foreach(var msg in retSinc.Mensagens) {
                            if (mensagens.Length == 0) {
                                mensagens.Append(msg);
                            }else {
                                mensagens.Append($", {msg}");
                            }
                        }
                        ret.Sucesso = false;
                    }
                }

                var codigosAtualizados = string.Empty;
                if (listaAtualizados.Count > 0)  {
                    codigosAtualizados = string.Join(',', listaAtualizados);
                }
                if (mensagens.Length > 0) {
                    // Here a non-empty message list is returned alone, without the updated ids,
                    // unlike product sync.
                    ret.MensagemRetorno = mensagens.ToString();
                }else {
                    if (ret.TotalAtualizados == ret.QuantidadeRegistros) {
                        ret.MensagemRetorno = "Sincronização de Estoque realizada com sucesso. Códigos atualizados: " + codigosAtualizados;
                    }else {
                        ret.MensagemRetorno = "Sincronização de Estoque realizada com erros. Códigos atualizados: " + codigosAtualizados;
                    }
                }

            } catch(Exception ex) {
                ret.Sucesso = false;
                ret.MensagemRetorno = ex.Message;
            }

            return ret;
        }
    }
}
