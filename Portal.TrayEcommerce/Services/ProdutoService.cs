/*
 * Lists the store's products page by page, and pushes local catalogue products to the store.
 * Pushing a product creates or replaces it from a hand-built JSON body, posts its image URLs, and
 * sends price, cost and stock back for store products whose reference holds a local product id.
 * MontarJsonProduto writes the local IdProduto as the store "reference", which
 * ChecarAtualizacaoOrigemTray later parses to find the local product, compare values and call
 * AtualizarProdutoOrigemTray. Each store call first takes query parameters from
 * Utils.ChecarValidadeChaveAcesso and joins them with '&'. The update, create and image methods
 * turn exceptions into RetornosApiIXVINIA results (500 for web errors, 900 otherwise), while the
 * two list readers rethrow.
 */
using IntegracaoB2B.Common.Models.PortalTrayEcommerce;
using Portal.TrayEcommerce.Helpers;
using Portal.TrayEcommerce.Models;
using Portal.TrayEcommerce.Models.ClassesTray;
using Portal.TrayEcommerce.Models.ErpWeb;
using Portal.TrayEcommerce.Repository.ErpWeb;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Web;

namespace Portal.TrayEcommerce.Services;

/// <summary>
/// Moves products between the local catalogue and the store API. It logs each skipped or failed
/// item through IIntegracaoTrayRepository and reports outcomes as RetornosApiIXVINIA status codes.
/// </summary>
public class ProdutoService : IProdutoService
{
    private readonly IConfigTrayEcommerce _configTrayEcommerce;
    private readonly IUtilService _utilService;
    private readonly IChaveAcessoService _chaveAcessoService;
    private readonly IProdutoRepository _produtoRepository;
    private readonly IIntegracaoTrayRepository _integracaoTrayRepository;

    public ProdutoService(
        IConfigTrayEcommerce configTrayEcommerce,
        IUtilService utilService,
        IChaveAcessoService chaveAcessoService,
        IProdutoRepository produtoRepository,
        IIntegracaoTrayRepository integracaoTrayRepository
    )
    {
        _configTrayEcommerce = configTrayEcommerce;
        _utilService = utilService;
        _chaveAcessoService = chaveAcessoService;
        _produtoRepository = produtoRepository;
        _integracaoTrayRepository = integracaoTrayRepository;
    }

    /// <summary>
    /// Reads one page of store products and flattens it into a list of ProductObj. There is no
    /// await, so the blocking HTTP read in BuscarProdutosTray finishes before the task is returned.
    /// </summary>
    public async Task<List<ProductObj>> GetListaProdutos(int pagina)
    {
        var produtosRetorno = new List<ProductObj>();
        try
        {
            // Throws on request or parse failure; that exception is caught below.
            var productsTray = BuscarProdutosTray(pagina);

            AdicionarProdutosRetorTrayParaListaApi(productsTray, ref produtosRetorno);

            return produtosRetorno;
        }
        catch (Exception ex)
        {
            // Callers receive a plain Exception carrying only the message, not the original
            // exception type or stack trace.
            throw new Exception(ex.Message);
        }
    }

    /// <summary>
    /// Loads the local product layouts, rethrowing any failure as a plain Exception with the same
    /// message.
    /// </summary>
    public async Task<List<Produto>> GetListaProdutosIxvinia()
    {
        try
        {
            return await _produtoRepository.GetLayoutProdutos();
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }

    public async Task<RetornosApiIXVINIA> AtualizarProdutoOrigemTray(
        Produto produtoIxvinia,
        ProductObj produtoTray
    )
    {
        try
        {
            #region Dados Para Request

            // Credential parameters come from the access-key service and are appended to the URL
            // as the query string.
            var queryParameters = Utils.ChecarValidadeChaveAcesso(_chaveAcessoService);

            var queryString = string.Join("&", queryParameters.ToArray());

            // The store product id is trimmed so stray spaces from the listing don't end up in the
            // path.
            var strUrlRequest =
                $"{_configTrayEcommerce.UrlApiTray}/products/{produtoTray.id.Trim()}?{queryString}";

            // Converts the cost to a dot-decimal string. Under a culture with dot grouping and
            // comma decimals, 1234.5 formats as "1.234,50", loses the dots to give "1234,50", then
            // becomes "1234.50". A null cost yields null, which the interpolation below writes as
            // an empty string.
            var custoLiquido =
                produtoIxvinia.CustoLiquido?.ToString("N2").Replace(".", "").Replace(',', '.') ?? null;
            var estoqueAtualizado =
                produtoIxvinia.QuantEstoque.GetValueOrDefault(0).ToString() ?? null;

            var jsonBuilder = new StringBuilder();

            jsonBuilder.Append("{ \"Product\": {");
            // Price and cost are sent together, and only when a sale price is configured.
            if (_configTrayEcommerce.PrecoVendaSelecionado != null)
            {
                var precoAtualizado =
                    produtoIxvinia.PrecoVendaAtualizado
                        ?.ToString("N2")
                        .Replace(".", "")
                        .Replace(",", ".") ?? null;

                jsonBuilder.Append($"\"price\": \"{precoAtualizado}\",");
                jsonBuilder.Append($"\"cost_price\": \"{custoLiquido}\", ");
            }

            // Stock is written as a bare number with no trailing comma, so it must stay the last
            // field before the closing braces.
            if (!_configTrayEcommerce.NaoEnviarEstoque)
            {
                jsonBuilder.Append($"\"stock\": {estoqueAtualizado}");
            }
            // Closes both the "Product" object and the outer object.
            jsonBuilder.Append(" } } ");

            #endregion
            return await _utilService.PutAsync(
                strUrlRequest,
                jsonBuilder.ToString(),
                "Produto"
            );
        }
        catch (WebException webEx)
        {
            // A web error with a response body is turned into text by Utils.TratarWebException;
            // without a response only the exception message is kept. Both cases report 500.
            var retornosApiIXVINIA = new RetornosApiIXVINIA();
            if (webEx.Response != null)
            {
                retornosApiIXVINIA.Status = (int)HttpStatusCode.InternalServerError;
                retornosApiIXVINIA.Mensagens.Add(Utils.TratarWebException(webEx));
            }
            else
            {
                retornosApiIXVINIA.Status = (int)HttpStatusCode.InternalServerError;
                retornosApiIXVINIA.Mensagens.Add(webEx.Message);
            }

            return retornosApiIXVINIA;
        }
        catch (Exception ex)
        {
            // Status 900 marks any non-web failure, such as a formatting error or a null store id.
            return new RetornosApiIXVINIA { Status = 900, Mensagens = { ex.Message } };
        }
    }

    /// <summary>
    /// Decides whether a store product needs its price, cost and stock refreshed from the local
    /// catalogue. Every skip is logged and returned as 200 OK with a message, so callers can carry
    /// on with the next item.
    /// </summary>
    public async Task<RetornosApiIXVINIA> ChecarAtualizacaoOrigemTray(ProductObj produtoTray)
    {
        var retorno = new RetornosApiIXVINIA();

        // Store products without a reference cannot be matched to a local product.
        if (string.IsNullOrEmpty(produtoTray.reference))
        {
            var integracaoTray = new IntegracaoTray
            {
                DataHora = DateTime.Now,
                TipoIntegracao = "Produto",
                IdRegistroTray = produtoTray.id,
                IdRegistroIxvinia = string.Empty,
                Mensagem = "ItemTray: " + produtoTray.id + " não possui referência preenchida"
            };

            _integracaoTrayRepository.Salvar(integracaoTray);

            // A skip is still reported as 200, so callers won't treat it as a failure of the store
            // call.
            retorno.Status = (int)HttpStatusCode.OK;
            retorno.Mensagens.Add(integracaoTray.Mensagem);
            return retorno;
        }

        int idProdutoIxvinia;

        // A failed parse leaves 0, which the check below treats the same as zero or negative
        // references, e.g. "ABC" or "-3".
        Int32.TryParse(produtoTray.reference, out idProdutoIxvinia);

        if (idProdutoIxvinia <= 0)
        {
            var integracaoTray = new IntegracaoTray
            {
                DataHora = DateTime.Now,
                TipoIntegracao = "Produto",
                IdRegistroTray = produtoTray.id,
                IdRegistroIxvinia = string.Empty,
                Mensagem =
                    $"ItemTray: {produtoTray.id} referência '{produtoTray.reference}' informada fora do padrão"
            };

            _integracaoTrayRepository.Salvar(integracaoTray);

            retorno.Status = (int)HttpStatusCode.OK;
            retorno.Mensagens.Add(integracaoTray.Mensagem);
            return retorno;
        }

        // The lookup uses the parsed id; the result is then checked for both absence and an id
        // mismatch.
        var produtoIxvinia = _produtoRepository.GetLayoutProduto(idProdutoIxvinia);

        if (produtoIxvinia == null || produtoIxvinia.IdProduto != idProdutoIxvinia)
        {
            var integracaoTray = new IntegracaoTray
            {
                DataHora = DateTime.Now,
                TipoIntegracao = "Produto",
                IdRegistroTray = produtoTray.id,
                IdRegistroIxvinia = string.Empty
            };

            if (produtoIxvinia == null)
            {
                integracaoTray.Mensagem =
                    $"ItemTray: {produtoTray.id} referência: '{produtoTray.reference}' não foi encontrado no Ixvinia";
            }

            // Only one of these two messages can apply, because the enclosing condition has
            // already established that one of the two cases holds.
            if (produtoIxvinia != null && produtoIxvinia.IdProduto != idProdutoIxvinia)
            {
                integracaoTray.Mensagem =
                    $"ItemTray: {produtoTray.id} referência: '{produtoTray.reference}' Localizou produto Ixvinia Diferente '{produtoIxvinia.IdProduto}'";
            }

            _integracaoTrayRepository.Salvar(integracaoTray);

            retorno.Status = (int)HttpStatusCode.OK;
            retorno.Mensagens.Add(integracaoTray.Mensagem);
            return retorno;
        }

        decimal precoTray,
            custoTray;
        int estoqueTray;

        // Store values arrive as dot-decimal strings; the dot is swapped for a comma before
        // parsing, so "19.90" parses as 19.90 under a comma-decimal culture. Unparsable text
        // leaves 0, which always differs from a non-zero local value and so triggers an update.
        decimal.TryParse(produtoTray.price.Replace('.', ','), out precoTray);
        decimal.TryParse(produtoTray.cost_price.Replace('.', ','), out custoTray);
        // Stock text with a fraction such as "5.0" becomes "5,0", which int.TryParse rejects,
        // leaving 0.
        int.TryParse(produtoTray.stock.Replace('.', ','), out estoqueTray);

        // An update is sent only when a sale price is configured, stock sending is enabled, and at
        // least one value differs. For example, store price 10.00 against local 12.00 triggers an
        // update even when cost and stock match.
        if (
            _configTrayEcommerce.PrecoVendaSelecionado != null
            && !_configTrayEcommerce.NaoEnviarEstoque
            && (precoTray != produtoIxvinia.PrecoVendaAtualizado || custoTray != produtoIxvinia.CustoLiquido ||
                estoqueTray != produtoIxvinia.QuantEstoque.GetValueOrDefault(0))
        )
        {
            retorno = await AtualizarProdutoOrigemTray(produtoIxvinia, produtoTray);

            // Sucesso is read from whatever PutAsync or the catch blocks in
            // AtualizarProdutoOrigemTray returned.
            if (retorno.Sucesso)
            {
                var integracaoTray = new IntegracaoTray
                {
                    DataHora = DateTime.Now,
                    TipoIntegracao = "Produto",
                    IdRegistroTray = produtoTray.id,
                    IdRegistroIxvinia = Convert.ToInt32(produtoIxvinia.IdProduto).ToString(),
                    Mensagem =
                        $"ItemTray: {produtoTray.id} referência: '{produtoTray.reference}' atualizado com sucesso!"
                };

                _integracaoTrayRepository.Salvar(integracaoTray);
            }
            else
            {
                // A refused update is logged with the store's messages, like the skips above.
                var integracaoTray = new IntegracaoTray
                {
                    DataHora = DateTime.Now,
                    TipoIntegracao = "Produto",
                    IdRegistroTray = produtoTray.id,
                    IdRegistroIxvinia = Convert.ToInt32(produtoIxvinia.IdProduto).ToString(),
                    Mensagem =
                        $"ItemTray: {produtoTray.id} referência: '{produtoTray.reference}' não foi atualizado: {string.Join(" - ", retorno.Mensagens)}"
                };

                _integracaoTrayRepository.Salvar(integracaoTray);
            }

            return retorno;
        }

        // 110 marks a product whose store values already match, or whose configuration rules out
        // updates.
        retorno.Status = 110;
        retorno.Mensagens.Add($"ItemTray: {produtoTray.id} referência '{produtoTray.reference}' não precisou ser atualizado");

        return retorno;
    }

    /// <summary>
    /// Creates or replaces the product in the store from MontarJsonProduto's body. Only a failed
    /// call is logged; the store's result is returned unchanged in either case.
    /// </summary>
    public async Task<RetornosApiIXVINIA> ProcessarProdutoIxvinia(Produto produtoIxvinia)
    {
        try
        {
            // The body is built before the URL, so a product with no store id gets category_id in
            // its JSON.
            var jsonProduto = MontarJsonProduto(produtoIxvinia);

            #region Dados Para Request

            var queryParameters = Utils.ChecarValidadeChaveAcesso(_chaveAcessoService);

            var queryString = string.Join("&", queryParameters.ToArray());

            var strUrlRequest = _configTrayEcommerce.UrlApiTray + "/products";
            RetornosApiIXVINIA apiRetornos;
            // A product that already has a store id is replaced with PUT on /products/{id}; one
            // without is created with POST on /products.
            if (!string.IsNullOrEmpty(produtoIxvinia.RefSiteIntegracao))
            {
                strUrlRequest =
                    strUrlRequest + "/" + produtoIxvinia.RefSiteIntegracao + "?" + queryString;

                apiRetornos = await _utilService.PutAsync(
                    strUrlRequest,
                    jsonProduto,
                    "Produto"
                );
            }
            else
            {
                strUrlRequest = strUrlRequest + "?" + queryString;

                apiRetornos = await _utilService.PostAsync(
                    strUrlRequest,
                    jsonProduto,
                    "Produto"
                );
            }

            // A null result is returned without logging; only an explicit failure is recorded.
            if (apiRetornos != null && !apiRetornos.Sucesso)
            {
                var integracaoTray = new IntegracaoTray
                {
                    DataHora = DateTime.Now,
                    TipoIntegracao = "Produto",
                    IdRegistroTray = !string.IsNullOrEmpty(produtoIxvinia.RefSiteIntegracao)
                        ? produtoIxvinia.RefSiteIntegracao
                        : string.Empty,
                    IdRegistroIxvinia = produtoIxvinia.IdProduto.ToString()
                };

                // Joins all store messages into one log text separated by " - ", e.g. "A - B - C".
                foreach (var itemMsg in apiRetornos.Mensagens)
                {
                    if (string.IsNullOrEmpty(integracaoTray.Mensagem))
                    {
                        integracaoTray.Mensagem = itemMsg;
                        continue;
                    }

                    integracaoTray.Mensagem = integracaoTray.Mensagem + " - " + itemMsg;
                }

                _integracaoTrayRepository.Salvar(integracaoTray);
            }

            return apiRetornos;

            #endregion
        }
        catch (WebException webEx)
        {
            var retornosApiIXVINIA = new RetornosApiIXVINIA { Sucesso = false };
            if (webEx.Response != null)
            {
                retornosApiIXVINIA.Status = (int)HttpStatusCode.InternalServerError;
                retornosApiIXVINIA.Mensagens.Add(Utils.TratarWebException(webEx));
            }
            else
            {
                retornosApiIXVINIA.Status = (int)HttpStatusCode.InternalServerError;
                retornosApiIXVINIA.Mensagens.Add(webEx.Message);
            }

            return retornosApiIXVINIA;
        }
        catch (Exception ex)
        {
            return new RetornosApiIXVINIA
            {
                Sucesso = false,
                Status = 900,
                Mensagens = { ex.Message }
            };
        }
    }

    /// <summary>
    /// Posts up to two image URLs for a product already in the store, addressed by its store id. A
    /// failed post is logged under the "ImagensProduto" type.
    /// </summary>
    public async Task<RetornosApiIXVINIA> ProcessarImagensProduto(Produto produtoIxvinia)
    {
        try
        {

            #region Dados Para Request

            var queryParameters = Utils.ChecarValidadeChaveAcesso(_chaveAcessoService);

            var queryString = string.Join("&", queryParameters.ToArray());

            var strUrlRequest =
                $"{_configTrayEcommerce.UrlApiTray}/products/{produtoIxvinia.RefSiteIntegracao}/images?{queryString}";

            var jsonBuilder = new StringBuilder();
            RetornosApiIXVINIA apiRetornos;

            // Images are numbered by how many URLs are present, not by which field they came from.
            // If only UrlImagem2 is set, it is sent as picture_source_1.
            jsonBuilder.Append("{\"Images\": {");
            var campos = string.Empty;
            var indice = 0;
            if (!string.IsNullOrEmpty(produtoIxvinia.UrlImagem))
            {
                indice += 1;
                // A comma separator is added only between entries, so one image gives a single
                // field and two give a comma-separated pair.
                if (!string.IsNullOrEmpty(campos)) campos += ", ";
                campos += $"\"picture_source_{indice}\": \"{produtoIxvinia.UrlImagem}\"";
            }

            if (!string.IsNullOrEmpty(produtoIxvinia.UrlImagem2))
            {
                indice += 1;
                if (!string.IsNullOrEmpty(campos)) campos += ", ";
                campos += $"\"picture_source_{indice}\": \"{produtoIxvinia.UrlImagem2}\"";
            }

            jsonBuilder.Append(campos);

            // With neither URL set, the body posted is an empty "Images" object.
            jsonBuilder.Append(" } } ");

            apiRetornos = await _utilService.PostAsync(
                strUrlRequest,
                jsonBuilder.ToString(),
                "Imagens"
            );


            // As in ProcessarProdutoIxvinia, a null result is returned without logging.
            if (apiRetornos != null && !apiRetornos.Sucesso)
            {
                var integracaoTray = new IntegracaoTray
                {
                    DataHora = DateTime.Now,
                    TipoIntegracao = "ImagensProduto",
                    IdRegistroTray = produtoIxvinia.RefSiteIntegracao,
                    IdRegistroIxvinia = produtoIxvinia.IdProduto.ToString()
                };

                // Messages are joined with " - " in the same way as in the product log.
                foreach (var itemMsg in apiRetornos.Mensagens)
                {
                    if (string.IsNullOrEmpty(integracaoTray.Mensagem))
                    {
                        integracaoTray.Mensagem = itemMsg;
                        continue;
                    }

                    integracaoTray.Mensagem = integracaoTray.Mensagem + " - " + itemMsg;
                }

                _integracaoTrayRepository.Salvar(integracaoTray);
            }

            return apiRetornos;

            #endregion
        }
        catch (WebException webEx)
        {
            var retornosApiIXVINIA = new RetornosApiIXVINIA { Sucesso = false };
            if (webEx.Response != null)
            {
                retornosApiIXVINIA.Status = (int)HttpStatusCode.InternalServerError;
                retornosApiIXVINIA.Mensagens.Add(Utils.TratarWebException(webEx));
            }
            else
            {
                retornosApiIXVINIA.Status = (int)HttpStatusCode.InternalServerError;
                retornosApiIXVINIA.Mensagens.Add(webEx.Message);
            }

            return retornosApiIXVINIA;
        }
        catch (Exception ex)
        {
            return new RetornosApiIXVINIA
            {
                Sucesso = false,
                Status = 900,
                Mensagens = { ex.Message }
            };
        }
    }

    /// <summary>
    /// Stores the product's store id back on its local listing record through the repository and
    /// returns whether the repository reported success. Exceptions are logged and reported as false
    /// rather than rethrown.
    /// </summary>
    public bool SetarIdSiteProduto(Produto produtoIxvinia)
    {
        try
        {
            if (!_produtoRepository.AtualizarProdutoAnuncio(produtoIxvinia))
            {
                return false;
            }

            return true;
        }
        catch (Exception ex)
        {
            #region Item Integração

            // The log's local id combines the product id and the listing id as
            // "IdProduto|IdProdutoAnuncio", e.g. "15|42".
            var integracaoTray = new IntegracaoTray
            {
                DataHora = DateTime.Now,
                TipoIntegracao = "Produto",
                IdRegistroTray = produtoIxvinia.RefSiteIntegracao,
                IdRegistroIxvinia = $"{produtoIxvinia.IdProduto}|{produtoIxvinia.IdProdutoAnuncio}",
                Mensagem = "Erro ao setar IdSite no ProdutoAnuncio: " + ex.Message
            };
            _integracaoTrayRepository.Salvar(integracaoTray);

            #endregion

            return false;
        }
    }

    #region Metodos Privados

    /// <summary>
    /// Builds the create/replace JSON body by string concatenation. Quotes are stripped from text
    /// fields, and backslashes and line breaks from the descriptions, before anything is embedded,
    /// and text is cut to fixed lengths. Boolean settings decide which optional fields are
    /// included.
    /// </summary>
    private string MontarJsonProduto(Produto produtoIxvinia)
    {
        var custoLiquido =
            produtoIxvinia.CustoLiquido?.ToString("N2").Replace(".", "").Replace(",", ".") ?? null;
        var estoque = produtoIxvinia.QuantEstoque.GetValueOrDefault(0).ToString();
        // Convert.ToInt32 rounds fractional measures to whole numbers, e.g. a weight of 2.7
        // becomes "3".
        var peso = Convert.ToInt32(produtoIxvinia.PesoBruto).ToString();
        var altura = Convert.ToInt32(produtoIxvinia.Altura).ToString();
        var largura = Convert.ToInt32(produtoIxvinia.Largura).ToString();
        var comprimento = Convert.ToInt32(produtoIxvinia.Comprimento).ToString();
        var disponibilidade = "1";
        var nomeProduto = Utils.RemoverAspas(produtoIxvinia.Descricao);

        #region Chars

        // The summary starts from the full, untruncated name, so it can keep text that the title
        // loses when cut.
        var resumoTitulo = nomeProduto;
        var descricaoDetalhada = Utils.RemoverQuebraDeLinha(
            Utils.RemoverBarraInvertida(Utils.RemoverAspas(produtoIxvinia.DescricaoDetalhada))
        );
        var descricaoMetaTag = Utils.RemoverQuebraDeLinha(
            Utils.RemoverBarraInvertida(Utils.RemoverAspas(produtoIxvinia.Complemento))
        );
        var urlImagemPrincipal = Utils.RemoverAspas(produtoIxvinia.UrlImagem);
        var urlImagemSecundaria = Utils.RemoverAspas(produtoIxvinia.UrlImagem2);
        var aplicacao = Utils.RemoverQuebraDeLinha(Utils.RemoverAspas(produtoIxvinia.Aplicacao));
        var categoriaPrincipal = _configTrayEcommerce.CategoriaPrincipal.ToString();

        #endregion

        #region Validação de Char

        //título 
        if (_configTrayEcommerce.TamanhoTitulo > 0)
        {
            // A positive configured title size takes precedence; otherwise the title is capped at
            // 200 characters. For example, with TamanhoTitulo 60, a 75-character name keeps its
            // first 60.
            if (nomeProduto.Length > _configTrayEcommerce.TamanhoTitulo)
            {
                nomeProduto = nomeProduto.Substring(
                    0,
                    _configTrayEcommerce.TamanhoTitulo
                );
            }
        }
        else
        {
            if (nomeProduto.Length > 200)
            {
                nomeProduto = nomeProduto.Substring(
                    0,
                    200
                );
            }
        }

        //resumo
        if (resumoTitulo.Length > 500)
        {
            // Summary limit is 500 characters.
            resumoTitulo = resumoTitulo.Substring(
                0,
                500
            );
        }


        if (!string.IsNullOrEmpty(descricaoDetalhada))
        {
            // Detailed description limit is 4800 characters; a null or empty value is skipped
            // here.
            if (descricaoDetalhada.Length > 4800)
            {
                descricaoDetalhada = descricaoDetalhada.Substring(
                    0,
                    4800
                );
            }
        }

        if (!string.IsNullOrEmpty(aplicacao))
        {
            // Aplicacao is limited to 256 characters.
            if (aplicacao.Length > 256)
            {
                aplicacao = aplicacao.Substring(
                    0,
                    256
                );
            }
        }

        // A zero gross weight is sent as 1000 instead of 0.
        if (produtoIxvinia.PesoBruto == 0)
        {
            peso = "1000";
        }

        #endregion

        #region Montagem do Json

        var jsonBuilder = new StringBuilder();
        jsonBuilder.Append("{ \"Product\": {");
        jsonBuilder.Append($"\"ean\": \"{produtoIxvinia.CodigoBarras}\", ");
        jsonBuilder.Append($"\"name\": \"{nomeProduto.Trim()}\", ");

        if (!_configTrayEcommerce.NaoEnviarDescricaoDetalhada)
        {
            jsonBuilder.Append($"\"description\": \"{descricaoDetalhada.Trim()}\", ");
        }

        jsonBuilder.Append($"\"description_small\": \"{resumoTitulo.Trim()}\", ");
        // Metatags are added only when the product has a complement. The "description" entry
        // always carries the literal text "meta description", and the complement goes into the
        // "title" entry.
        if (!string.IsNullOrEmpty(descricaoMetaTag))
        {
            jsonBuilder.Append("\"metatag\": [ ");
            jsonBuilder.Append("{");
            jsonBuilder.Append("\"type\": \"description\", ");
            jsonBuilder.Append("\"content\": \"meta description\"");
            jsonBuilder.Append("}, {");
            jsonBuilder.Append("\"type\": \"title\", ");
            jsonBuilder.Append($"\"content\": \"{descricaoMetaTag.Trim()}\" ");
            jsonBuilder.Append("}");
            jsonBuilder.Append(" ], ");
        }

        if (_configTrayEcommerce.PrecoVendaSelecionado != null)
        {
            // A price is sent only when a sale price is configured and the product's price is
            // positive; otherwise both price and cost go as "0.00". The price and cost use the
            // same dot-decimal conversion as AtualizarProdutoOrigemTray.
            if (produtoIxvinia.PrecoVendaAtualizado != null &&
                produtoIxvinia.PrecoVendaAtualizado > 0)
            {
                var precoAtualizado =
                    produtoIxvinia.PrecoVendaAtualizado
                        ?.ToString("N2")
                        .Replace(".", "")
                        .Replace(',', '.') ?? null;

                jsonBuilder.Append($"\"price\": \"{precoAtualizado}\",");
                jsonBuilder.Append($"\"cost_price\": \"{custoLiquido}\", ");
            }
            else
            {
                jsonBuilder.Append("\"price\": \"0.00\", ");
                jsonBuilder.Append("\"cost_price\": \"0.00\", ");
            }
        }
        else
        {
            jsonBuilder.Append("\"price\": \"0.00\", ");
            jsonBuilder.Append("\"cost_price\": \"0.00\", ");
        }

        jsonBuilder.Append($"\"brand\": \"{produtoIxvinia.NomeMarca}\", ");
        // The manufacturer number is sent as the model only when the setting asks for it;
        // otherwise no model field is sent.
        if (_configTrayEcommerce.NumFabricanteComoModelo)
        {
            jsonBuilder.Append($"\"model\": \"{produtoIxvinia.NumFabricante}\", ");
        }

        jsonBuilder.Append($"\"weight\": \"{peso}\", ");
        jsonBuilder.Append($"\"length\": \"{comprimento}\", ");
        jsonBuilder.Append($"\"width\": \"{largura}\", ");
        jsonBuilder.Append($"\"height\": \"{altura}\", ");
        // Unlike the other fields here, stock is written unquoted, as a number.
        if (!_configTrayEcommerce.NaoEnviarEstoque)
        {
            jsonBuilder.Append($"\"stock\": {estoque}, ");
        }

        // category_id is sent only when the product has no store id, which is the POST (create)
        // path in ProcessarProdutoIxvinia.
        if (string.IsNullOrEmpty(produtoIxvinia.RefSiteIntegracao))
        {
            jsonBuilder.Append($"\"category_id\": \"{categoriaPrincipal}\", ");
        }

        // Every product is sent as available with "Imediata" availability.
        jsonBuilder.Append($"\"available\": \"{disponibilidade}\", ");
        jsonBuilder.Append("\"availability\": \"Imediata\", ");
        // The local IdProduto is the store reference that ChecarAtualizacaoOrigemTray parses back
        // as an integer, so it must stay a plain number. It is the last field, so it carries no
        // trailing comma.
        jsonBuilder.Append($"\"reference\": \"{produtoIxvinia.IdProduto}\"");

        jsonBuilder.Append(" } } ");

        #endregion

        return jsonBuilder.ToString();
    }

    /// <summary>
    /// Fetches one page of store products with a blocking WebRequest. A response whose status is
    /// not 200 gives null, and failures are rethrown with any inner message appended.
    /// </summary>
    private ProductsTray BuscarProdutosTray(int pagina)
    {
        try
        {
            // Pages hold 50 products; the page parameter is added only after the first page, so
            // page 1 and values up to 1 all request the first page.
            var qtdProdutos = 50;
            var queryParameters = Utils.ChecarValidadeChaveAcesso(_chaveAcessoService);
            queryParameters.Add("limit" + "=" + HttpUtility.UrlEncode(qtdProdutos.ToString()));
            if (pagina > 1)
            {
                queryParameters.Add("page" + "=" + HttpUtility.UrlEncode(pagina.ToString()));
            }

            var queryString = string.Join("&", queryParameters.ToArray());
            var request = WebRequest.Create(_configTrayEcommerce.UrlApiTray + "/products/?" + queryString);

            // The request carries the process's default credentials in addition to the access-key
            // query parameters.
            request.Credentials = CredentialCache.DefaultCredentials;

            var response = request.GetResponse();

            // Only a 200 response is parsed; any other status returns null without reading the
            // body.
            if (((HttpWebResponse)response).StatusCode != HttpStatusCode.OK) return null;

            var dataStream = response.GetResponseStream();

            var reader = new StreamReader(dataStream);

            var responseFromServer = reader.ReadToEnd();

            reader.Close();
            response.Close();

            return JsonSerializer.Deserialize<ProductsTray>(responseFromServer);
        }
        catch (Exception ex)
        {
            // The inner exception's message is appended after " - " when present, e.g. "outer -
            // inner"; either way the caller gets a plain Exception.
            if (ex.InnerException != null) throw new Exception(ex.Message + " - " + ex.InnerException.Message);

            throw new Exception(ex.Message);
        }
    }

    /// <summary>
    /// Appends the products of a fetched page to the caller's list, leaving it unchanged when the
    /// conversion yields null or nothing.
    /// </summary>
    private void AdicionarProdutosRetorTrayParaListaApi(
        ProductsTray productsTray,
        ref List<ProductObj> produtosRetorno
    )
    {
        List<ProductObj> listaProdutos = null;

        // Utils.ObterListaProdutosTray turns the page's product wrappers into ProductObj instances
        // before they are added.
        listaProdutos = Utils.ObterListaProdutosTray(productsTray.Products.ToArray());

        if (listaProdutos == null || listaProdutos.Count == 0) return;

        foreach (var itemProdutoTray in listaProdutos)
        {
            produtosRetorno.Add(itemProdutoTray);
        }
    }

    #endregion
}
