/*
 * Sends the pending products to the platform's saveAll endpoint in one batch and records which
 * ones it accepted. SincronizarProdutos reads the pending products from the repository and builds
 * one dynamic object per product with MontarJsonProduto. It then posts the serialized list with
 * the product key and reads the JSON reply as dynamic members. Each accepted record is matched
 * back to its pending product by code, which gets the remote id stored and is marked synchronized;
 * every error the platform returns is logged through RegistrarErros. ObterEstoqueProduto is a
 * separate stock lookup that turns a failure into a BadRequest-shaped object.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Globalization;
using System.Threading.Tasks;
using IntegracaoB2B.Common.Models;
using Portal.Obdador.Repository.IXVINIA2003;
using Portal.Obdador.Models.IXVINIA2003;
using IntegracaoB2B.Common.Helpers;
using Newtonsoft.Json;
using Dapper;
using IntegracaoB2B.Common.Models.PortalObdador;
using System.Net;

namespace Portal.Obdador.Services
{
    public class ProdutoService : IProdutoService
    {
        private readonly IConfigObdador _configObdador;
        private readonly IProdutoRepository _produtoRepository;
        private readonly ILogIntegracaoRepository _logIntegracaoRepository;
        private readonly IUtilService _utilService;

        public ProdutoService(IConfigObdador configObdador, IProdutoRepository produtoRepository, ILogIntegracaoRepository logIntegracao, IUtilService utilService)
        {
            _configObdador = configObdador;
            _produtoRepository = produtoRepository;
            _utilService = utilService;
            _logIntegracaoRepository = logIntegracao;
        }

        /// <summary>
        /// Any exception thrown along the way ends in the catch below, which returns a fresh result
        /// carrying only the message; Sucesso is not set there.
        /// </summary>
        public async Task<ResultIntegracaoObdador> SincronizarProdutos()
        {
            var resultIntegracao = new ResultIntegracaoObdador();
            try
            {
                resultIntegracao.ExisteProximaPagina = false;
                resultIntegracao.MensagemRetorno = string.Empty;
                resultIntegracao.TotalAtualizados = 0;
                resultIntegracao.QuantidadeRegistros = 0;

                // Blocks on the repository task with .Result, so a failure arrives wrapped in an
                // AggregateException and its message is the aggregate's text.
                var produtosPendentes = _produtoRepository.GetProdutosPendentes().Result;

                // With nothing pending it returns success without calling the API, and
                // ExisteProximaPagina stays false.
                if(produtosPendentes == null || produtosPendentes.Count == 0)
                {
                    resultIntegracao.Sucesso = true;
                    resultIntegracao.MensagemRetorno = "Nenhum produto a ser processado";
                    return resultIntegracao;
                }

                resultIntegracao.QuantidadeRegistros = produtosPendentes.Count;

                // Declared dynamic so Add and Count bind at runtime; it receives one entry per
                // pending product.
                dynamic arrayProdutos = new List<ExpandoObject>();

                foreach (var produto in produtosPendentes)
                {
                    var retornosApi = new RetornosApiIxvinia();

                    arrayProdutos.Add(MontarJsonProduto(produto));
                }

                var urlApi = $"{_configObdador.UrlApiObdador}/produtos/saveAll";

                if (arrayProdutos?.Count > 0)
                {
                    var jsonPost = JsonConvert.SerializeObject(arrayProdutos);

                    var resultCliPost = await _utilService.PostAsync(urlApi, jsonPost, _configObdador.ProductKey);

                    // Members such as mensagem, valid, registros and erros are read by name at
                    // runtime; if the reply lacks one, binding throws and the outer catch turns it
                    // into the error message.
                    var retornoJson = JsonConvert.DeserializeObject<ExpandoObject>(resultCliPost.ToString());

                    if(retornoJson != null)
                    {
                        resultIntegracao.MensagemRetorno = retornoJson.mensagem;

                        // This flag covers the batch as a whole; each returned record carries its
                        // own valid flag, checked below.
                        if (retornoJson.valid)
                        {
                            resultIntegracao.Sucesso = true;
                            var registros = ObterRegistros(retornoJson.registros);
                            var erros = ObterErros(retornoJson.erros);
                            RegistrarErros(erros);

                            foreach (var itemRet in registros)
                            {

                                if (itemRet.valid)
                                {
                                    int codProduto = 0;
                                    // idErp echoes the Codigo sent by MontarJsonProduto; going
                                    // through ToString lets a numeric or string value parse, and a
                                    // non-numeric id is skipped without a log entry.
                                    if(int.TryParse(itemRet.idErp.ToString(), out codProduto))
                                    {
                                        // Only a pending row with CodAnuncio 1 can match; if
                                        // several do, Find takes the first.
                                        var produto = produtosPendentes.Find(x => x.Codigo == codProduto && x.CodAnuncio == 1);

                                        if(produto != null)
                                        {
                                            // The listing is rewritten only when the stored
                                            // reference differs from the returned id, e.g. a
                                            // stored "0" and a returned 512 store "512".
                                            if(!produto.RefProdutoSite.Equals(itemRet.id.ToString()))
                                            {
                                                produto.RefProdutoSite = itemRet.id.ToString();
                                                _produtoRepository.AtualizarAnuncio(produto);
                                            }

                                            // Every matched and accepted product is marked and
                                            // counted, so TotalAtualizados can be lower than
                                            // QuantidadeRegistros when records are refused or
                                            // unmatched.
                                            _produtoRepository.AtualizarSincProduto(produto);
                                            resultIntegracao.TotalAtualizados++;
                                        }

                                    }
                                }
                            }
                        }
                        else
                        {
                            // A rejected batch marks no product synchronized, but its errors are
                            // still logged.
                            resultIntegracao.Sucesso = false;
                            var erros = ObterErros(retornoJson.erros);
                            RegistrarErros(erros);

                        }
                    }
                    else
                    {
                        resultIntegracao.Sucesso = false;
                        resultIntegracao.MensagemRetorno = "Retorno da API nulo ou vazio!";
                    }
                }
                else
                {
                    resultIntegracao.Sucesso = true;
                    resultIntegracao.MensagemRetorno = "Nenhum produto pendente para envio";
                }
                // Products the platform refused stay pending, so a page with none updated ends the paging.
                resultIntegracao.ExisteProximaPagina = resultIntegracao.TotalAtualizados > 0;

                // Runs after any successful reply, even one in which no product was updated.
                if (resultIntegracao.Sucesso)
                {
                    _produtoRepository.AtualizarSincProdutoTodos();
                }

                return resultIntegracao;
            }
            catch (Exception ex)
            {
                return new ResultIntegracaoObdador() { MensagemRetorno = $"Erro ao Sincronizar Produtos: {ex.Message}" };
            }
        }

        /// <summary>
        /// Returns the repository's result as it is; on failure it builds an object with
        /// CodProduto, Status BadRequest and Mensagem instead, so callers receive one of two
        /// shapes.
        /// </summary>
        public dynamic ObterEstoqueProduto(int codProduto)
        {
            try
            {
                return _produtoRepository.GetEstoqueProduto(codProduto).Result;
            }
            catch (Exception ex)
            {
                dynamic retorno = new ExpandoObject();

                retorno.CodProduto = codProduto;
                retorno.Status = System.Net.HttpStatusCode.BadRequest;
                retorno.Mensagem = ex.Message;


                return retorno;
            }
        }


        /// <summary>
        /// Prices are formatted with the invariant culture and two decimals, so 12.5 becomes
        /// "12.50" whatever the server locale; a null DataCadastro makes .Value throw, which aborts
        /// the whole sync through the caller's catch.
        /// </summary>
        private dynamic MontarJsonProduto(Produto produto)
        {
            dynamic objProd = new ExpandoObject();
            objProd.idErpEmpresa = _configObdador.IdEmpresa;
            objProd.idErpDerivacao = 0;
            objProd.nome = Utils.RemoverCaracteresEspeciais(produto.Descricao, true);
            objProd.idErp = produto.Codigo;
            objProd.ncm = Utils.RemoverSeparadores(produto.CodNCM);
            objProd.tipoProduto = "11";
            objProd.observacoes = Utils.RemoverCaracteresEspeciais( Utils.RemoverQuebraDeLinha(produto.Observacoes), true);
            objProd.custo = produto.Custo.ToString("0.00", CultureInfo.InvariantCulture);
            objProd.precoFinal = produto.PrecoVenda.ToString("0.00", CultureInfo.InvariantCulture);
            objProd.status = 1;
            objProd.datahora = produto.DataCadastro.Value.ToString("yyyy-MM-dd HH:mm:ss.fff");
            return objProd;
        }

        /// <summary>
        /// Copies each element of the dynamic array into a typed list; an element that is not an
        /// object fails the cast, and a missing array fails the foreach, both ending in the
        /// caller's catch.
        /// </summary>
        private List<ExpandoObject> ObterRegistros(dynamic registros)
        {
            var retorno = new List<ExpandoObject>();

            foreach (dynamic reg in registros)
            {
                var dadosEnt = (ExpandoObject)reg;
                retorno.Add(dadosEnt);
            }

            return retorno;
        }

        /// <summary>
        /// Works like ObterRegistros, and is called on both the valid and the invalid reply, so an
        /// absent erros member also ends the sync in the catch.
        /// </summary>
        private List<ExpandoObject> ObterErros(dynamic erros)
        {
            var retorno = new List<ExpandoObject>();

            foreach (dynamic err in erros)
            {
                var dadosErro = (ExpandoObject)err;
                retorno.Add(dadosErro);
            }

            return retorno;
        }

        /// <summary>
        /// Grava no log cada erro que a plataforma devolveu, com o objeto do erro como texto.
        /// </summary>
        private void RegistrarErros(List<ExpandoObject> erros)
        {
            foreach (var erro in erros)
            {
                var logInt = new LogIntegracao()
                {
                    Operacao = (int)LogIntegracao.eTipoOperacaoIntegracao.Envio,
                    Observacoes = JsonConvert.SerializeObject(erro),
                    Chave = string.Empty,
                    DataLog = DateTime.Now,
                    Tabela = "Produtos",
                    CodPlataforma = _configObdador.CodigoPlataforma
                };
                // A failed log write is swallowed so that the remaining errors are still logged
                // and the sync goes on.
                try
                {
                    _logIntegracaoRepository.Salvar(logInt);
                }
                catch { }
            }
        }
    }
}
