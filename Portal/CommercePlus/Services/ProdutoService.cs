/*
 * Pushes products from the local repository to the store's HTTP API in two runs.
 * SincronizarProdutos registers products that have no site id yet and sends prices for the rest in
 * batches, while SincronizarEstoque sends stock quantities in batches. Each run reads one page of
 * records through GetLayoutProdutos, builds JSON with the Montar helpers and sends it through the
 * private Atualizar and Cadastrar wrappers. After a successful reply it clears each record's
 * pending flag in the repository. Each send that gets a reply writes a LogIntegracaoCommercePlus
 * row, stock figures pass through CalcularEstoque, and the returned ResultIntegracaoCommercePlus
 * tells the caller whether to request another page.
 */
using IntegracaoB2B.Common.Models.PortalCommercePlus;
using Newtonsoft.Json;
using Portal.CommercePlus.Models.IXVINIA2003;
using Portal.CommercePlus.Repository.Ixvinia2003;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace Portal.CommercePlus.Services
{
    /// <summary>
    /// Keeps no state between calls beyond the injected services; each run builds its batches in
    /// local variables, so the two Sincronizar methods share only the repository and the
    /// configuration.
    /// </summary>
    public class ProdutoService : IProdutoService
    {
        /// <summary>
        /// Supplies the API base URL that each endpoint path is appended to, plus the percentage
        /// and minimum read by CalcularEstoque.
        /// </summary>
        private readonly IConfigCommercePlus _configCommercePlus;
        private readonly IProdutoRepository _produtoRepository;
        private readonly ILogIntegracaoCommercePlusRepository _logIntegracaoCommercePlusRepository;
        /// <summary>
        /// Performs the HTTP PUT and POST calls; each call passes a type label as its third
        /// argument alongside the URL and JSON body.
        /// </summary>
        private readonly IUtilService _utilService;

        public ProdutoService(IConfigCommercePlus configCommercePlus, IProdutoRepository produtoRepository,
            ILogIntegracaoCommercePlusRepository logIntegracaoCommercePlusRepository,
            IUtilService utilService)
        {
            _configCommercePlus = configCommercePlus;
            _produtoRepository = produtoRepository;
            _logIntegracaoCommercePlusRepository = logIntegracaoCommercePlusRepository;
            _utilService = utilService;
        }

        /// <summary>
        /// Reads one page of records and splits them by whether RefProdutoSite yields a ProductId.
        /// Records without one are registered one at a time through CadastrarProduto, and records
        /// with one are queued for a batched price PUT. A record counts in TotalAtualizados only
        /// after the store accepts it and its pending flag is cleared.
        /// </summary>
        public async Task<ResultIntegracaoCommercePlus> SincronizarProdutos()
        {
            var result = new ResultIntegracaoCommercePlus { ExisteProximaPagina = false, MensagemRetorno = string.Empty };
            try
            {
                // Blocks on the repository task instead of awaiting it; called with no argument,
                // while the stock run passes 1.
                var produtosIxvinia = _produtoRepository.GetLayoutProdutos().Result;
                if (produtosIxvinia != null)
                {
                    if (produtosIxvinia?.Count > 0)
                    {
                        result.QuantidadeRegistros = produtosIxvinia.Count;
                    }
                }
                dynamic listProdutos = new List<ExpandoObject>();
                // Counted once before the loop and used as the batch-flush threshold below,
                // together with the fixed limit of 100.
                var produtosAlterados = produtosIxvinia?.Count(x => !string.IsNullOrEmpty(x.RefProdutoSite));
                foreach (var produtoIxvinia in produtosIxvinia)
                {
                    var request = new RetornosApiIxvinia();
                    var refJson = string.Empty;
                    if (!string.IsNullOrEmpty(produtoIxvinia.RefProdutoSite))
                    {
                        // RefProdutoSite holds JSON of the shape written by CadastrarProduto; only
                        // its ProductId is read, and the text of that value decides between the
                        // insert and price paths.
                        dynamic refProdutoSite = JsonConvert.DeserializeObject<object>(produtoIxvinia.RefProdutoSite);
                        refJson = refProdutoSite.ProductId.ToString();
                    }                    
                    if (string.IsNullOrEmpty(refJson))
                    {
                        //INSERIR PRODUTO
                        request = await CadastrarProduto(produtoIxvinia);
                        // Only a successful insert counts. On failure the store's messages are
                        // appended to MensagemRetorno joined by " - ", so messages a and b give "a
                        // - b".
                        if (request.Sucesso)
                        {
                            result.TotalAtualizados++;
                            _produtoRepository.AtualizarSincProduto(produtoIxvinia);
                        }
                        else
                        {
                            foreach (var mensagem in request.Mensagens)
                            {
                                if (string.IsNullOrEmpty(result.MensagemRetorno))
                                    result.MensagemRetorno = mensagem;
                                else
                                    result.MensagemRetorno += $" - {mensagem}";
                            }
                        }
                    }
                    else
                    {
                        //ATUALIZAR PREÇOS
                        listProdutos.Add(MontarJsonPrecos(produtoIxvinia));
                        // With 30 referenced records, the first 29 only queue, and the 30th
                        // triggers one PUT carrying all 30 price entries.
                        if (listProdutos.Count < 100 && listProdutos.Count < produtosAlterados)
                            continue;

                        request = await AtualizarPreco(JsonConvert.SerializeObject(listProdutos));

                        if (request.Sucesso)
                        {
                            // Overwrites MensagemRetorno, so insert error messages collected
                            // earlier in this page are replaced by this text.
                            result.MensagemRetorno = "Atualização de Preços realizada com sucesso!";
                            //Atualizar flag sincproduto = 0
                            foreach (var itemLote in listProdutos)
                            {
                                // Each queued entry's sku was built from Codigo as text, so
                                // parsing it back finds the source record; Find returns the first
                                // record with that Codigo.
                                if (int.TryParse(itemLote.sku.ToString(), out int codigo))
                                {
                                    var produto = produtosIxvinia.Find(x => x.Codigo == codigo);
                                    if (produto != null)
                                    {
                                        result.TotalAtualizados++;
                                        _produtoRepository.AtualizarSincProduto(produto);
                                    }
                                }

                            }
                            // The queued batch is replaced with a new list only inside the success
                            // branch.
                            listProdutos = new List<ExpandoObject>();
                        }
                    }
                }

                result.Sucesso = result.QuantidadeRegistros == result.TotalAtualizados;
                // Records the store refused stay pending, so a page with none updated ends the paging.
                result.ExisteProximaPagina = result.TotalAtualizados > 0;
                return result;
            }
            catch (Exception ex)
            {
                // Any exception, including the one CadastrarProduto raises on an empty reply,
                // abandons the page: the returned result carries only the error text, not the
                // counts gathered so far.
                return new ResultIntegracaoCommercePlus
                {
                    MensagemRetorno = "Erro ao sincronizar Produtos: " + ex.Message
                };
            }
        }


        /// <summary>
        /// Sends stock for one page of records read with GetLayoutProdutos(1). Records with no
        /// RefProdutoSite cannot be matched on the site, so they are logged and have their stock
        /// flag cleared without being sent. The rest go out in batches of up to 50 through
        /// AtualizarEstoque.
        /// </summary>
        public async Task<ResultIntegracaoCommercePlus> SincronizarEstoque()
        {
            var result = new ResultIntegracaoCommercePlus { ExisteProximaPagina = false, MensagemRetorno = string.Empty };
            try
            {
                var produtosIxvinia = _produtoRepository.GetLayoutProdutos(1).Result;
                if (produtosIxvinia != null)
                {
                    if (produtosIxvinia?.Count > 0)
                    {
                        result.QuantidadeRegistros = produtosIxvinia.Count;
                    }
                }

                dynamic listProdutos = new List<ExpandoObject>();
                foreach (var produtoIxvinia in produtosIxvinia)
                {
                    var request = new RetornosApiIxvinia();
                    if (string.IsNullOrEmpty(produtoIxvinia.RefProdutoSite))
                    {
                        //SALVAR LOG E ATUALIZAR SINCESTOQUE = 0
                        var logIntegracaoCommercePlus = new LogIntegracaoCommercePlus
                        {
                            DataHora = DateTime.Now,
                            TipoIntegracao = "EstoqueProduto",
                            IdRegistroCommercePlus = string.Empty,
                            IdRegistroIxvinia = produtoIxvinia.Codigo.ToString(),
                            Mensagem = "Produto não teve o estoque atualizado porque Anúncio não tem Id do Site"
                        };
                        // These skipped records are not added to TotalAtualizados, so a single one
                        // of them in the page makes Sucesso false even though its flag is cleared.
                        _logIntegracaoCommercePlusRepository.Salvar(logIntegracaoCommercePlus);
                        _produtoRepository.AtualizarSincEstoqueProduto(produtoIxvinia);
                    }
                    else
                    {
                        //ATUALIZAR ESTOQUE
                        listProdutos.Add(MontarJsonEstoqueProduto(produtoIxvinia));
                        // A stock batch is sent at 50 entries or once it holds as many entries as
                        // the records read that have a site reference. With 20 such records, one
                        // batch of 20 goes out when the 20th is added.
                        if (listProdutos.Count < 50 && listProdutos.Count < produtosIxvinia.Count(x => !string.IsNullOrEmpty(x.RefProdutoSite)))
                            continue;

                        // The log row takes the Codigo of the record whose addition triggered the
                        // send, which is the last entry of the batch.
                        request = await AtualizarEstoque(JsonConvert.SerializeObject(listProdutos), produtoIxvinia.Codigo);

                        if (request.Sucesso)
                        {
                            // Same as the price path: each sku in the sent batch is parsed back,
                            // and its record's stock flag is cleared and counted.
                            foreach (var itemLote in listProdutos)
                            {
                                if (int.TryParse(itemLote.sku.ToString(), out int codigo))
                                {
                                    var produto = produtosIxvinia.Find(x => x.Codigo == codigo);
                                    if (produto != null)
                                    {
                                        result.TotalAtualizados++;
                                        _produtoRepository.AtualizarSincEstoqueProduto(produto);
                                    }
                                }

                            }
                        }
                        else
                        {
                            // A refused batch adds the store's messages to MensagemRetorno; its
                            // records keep their pending flag.
                            foreach (var mensagem in request.Mensagens)
                            {
                                if (string.IsNullOrEmpty(result.MensagemRetorno))
                                    result.MensagemRetorno = mensagem;
                                else
                                    result.MensagemRetorno += $" - {mensagem}";
                            }
                        }
                        // Unlike the price path, the batch is cleared whether or not the send
                        // succeeded, so the next record starts a new batch.
                        listProdutos = new List<ExpandoObject>();
                    }
                }

                result.Sucesso = result.QuantidadeRegistros == result.TotalAtualizados;
                // Records the store refused stay pending, so a page with none updated ends the paging.
                result.ExisteProximaPagina = result.TotalAtualizados > 0;
                return result;
            }
            catch (Exception ex)
            {
                // Errors from AtualizarEstoque arrive already prefixed, so the text reads "Erro ao
                // sincronizar Estoque: Erro ao atualizar estoque: " followed by the first
                // exception's message.
                return new ResultIntegracaoCommercePlus
                {
                    MensagemRetorno = "Erro ao sincronizar Estoque: " + ex.Message
                };
            }
        }

        /// <summary>
        /// PUTs a serialized array of price entries to /precos and logs the reply with empty record
        /// ids, since one row covers the whole batch. A null reply is returned as is, without a log
        /// row.
        /// </summary>
        private async Task<RetornosApiIxvinia> AtualizarPreco(string postString)
        {
            try
            {
                var url = _configCommercePlus.UrlApiCommercePlus + "/precos";
                var retorno = await _utilService.PutAsync(url, postString, "PrecoProduto");
                var logIntegracaoCommercePlus = new LogIntegracaoCommercePlus
                {
                    DataHora = DateTime.Now,
                    TipoIntegracao = "PrecoProduto",
                    IdRegistroCommercePlus = string.Empty,
                    IdRegistroIxvinia = string.Empty
                };

                if (retorno != null)
                {
                    // All messages from the reply are joined with " - " into a single log text.
                    foreach (var mensagem in retorno.Mensagens)
                    {
                        if (string.IsNullOrEmpty(logIntegracaoCommercePlus.Mensagem))
                            logIntegracaoCommercePlus.Mensagem = mensagem;
                        else
                            logIntegracaoCommercePlus.Mensagem += $" - {mensagem}";
                    }

                    // The log row is written whether or not the store reports success; a reply
                    // without messages is logged as empty.
                    if (retorno.Mensagens.Count == 0)
                        logIntegracaoCommercePlus.Mensagem = "Retorno de atualização de preço vazio";
                    _logIntegracaoCommercePlusRepository.Salvar(logIntegracaoCommercePlus);
                }

                return retorno;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// PUTs the full product JSON to /produtos and logs the reply keyed by Codigo and the
        /// stored RefProdutoSite text. Unlike the price and stock wrappers, a null reply is still
        /// logged, with a fixed message, and then returned.
        /// </summary>
        private async Task<RetornosApiIxvinia> AtualizarProduto(Produto produtoIxvinia)
        {
            try
            {
                var json = MontarJsonProduto(produtoIxvinia);
                var url = _configCommercePlus.UrlApiCommercePlus + "/produtos";
                var retorno = await _utilService.PutAsync(url, json, "Produtos");
                var logIntegracaoCommercePlus = new LogIntegracaoCommercePlus
                {
                    DataHora = DateTime.Now,
                    TipoIntegracao = "Produto",
                    IdRegistroCommercePlus = produtoIxvinia.RefProdutoSite,
                    IdRegistroIxvinia = produtoIxvinia.Codigo.ToString()
                };
                if (retorno != null)
                {
                    foreach (var mensagem in retorno.Mensagens)
                    {
                        if (string.IsNullOrEmpty(logIntegracaoCommercePlus.Mensagem))
                            logIntegracaoCommercePlus.Mensagem = mensagem;
                        else
                            logIntegracaoCommercePlus.Mensagem += $" - {mensagem}";
                    }
                }
                else
                    logIntegracaoCommercePlus.Mensagem = "Retorno de atualização de produto vazio";

                _logIntegracaoCommercePlusRepository.Salvar(logIntegracaoCommercePlus);
                return retorno;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// POSTs the full product JSON to /produtos to register it on the site. A successful
        /// reply's IdSite is stored back into RefProdutoSite, which routes the record to price
        /// updates on later runs instead of another insert.
        /// </summary>
        private async Task<RetornosApiIxvinia> CadastrarProduto(Produto produtoIxvinia)
        {
            try
            {
                var json = MontarJsonProduto(produtoIxvinia);
                var url = _configCommercePlus.UrlApiCommercePlus + "/produtos";
                var retorno = await _utilService.PostAsync(url, json, "Produtos");
                var logIntegracaoCommercePlus = new LogIntegracaoCommercePlus
                {
                    DataHora = DateTime.Now,
                    TipoIntegracao = "Produto",
                    IdRegistroCommercePlus = string.Empty,
                    IdRegistroIxvinia = produtoIxvinia.Codigo.ToString()
                };

                if (retorno != null)
                {
                    foreach (var mensagem in retorno.Mensagens)
                    {
                        if (string.IsNullOrEmpty(logIntegracaoCommercePlus.Mensagem))
                            logIntegracaoCommercePlus.Mensagem = mensagem;
                        else
                            logIntegracaoCommercePlus.Mensagem += $" - {mensagem}";
                    }

                    //SE SUCESSO, SALVA IDSITE
                    if (retorno.Sucesso)
                    {
                        // Built by concatenation, so an IdSite of 123 gives { "ProductId": 123 },
                        // the shape SincronizarProdutos parses.
                        produtoIxvinia.RefProdutoSite = "{ \"ProductId\": " + retorno.IdSite + " }";
                        // Runs before the log row is saved, so a failure while logging does not
                        // undo the stored site id.
                        _produtoRepository.AtualizarAnuncio(produtoIxvinia);
                    }

                    _logIntegracaoCommercePlusRepository.Salvar(logIntegracaoCommercePlus);

                    return retorno;
                }
                else
                {
                    logIntegracaoCommercePlus.Mensagem = "Retorno do cadastro do produto vazio!";
                    _logIntegracaoCommercePlusRepository.Salvar(logIntegracaoCommercePlus);
                    // A null reply is logged and then raised, which ends the whole
                    // SincronizarProdutos page through its catch.
                    throw new Exception(logIntegracaoCommercePlus.Mensagem);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// PUTs a serialized batch of stock entries to /estoques; codProduto only fills the log
        /// row's local id.
        /// </summary>
        private async Task<RetornosApiIxvinia> AtualizarEstoque(string postString, int codProduto)
        {
            try
            {
                var url = _configCommercePlus.UrlApiCommercePlus + "/estoques";
                var retorno = await _utilService.PutAsync(url, postString, "EstoqueProduto");

                var logIntegracaoCommercePlus = new LogIntegracaoCommercePlus
                {
                    DataHora = DateTime.Now,
                    TipoIntegracao = "EstoqueProduto",
                    IdRegistroCommercePlus = string.Empty,
                    IdRegistroIxvinia = codProduto.ToString(),
                };

                if (retorno != null)
                {
                    foreach (var mensagem in retorno.Mensagens)
                    {
                        if (string.IsNullOrEmpty(logIntegracaoCommercePlus.Mensagem))
                            logIntegracaoCommercePlus.Mensagem = mensagem;
                        else
                            logIntegracaoCommercePlus.Mensagem += $" - {mensagem}";
                    }

                    // Same logging rule as for prices: a row is saved for every batch sent.
                    if (retorno.Mensagens.Count == 0)
                        logIntegracaoCommercePlus.Mensagem = "Retorno de atualização estoque vazio!";
                    _logIntegracaoCommercePlusRepository.Salvar(logIntegracaoCommercePlus);
                }

                return retorno;
            }
            catch (Exception ex)
            {
                // Wraps any failure, including a failed log save, in a new exception that carries
                // only the message text.
                throw new Exception("Erro ao atualizar estoque: " + ex.Message);
            }
        }

        /// <summary>
        /// Builds the full product document for the register and update calls. Numbers are
        /// formatted with the invariant culture, so the decimal separator is a dot on any server
        /// locale: a PrecoVenda of 12.5 becomes "12.50" and an Altura of 10.4 becomes "10".
        /// </summary>
        private string MontarJsonProduto(Produto produtoIxvinia)
        {
            dynamic produto = new ExpandoObject();
            // Stock is clamped at zero after CalcularEstoque, so a negative quantity is sent as 0.
            var estoque = CalcularEstoque(produtoIxvinia.QuantEstoque);
            if (estoque < 0)
                estoque = 0;

            produto.sku = produtoIxvinia.Codigo.ToString();
            produto.nome = produtoIxvinia.Descricao;
            produto.marca = produtoIxvinia.NomeDaMarca;
            produto.preco = produtoIxvinia.PrecoVenda?.ToString("0.00", CultureInfo.InvariantCulture);
            produto.precopromo = produtoIxvinia.PrecoPromocao?.ToString("0.00", CultureInfo.InvariantCulture);
            produto.estoque = estoque;
            produto.descricao = produtoIxvinia.DescricaoDetalhada;
            produto.peso = produtoIxvinia.Peso?.ToString("0.00",CultureInfo.InvariantCulture);
            produto.altura = produtoIxvinia.Altura?.ToString("0",CultureInfo.InvariantCulture);
            produto.largura = produtoIxvinia.Largura?.ToString("0",CultureInfo.InvariantCulture);
            produto.comprimento = produtoIxvinia.Comprimento?.ToString("0",CultureInfo.InvariantCulture);
            produto.fretegratis = 2;
            produto.codigoagrupadorvariacao = string.Empty;
            produto.descricaovariacao = string.Empty;
            produto.servico = 0;
            produto.aluguel = 0;
            produto.tementrega = 1;
            produto.ncm = produtoIxvinia.NCM;
            produto.ean = produtoIxvinia.CodigoBarras;
            produto.gtin = string.Empty;
            produto.nbm = string.Empty;
            produto.mpn = produtoIxvinia.NumFabricante;

            // The fotos key is added only when there is at least one image URL, so products
            // without images leave it out of the JSON rather than sending an empty array.
            if (produtoIxvinia.UrlsImagem != null && produtoIxvinia.UrlsImagem.Count > 0)
            {
                var fotosList = new List<Foto>();
                foreach (var item in produtoIxvinia.UrlsImagem)
                {
                    var foto = new Foto { url = item };
                    fotosList.Add(foto);
                }
                produto.fotos = fotosList.ToArray();
            }

            if (!string.IsNullOrEmpty(produtoIxvinia.Categorias))
            {
                // Categories are stored as one ';'-separated string: "A;B" becomes two entries,
                // and "A;;B" three, one of them empty, because Split keeps empty segments.
                string[] categoriasArray = produtoIxvinia.Categorias.Split(';');
                if (categoriasArray?.Length > 0)
                {
                    var categorizacaoList = new List<Categorizacao>();
                    foreach (var item in categoriasArray)
                    {
                        var categorizacao = new Categorizacao { categoria = item };
                        categorizacaoList.Add(categorizacao);
                    }
                    produto.categorizacao = categorizacaoList.ToArray();
                }
            }

            produto.garantia = produtoIxvinia.Garantia;
            produto.importado = 0;
            produto.liberado = 1;
            produto.lancamento = 0;

            return JsonConvert.SerializeObject(produto);
        }

        /// <summary>
        /// Returns an ExpandoObject rather than JSON, so SincronizarEstoque can batch entries and
        /// read sku back dynamically after the send. The quantity goes through the same
        /// CalcularEstoque call and zero clamp as the full product.
        /// </summary>
        private ExpandoObject MontarJsonEstoqueProduto(Produto produtoIxvinia)
        {
            dynamic estoqueProduto = new ExpandoObject();
            var estoque = CalcularEstoque(produtoIxvinia.QuantEstoque);
            if (estoque < 0)
                estoque = 0;

            estoqueProduto.sku = produtoIxvinia.Codigo.ToString();
            estoqueProduto.quantity = estoque;
            return estoqueProduto;
        }

        /// <summary>
        /// Price entry for the /precos batch; a null PrecoVenda or PrecoPromocao leaves the key
        /// present with a null value.
        /// </summary>
        private ExpandoObject MontarJsonPrecos(Produto produtoIxvinia)
        {
            dynamic precoCommercePlus = new ExpandoObject();

            precoCommercePlus.sku = produtoIxvinia.Codigo.ToString();
            precoCommercePlus.preco = produtoIxvinia.PrecoVenda?.ToString("0.00", CultureInfo.InvariantCulture);
            precoCommercePlus.precopromo = produtoIxvinia.PrecoPromocao?.ToString("0.00", CultureInfo.InvariantCulture);
            return precoCommercePlus;
        }

        /// <summary>
        /// Scales the stock by PercentualEnvioEstoque when both are positive, then zeroes any
        /// result below EstoqueMinimoEnvio when a minimum is set. With 40 units, 50 percent and a
        /// minimum of 25, 40 becomes 20 and then 0; with no minimum the 20 is sent. Zero or
        /// negative stock skips the scaling and becomes 0 when a minimum is set.
        /// </summary>
        private int CalcularEstoque(int estoqueAtual)
        {
            var estoqueCalculado = estoqueAtual;
            if (_configCommercePlus.PercentualEnvioEstoque > 0 && estoqueAtual > 0)
                estoqueCalculado = Convert.ToInt32(Math.Round(estoqueAtual * _configCommercePlus.PercentualEnvioEstoque / 100, 0));

            if (_configCommercePlus.EstoqueMinimoEnvio > 0 && estoqueCalculado < _configCommercePlus.EstoqueMinimoEnvio)
                estoqueCalculado = 0;

            return estoqueCalculado;
        }

        /// <summary>
        /// Lowercase property names give the url and categoria keys in the serialized JSON.
        /// </summary>
        private class Foto
        {
            public string url { get; set; }
        }
        private class Categorizacao
        {
            public string categoria { get; set; }
        }
    }
}
