/*
 * Pulls pending products and pending stock from the product repository, pushes each item through
 * the product service and builds a summary of records, successes and collected error messages. The
 * repository supplies the work list, the service handles one item at a time and reports Sucesso
 * and Mensagens, and the controller aggregates those outcomes into a ResultIntegracaoJaldaZo. A
 * POST test endpoint hands raw JSON to the service and echoes its messages and returned id.
 * Exceptions inside a handler are caught and reported in the result instead of propagating.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using IntegracaoB2B.Api.Services;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using IntegracaoB2B.Common.Models.PortalJaldaZo;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using IntegracaoB2B.Common.Models;
using Portal.JaldaZo.Models.Ixvinia2003;
using Portal.JaldaZo.Repository.Ixvinia2003;
using Portal.JaldaZo.Services;

namespace IntegracaoB2B.Api.Controllers.JaldaZo
{
    [Route("api/JaldaZo/[controller]")]
    [ApiController]
    public class ProdutoController : ControllerBase
    {
        private readonly IHttpClientFactory _httpClientFactory;
        private readonly IProdutoRepository _produtoRepository;
        private readonly IProdutoService _produtoService;
        private readonly IConfigJaldaZo _configJaldaZo;
        private readonly ILogIntegracaoRepository _logIntegracaoRepository;

        public ProdutoController(IHttpClientFactory httpClientFactory,
            IProdutoRepository produtoRepository, IProdutoService produtoService, IConfigJaldaZo configJaldaZo, ILogIntegracaoRepository logIntegracaoRepository)
        {
            _httpClientFactory = httpClientFactory;
            _produtoRepository = produtoRepository;
            _produtoService = produtoService;
            _configJaldaZo = configJaldaZo;
            _logIntegracaoRepository = logIntegracaoRepository;
        }

        [HttpGet]
        [Route("SincronizarProdutos")]
        public async Task<ResultIntegracaoJaldaZo> SincronizarProdutos() {
            // The result starts optimistic with Sucesso true. It flips to false only when an item
            // fails or an exception is caught.
            var ret = new ResultIntegracaoJaldaZo() {
                ExisteProximaPagina = false,
                MensagemRetorno = string.Empty,
                QuantidadeRegistros = 0,
                TotalAtualizados = 0,
                Sucesso = true
            };
            // Gathers error texts from every failed item into one string. It stays empty when all
            // items succeed, and that is what later selects the success message.
            var mensagens = new StringBuilder();

            try {
                var produtos = _produtoRepository.GetProdutosPendentes().Result;
                // An empty pending list returns early with Sucesso true, zero counts and no next
                // page, so having nothing to do is not reported as a failure.
                if (produtos.Count == 0) {
                    ret.Sucesso = true;
                    ret.MensagemRetorno = "Nenhum produto pendente de sincronização";
                    return ret;
                }

                var listaAtualizados = new List<int>();
                ret.QuantidadeRegistros = produtos.Count;
                // After any non-empty batch this flag is true. It is false only on the early empty
                // return or when an exception comes before this line.
                ret.ExisteProximaPagina = produtos.Count > 0;

                foreach (var item in produtos) {
                    // Items run one after another. A failure on one item does not stop the loop;
                    // it only adds that item's messages and marks the whole run as failed.
                    var retSinc = await _produtoService.SincronizarProduto(item);
                    if (retSinc.Sucesso) {
                        ret.TotalAtualizados++;
                        listaAtualizados.Add(item.IdProduto);
                    } else {
                        foreach(var msg in retSinc.Mensagens) {
                            // The first message goes in bare and later ones get a leading comma,
                            // so failures with messages A and B yield "A, B".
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
                // Successful product ids are joined with commas and no spaces, so ids 10 and 25
                // become "10,25". With no successes the text stays empty.
                if (listaAtualizados.Count > 0)  {
                    codigosAtualizados = string.Join(',', listaAtualizados);
                }
                if (mensagens.Length > 0) {
                    // When any message was collected it takes precedence, and the updated ids
                    // still follow after " - Códigos Atualizados: ".
                    ret.MensagemRetorno = $"{mensagens.ToString()} - Códigos Atualizados: {codigosAtualizados}";
                }else {
                    // Here no messages were collected. The counts can still differ if an item
                    // failed without reporting any message, and then the "com erros" text is used.
                    if (ret.TotalAtualizados == ret.QuantidadeRegistros) {
                        ret.MensagemRetorno = "Sincronização de Produtos realizada com sucesso. Códigos atualizados: " + codigosAtualizados;
                    }else {
                        ret.MensagemRetorno = "Sincronização de Produtos realizada com erros. Códigos atualizados: " + codigosAtualizados;
                    }
                }

            } catch(Exception ex) {
                ret.Sucesso = false;
                // Only the exception text is returned. Counts accumulated before the exception
                // remain in the result.
                ret.MensagemRetorno = ex.Message;                
            }

            return ret;
        }

        [HttpGet]
        [Route("SincronizarEstoque")]
        public async Task<ResultIntegracaoJaldaZo> SincronizarEstoque() {
            var ret = new ResultIntegracaoJaldaZo() {
                ExisteProximaPagina = false,
                MensagemRetorno = string.Empty,
                QuantidadeRegistros = 0,
                TotalAtualizados = 0,
                Sucesso = true
            };
            var mensagens = new StringBuilder();

            try {
                // Follows the same flow as product sync, driven by the stock-pending list and by
                // SincronizarEstoque on the service.
                var produtos = _produtoRepository.GetEstoquePendente().Result;
                if (produtos.Count == 0) {
                    ret.Sucesso = true;
                    ret.MensagemRetorno = "Nenhum produto com estoque pendente de atualização";
                    return ret;
                }

                var listaAtualizados = new List<int>();
                ret.QuantidadeRegistros = produtos.Count;
                ret.ExisteProximaPagina = produtos.Count > 0;

                foreach (var item in produtos) {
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
                    // Here the joined messages are returned alone, without the updated ids, unlike
                    // the product endpoint.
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


        [HttpPost]
        [Route("TesteJson")]
        public async Task<ResultIntegracaoJaldaZo> TesteJson([FromBody] JObject json) {
            var ret = new ResultIntegracaoJaldaZo() {
                ExisteProximaPagina = false,
                MensagemRetorno = string.Empty,
                QuantidadeRegistros = 0,
                TotalAtualizados = 0,
                Sucesso = true
            };
            var mensagens = new StringBuilder();

            try {
                
                // The JObject is turned back into a JSON string before the call, so the service
                // receives text rather than a parsed object.
                var retTeste = await _produtoService.TesteJson(json.ToString());

                ret.Sucesso = retTeste.Sucesso;
                foreach(var msg in retTeste.Mensagens) {
                    // Each message gets its own line, and the id returned by the service is always
                    // appended last, even when the test failed.
                    mensagens.AppendLine(msg);
                }
                mensagens.AppendLine($"Id retornado: {retTeste.IdSite}");
                ret.MensagemRetorno = mensagens.ToString();
                // The test counts as one record, so TotalAtualizados is 1 on success and 0
                // otherwise.
                ret.QuantidadeRegistros = 1;
                ret.TotalAtualizados = ret.Sucesso ? ret.QuantidadeRegistros : 0;

            } catch(Exception ex) {
                ret.Sucesso = false;
                ret.MensagemRetorno = ex.Message;                
            }

            return ret;
        }

        private void RegistrarLog(LogIntegracao log) {
            log.DataLog = DateTime.Now;
            log.IdLog = 0;

            try {
                _logIntegracaoRepository.Salvar(log);
            } catch {

            }
        }


    }
}
