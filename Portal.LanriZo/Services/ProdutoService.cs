/*
 * Pushes local products to the remote API configured in configLanriZo and writes an
 * integration-log entry for each failed send. SincronizarProduto builds the product body with
 * MontarJsonProduto and posts it to the base API URL. On success it replicates the price to every
 * configured marketplace through ProcessarMarketPlaces, then saves the ad and the product sync
 * flag. SincronizarEstoque builds a stock body once and posts it per marketplace to the V2 URL.
 * GetIntegracoes must run first, because SincronizarProduto and GetCategorias both read the
 * integration list it keeps in instance state; GetCategorias flattens each integration's category
 * tree into listaCategorias.
 */
using IntegracaoB2B.Common.Models.PortalLanriZo;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Portal.LanriZo.Models.ErpWeb;
using Portal.LanriZo.Models.LanriZo;
using Portal.LanriZo.Repository;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Portal.LanriZo.Services;

public class ProdutoService : IProdutoService
{
    private readonly IConfigLanriZo configLanriZo;
    private readonly ISincProdutoRepository sincProdutoRepository;
    private readonly IProdutoRepository produtoRepository;
    private readonly IUtilService utilService;
    private readonly ILogIntegracaoLanriZoRepository logIntegracaoLanriZoRepository;
    /// <summary>
    /// Filled by GetIntegracoes and null until then. While it is null or empty, SincronizarProduto
    /// skips the marketplace price step and GetCategorias returns without doing anything.
    /// </summary>
    private List<IntegracaoDTO> listaIntegracoes;    
    /// <summary>
    /// Created on the first leaf category found by GetCategorias and never cleared, so each call
    /// appends to the entries of earlier calls.
    /// </summary>
    private List<CategoriaDTO> listaCategorias;
    /// <summary>
    /// Replacements that SanitizeJsonString applies in list order: typographic dashes and quotes
    /// become ASCII, a no-break space and a tab become spaces, and carriage returns are dropped.
    /// </summary>
    static List<(string accent, string accentReplace)> listaAcentos = new List<(string, string)>()
    {
        ("–","-"),
        ("—","-"),
        ("“","\""),
        ("”","\""),
        ("‘","'"),
        ("’","'"),
        ("\u00A0", " "),// Espaço inquebrável
        ("°","°"),
        ("\t"," "), // Substitui tabulação por espaço
        ("\r", "") // Remove retorno de carro
    };

    public ProdutoService(IConfigLanriZo _configLanriZo,      
      IUtilService _utilService,
      ISincProdutoRepository _sincProdutoRepository,
      IProdutoRepository _produtoRepository,
      ILogIntegracaoLanriZoRepository _logIntegracaoLanriZoRepository)
    {
        configLanriZo = _configLanriZo;
        sincProdutoRepository = _sincProdutoRepository;
        produtoRepository = _produtoRepository;
        utilService = _utilService;
        logIntegracaoLanriZoRepository = _logIntegracaoLanriZoRepository;
    }

    public async Task<RetornoApiLanriZo> SincronizarEstoque(int integracaoId, string postString)
    {
        // Starts as a failure so the catch can return it unchanged when the post throws before a
        // result exists.
        RetornoApiLanriZo ret = new()
        {
            JsonRetorno = string.Empty,
            Status = 0,
            Sucesso = false
        };
        // Prefilled with the body, but saved only when the API reports a failure; a thrown
        // exception is never logged here.
        Cli_LogIntegracaoLanriZo log = new()
        {
            Id = 0,
            TipoIntegracao = TipoIntegracaoEnum.Estoque,
            JsonEnviado = postString
        };

        try
        {
            // The integration id goes into the path, so integracaoId 7 posts to
            // {UrlApiLanriZoV2}/produtos/7/estoque.
            string urlApi = $"{configLanriZo.UrlApiLanriZoV2}/produtos/{integracaoId}/estoque";

            //Envia para ApiLanriZo
            ret = await utilService.PostAsyncBody(urlApi, postString);

            if (!ret.Sucesso)
            {
                StringBuilder sb = new StringBuilder();
                foreach (string msg in ret.Mensagens)
                {
                    if (sb.Length == 0)
                    {
                        sb.Append(msg);
                    }
                    else
                    {
                        sb.AppendLine(msg);
                    }
                }

                log.DataLog = DateTime.Now;
                log.Sucesso = false;
                log.MensagemErro = sb.ToString();
                log.JsonEnviado = postString;
                log.JsonRecebido = ret.JsonRetorno;
                log.IdRegistroEnviado = string.Empty;
                log.IdRegistroGerado = string.Empty;

                // Only a failed response reaches the log, so successful stock posts leave no
                // trace.
                logIntegracaoLanriZoRepository.Salvar(log);
            }

            return ret;
        }
        catch (Exception e)
        {
            // Turns the exception into a failed result carrying its message, so callers see it in
            // Mensagens instead of as a throw.
            ret.Sucesso = false;
            ret.Mensagens.Add(e.Message);
            return ret;
        }
    }

    /// <summary>
    /// Sends the product's stock to each configured marketplace integration, the same ones that
    /// get the prices, and flags its plSincEstoque rows only when every post succeeded.
    /// </summary>
    public async Task<RetornoApiLanriZo> SincronizarEstoque(Produto produto)
    {
        // Starts as success so any single failure flips it. With no marketplaces the loop never
        // runs and the stock flag is still set.
        RetornoApiLanriZo ret = new()
        {
            JsonRetorno = string.Empty,
            Status = 0,
            Sucesso = true
        };

        // Built once and reused for every marketplace, because the body holds no integration id.
        string postString = MontarJsonEstoque(produto);

        // A null marketplace list is treated as empty.
        foreach (IConfigLanriZo.MarketPlace marketPlace in configLanriZo.MarketPlaces ?? Enumerable.Empty<IConfigLanriZo.MarketPlace>())
        {
            RetornoApiLanriZo retEstoque = await SincronizarEstoque(marketPlace.IntegracaoId, postString);
            if (!retEstoque.Sucesso)
            {
                ret.Sucesso = false;
                ret.Mensagens.AddRange(retEstoque.Mensagens);
                // With marketplaces 3 and 8 where only 8 fails, ret gets 8's messages plus
                // "Estoque enviado: {IdProduto} - Integração: 8", and the stock flag below is not
                // updated.
                ret.Mensagens.Add($"Estoque enviado: {produto.IdProduto} - Integração: {marketPlace.IntegracaoId}");
            }
        }

        if (ret.Sucesso)
        {
            sincProdutoRepository.AtualizarSincEstoque(new SincProduto
            {
                IdProduto = produto.IdProduto,
                IdPlataforma = produto.IdPlataforma,
                DataCriacao = produto.DataCriacao,
                FlagAtualizado = true
            });
        }

        return ret;
    }

    /// <summary>
    /// Same layout as the marketplace price body, with the stock in place of the prices.
    /// </summary>
    private static string MontarJsonEstoque(Produto produto)
    {
        // Values are interpolated raw with no JSON escaping, and IdProduto serves as both
        // ProdutoID and SKU.
        StringBuilder postString = new StringBuilder();

        postString.Append("{ \"produtos\": [{");
        postString.Append($" \"ProdutoID\": \"{produto.IdProduto}\", ");
        postString.Append($" \"SKU\": \"{produto.IdProduto}\", ");
        postString.Append(" \"SKUPai\": \"\", ");
        postString.Append(" \"SKUVariacaoPai\": \"\", ");
        postString.Append($" \"Estoque\": \"{produto.QuantEstoque}\" ");
        postString.Append("}]}");

        return postString.ToString();
    }

    public async Task<RetornoApiLanriZo> SincronizarProduto(Produto produto)
    {
        RetornoApiLanriZo ret = new()
        {
            JsonRetorno = string.Empty,
            Status = 0,
            Sucesso = false
        };

        string postString = string.Empty;
        // Never assigned, so the catch block always logs an empty received JSON.
        string jsonRecebido = string.Empty;
        Cli_LogIntegracaoLanriZo log = new()
        {
            Id = 0,
            TipoIntegracao = TipoIntegracaoEnum.Produto
        };

        try
        {
            // A product without a brand is refused before any request. The throw goes to the
            // catch, which logs it with the composite id "IdProduto|IdAnuncio".
            if (produto.IdMarca == 0)
            {
                throw new Exception("Produto não será enviado porque não tem Id de Marca");
            }

            postString = MontarJsonProduto(produto);

            // Uses the base URL, not the V2 one used for stock and prices.
            string urlApi = configLanriZo.UrlApiLanriZo + "/produtos";

            //Envia para ApiLanriZo
            ret = await utilService.PostAsync(urlApi, postString, false);

            if (ret.Sucesso)
            {

                // Tested before RefProdutoSite is defaulted below, so a product that arrives
                // without a site reference gets no marketplace price on this call.
                if (listaIntegracoes != null &&
                    listaIntegracoes.Count > 0 &&
                    !string.IsNullOrEmpty(produto.RefProdutoSite))
                {
                    // Failures per marketplace are logged inside and not reported back, so ret
                    // stays successful. Only an exception it rethrows reaches the catch below, and
                    // that also skips the ad and sync updates.
                    ProcessarMarketPlaces(produto);
                }

                if (string.IsNullOrEmpty(produto.RefProdutoSite))
                {
                    // Falls back to the product id as its site reference before the ad is saved.
                    produto.RefProdutoSite = produto.IdProduto.ToString();
                }

                SincProduto sincProduto = new()
                {
                    IdProduto = produto.IdProduto,
                    IdPlataforma = produto.IdPlataforma,
                    DataCriacao = produto.DataCriacao,
                    FlagAtualizado = true
                };

                //Salva o Id do Anuncio no produto e anuncio
                produtoRepository.AtualizarAnuncio(produto);

                // Marks the product as synced only after the ad data has been saved.
                sincProdutoRepository.AtualizarSincProduto(sincProduto);
            }
            else
            {
                StringBuilder sb = new StringBuilder();
                foreach (string msg in ret.Mensagens)
                {
                    // Each API message goes on its own line of the logged error.
                    sb.AppendLine(msg);
                }

                log.DataLog = DateTime.Now;
                log.Sucesso = false;
                log.MensagemErro = sb.ToString();
                log.JsonEnviado = postString;
                log.JsonRecebido = ret.JsonRetorno;
                log.IdRegistroEnviado = produto.IdProduto.ToString();
                log.IdRegistroGerado = string.Empty;

                logIntegracaoLanriZoRepository.Salvar(log);

                // Added after the log is saved, so this line reaches the caller but not the log
                // entry.
                ret.Mensagens.Add($"Produto enviado: {produto.IdProduto}");
            }


            return ret;
        }
        catch (Exception e)
        {
            ret.Mensagens.Add(e.Message);

            log.DataLog = DateTime.Now;
            log.MensagemErro = e.Message;
            log.Sucesso = false;
            log.IdRegistroGerado = string.Empty;
            log.IdRegistroEnviado = $"{produto.IdProduto}|{produto.IdAnuncio}";
            log.JsonEnviado = postString;
            log.JsonRecebido = jsonRecebido;

            logIntegracaoLanriZoRepository.Salvar(log);

            return ret;
        }
    }

    public void GetIntegracoes()
    {
        try
        {
            // Blocks on the async call and replaces any earlier list.
            listaIntegracoes = utilService.GetIntegracoes().Result;
        }
        catch (Exception e)
        {
            // Only the message is kept; the stack and inner exception are dropped.
            throw new Exception(e.Message);
        }
    }

    public void GetCategorias()
    {
        // Walks the tree depth first and records only leaves. For a node A with children B (no
        // children) and C (child D with no children), it adds B and D but not A or C.
        void ProcessarCategoria(JToken categoria, IntegracaoDTO integracaoDTO)
        {
            // Each node must carry a "filhos" array, even an empty one; without it the cast yields
            // null and Count throws, which the outer catch rewraps.
            JArray filhos = (JArray)categoria["filhos"];

            if (filhos.Count > 0)
            {
                foreach (JToken filho in filhos)
                {
                    ProcessarCategoria(filho, integracaoDTO);
                }
            }
            else
            {
                // Created lazily, so the list stays null when no leaf is ever found.
                if (listaCategorias == null)
                {
                    listaCategorias = new List<CategoriaDTO>();
                }

                CategoriaDTO novaCategoriaDTO = new()
                {
                    integracao_id = integracaoDTO.integracao_id,
                    plataforma_id = integracaoDTO.plataforma_id,
                    categoria_id = categoria["id"]?.ToString(),
                    nome = categoria["nome"]?.ToString(),
                    departamento = categoria["departamento"]?.ToString()
                };

                listaCategorias.Add(novaCategoriaDTO);
            }
        };

        try
        {
            // Requires GetIntegracoes to have filled the list; otherwise the method returns with
            // no error.
            if (listaIntegracoes == null || listaIntegracoes.Count == 0)
            {
                return;
            }

            foreach (IntegracaoDTO integracaoDTO in listaIntegracoes)
            {
                // One blocking request per integration, made in list order.
                RetornoApiLanriZo ret = utilService.GetCategorias(integracaoDTO.integracao_id, integracaoDTO.plataforma_id).Result;
                if (!ret.Sucesso)
                {
                    string msgErro = string.Empty;
                    foreach (string msg in ret.Mensagens)
                    {
                        if (string.IsNullOrEmpty(msgErro))
                        {
                            msgErro = msg;
                        }
                        else
                        {
                            msgErro = msgErro + "; " + msg;
                        }
                    }
                    // The first failing integration stops the whole loop, while categories from
                    // earlier integrations stay in the list. Messages "a" and "b" become "a; b".
                    throw new Exception(msgErro);
                }

                // An empty response skips only this integration; the later ones are still read.
                if (string.IsNullOrEmpty(ret.JsonRetorno))
                {
                    continue;
                }

                // The response must hold a "registros" array of root nodes; if it is missing, the
                // null cast makes Count throw.
                JArray categorias = (JArray)JObject.Parse(ret.JsonRetorno)["registros"];

                if (categorias.Count > 0)
                {
                    foreach (JToken categoria in categorias)
                    {
                        ProcessarCategoria(categoria, integracaoDTO);
                    }
                }
            }
        }
        catch (Exception e)
        {
            // Wraps every failure, including the joined API messages above, behind one prefix.
            throw new Exception("Erro ao obter categorias: " + e.Message);
        }
    }

    /// <summary>
    /// Produces a one-element JSON array. Text fields go through JsonConvert.ToString, which adds
    /// quotes and escapes. Prices and sizes are quoted strings formatted with the invariant
    /// culture, so the decimal mark is always a dot. Each field that is trimmed here must be
    /// non-null.
    /// </summary>
    private static string MontarJsonProduto(Produto produto)
    {
        StringBuilder postString = new StringBuilder();

        StringBuilder categoria = new StringBuilder();

        // Builds the category path. A parent group "Ferramentas", group "Manuais" and line
        // "Alicates" give "Ferramentas > Manuais > Alicates"; with no parent it is "Manuais >
        // Alicates". The parent counts only when its id is positive and its name is non-empty.
        if (produto.IdGrupoPai > 0 && !string.IsNullOrEmpty(produto.NomeGrupoPai)) { categoria.Append(produto.NomeGrupoPai); }
        if (categoria.Length > 0) { categoria.Append($" > {produto.NomeGrupo}"); } else { categoria.Append(produto.NomeGrupo); }
        if (!string.IsNullOrEmpty(produto.IdLinha)) { categoria.Append($" > {produto.NomeLinha}"); }

        // Line breaks become spaces before sanitizing, so the description is sent as a single
        // line.
        string cleanDescricao = produto.Descricao.Replace("\r", " ").Replace("\n", " ");
        cleanDescricao = SanitizeJsonString(cleanDescricao);

        postString.Append("[{ ");
        postString.Append($"\"SKU\": \"{produto.IdProduto}\", ");
        postString.Append($"\"Titulo\": {JsonConvert.ToString(produto.Titulo.Trim())}, ");
        postString.Append($"\"Marca\": {JsonConvert.ToString(produto.NomeMarca)}, ");
        postString.Append($"\"Categoria\": {JsonConvert.ToString(categoria.ToString().Trim())}, ");
        postString.Append($"\"Descricao\": {JsonConvert.ToString(cleanDescricao.Trim())}, ");
        postString.Append($"\"Ncm\": {JsonConvert.ToString(produto.NCM.Trim())}, ");
        postString.Append($"\"CEST\": {JsonConvert.ToString(produto.CEST.Trim())}, ");
        // A sale price of 12.5 is sent as "12.50".
        postString.Append($"\"Preco\": \"{produto.PrecoVenda.ToString("0.00", CultureInfo.InvariantCulture)}\", ");

        // The promotion fields are sent only for a positive promotional price. A null start or end
        // date produces an empty string.
        if (produto.PrecoPromocao > 0)
        {
            postString.Append($"\"PrecoPromocao\": \"{produto.PrecoPromocao.ToString("0.00", CultureInfo.InvariantCulture)}\", ");
            postString.Append($"\"InicioPromocao\": \"{produto.InicioPromocao?.ToString("yyyy/MM/dd 00:00:00")}\", ");
            postString.Append($"\"TerminoPromocao\": \"{produto.FinalPromocao?.ToString("yyyy/MM/dd 00:00:00")}\", ");
        }

        postString.Append($"\"Estoque\": \"{produto.QuantEstoque}\", ");

        if (!string.IsNullOrEmpty(produto.UrlVideo))
        {
            postString.Append($"\"Video\": {JsonConvert.ToString(produto.UrlVideo.Trim())}, ");
        }

        postString.Append($"\"Garantia\": {JsonConvert.ToString(produto.Garantia.Trim())}, ");
        postString.Append($"\"PrecoCusto\": \"{produto.PrecoCusto.ToString("0.00", CultureInfo.InvariantCulture)}\", ");
        postString.Append($"\"Fabricante\": {JsonConvert.ToString(produto.NumFabricante.Trim())}, ");
        // The kit flag is sent as "1" or "0".
        postString.Append($"\"Kit\": \"{(produto.EhKit ? 1 : 0)}\", ");

        if (produto.EhKit)
        {
            // Sends this fixed text as the kit SKU for every kit.
            postString.Append($"\"KitSKU\": \"Gerar id do Kit\", ");
        }

        postString.Append($"\"Ean\": {JsonConvert.ToString(produto.CodBarras.Trim())}, ");
        postString.Append($"\"LarguraCm\": \"{produto.Largura}\", ");
        postString.Append($"\"AlturaCm\": \"{produto.Altura}\", ");
        postString.Append($"\"ComprimentoCm\": \"{produto.Comprimento}\", ");
        // The weight uses three decimals, so 1.5 becomes "1.500".
        postString.Append($"\"PesoKg\": \"{produto.PesoLiquido.ToString("0.000", CultureInfo.InvariantCulture)}\", ");
        postString.Append($"\"unidade_medida\": {JsonConvert.ToString(produto.IdUniVenda.Trim())}, ");

        postString.Append($"\"LarguraEmbalagemCm\" : \"{produto.LarguraEmb.ToString("0.000", CultureInfo.InvariantCulture)}\", ");
        postString.Append($"\"AlturaEmbalagemCm\" : \"{produto.AlturaEmb.ToString("0.000", CultureInfo.InvariantCulture)}\", ");
        postString.Append($"\"ComprimentoEmbalagemCm\" : \"{produto.ComprimentoEmb.ToString("0.000", CultureInfo.InvariantCulture)}\", ");

        // The last required field has no trailing comma, so each optional field after it starts
        // with ", " itself.
        postString.Append($"\"DescricaoCurta\": {JsonConvert.ToString(produto.DescricaoCurta.Trim())} ");

        if (!string.IsNullOrEmpty(produto.PalavrasChave))
        {
            postString.Append($", \"MetaTag\": {JsonConvert.ToString(produto.PalavrasChave)} ");
        }

        // If every URL is empty, the loop writes nothing and the result is an empty "Imagens": [
        // ].
        if (produto.UrlImagens != null && produto.UrlImagens.Count() > 0)
        {
            postString.Append(", \"Imagens\": [");
            int i = 0;
            foreach (string url in produto.UrlImagens)
            {
                // The counter moves even for skipped entries. For ["a", "", "b", ""], "a" at i=1
                // sees "b" ahead and gets " }, ", while "b" at i=3 sees only "" and closes with "
                // }".
                i += 1;
                if (!string.IsNullOrEmpty(url))
                {
                    postString.Append("{ ");
                    postString.Append($"\"url\": {JsonConvert.ToString(url.Trim())}");
                    // The counter includes empty URLs that were skipped. A separator follows only
                    // when a non-empty URL comes later in the list, so empty entries at the end
                    // leave no trailing comma.
                    if (produto.UrlImagens.Skip(i).Any(u => !string.IsNullOrEmpty(u)))
                    {
                        postString.Append(" }, ");
                    }
                    else
                    {
                        postString.Append(" }");
                    }
                }
            }

            // No variations block is written (the ERP read gives none), so nothing follows the
            // images and no separator is added.
            if (produto.Variacoes != null && produto.Variacoes.Any())
            {
                postString.Append(" ] ");
            }
            else
            {
                postString.Append(" ] ");
            }

        }

        postString.Append("}]");

        return postString.ToString();
    }

    /// <summary>
    /// Posts the product's price to each configured marketplace. Every failure is logged and the
    /// loop goes on, so the caller never learns which marketplaces failed; only errors outside the
    /// per-marketplace try escape, rewrapped.
    /// </summary>
    public void ProcessarMarketPlaces(Produto produto)
    {
        try
        {
            //Replicar atualização de preço nos Marketplaces
            if (configLanriZo.MarketPlaces == null)
            {
                return;
            }

            if (!configLanriZo.MarketPlaces.Any())
            {
                return;
            }

            string msgErro = string.Empty;

            foreach (IConfigLanriZo.MarketPlace marketPlace in configLanriZo.MarketPlaces)
            {
                // Same V2 path pattern as stock, ending in /precos.
                string urlComplementar = $"{configLanriZo.UrlApiLanriZoV2}/produtos/{marketPlace.IntegracaoId}/precos";

                StringBuilder postString = new StringBuilder();

                postString.Append("{ \"produtos\": [{");
                postString.Append($" \"ProdutoID\": \"{produto.IdProduto}\", ");
                postString.Append($" \"SKU\": \"{produto.IdProduto}\", ");
                postString.Append(" \"SKUPai\": \"\", ");
                postString.Append(" \"SKUVariacaoPai\": \"\", ");

                // Price choice 5 sends PrecoVendaMarketPlaces; 1 and any other value send
                // PrecoVenda.
                switch (marketPlace.PrecoSelecionado)
                {
                    case 1:
                        postString.Append($" \"Preco\" : \"{produto.PrecoVenda.ToString("0.00", CultureInfo.InvariantCulture)}\", ");
                        break;
                    case 5:
                        postString.Append($" \"Preco\" : \"{produto.PrecoVendaMarketPlaces.ToString("0.00", CultureInfo.InvariantCulture)}\", ");
                        break;
                    default:
                        postString.Append($" \"Preco\" : \"{produto.PrecoVenda.ToString("0.00", CultureInfo.InvariantCulture)}\", ");
                        break;
                }

                // Always resets the promotion on the marketplace, whatever the product's own
                // promotion is.
                postString.Append(" \"PrecoPromocao\": \"0\", ");
                postString.Append(" \"InicioPromocao\": \"\", ");
                postString.Append(" \"TerminoPromocao\": \"\" ");
                postString.Append("}]}");

                try
                {
                    // Blocks on the async post inside this synchronous method.
                    RetornoApiLanriZo ret = utilService.PostMarketPlaces(urlComplementar, postString.ToString()).Result;

                    if (!ret.Sucesso)
                    {
                        msgErro = string.Empty;
                        foreach (string msg in ret.Mensagens)
                        {
                            // Messages "a" and "b" are logged as "a,b," with a trailing comma.
                            msgErro = msgErro + msg + ",";
                        }

                        Cli_LogIntegracaoLanriZo log = new()
                        {
                            DataLog = DateTime.Now,
                            TipoIntegracao = TipoIntegracaoEnum.Produto,
                            Sucesso = false,
                            MensagemErro = msgErro,
                            JsonEnviado = postString.ToString(),
                            JsonRecebido = ret.JsonRetorno,
                            IdRegistroEnviado = produto.IdProduto.ToString(),
                            IdRegistroGerado = string.Empty
                        };

                        logIntegracaoLanriZoRepository.Salvar(log);
                        // A failed marketplace is logged and skipped so the rest still get their
                        // price.
                        continue;
                    }

                }
                catch (Exception e)
                {

                    // A throw during the post is logged with an empty response and the loop goes
                    // on to the next marketplace.
                    Cli_LogIntegracaoLanriZo log = new()
                    {
                        DataLog = DateTime.Now,
                        TipoIntegracao = TipoIntegracaoEnum.Produto,
                        Sucesso = false,
                        MensagemErro = e.Message,
                        JsonEnviado = postString.ToString(),
                        JsonRecebido = string.Empty,
                        IdRegistroGerado = string.Empty,
                        IdRegistroEnviado = produto.IdProduto.ToString(),
                    };

                    logIntegracaoLanriZoRepository.Salvar(log);
                    continue;
                }

            }
        }
        catch (Exception e)
        {
            // Reached only by failures outside the per-marketplace try, which already logs and
            // continues on its own errors.
            throw new Exception("Erro ao processar atualização de produto nos MarketPlaces: " + e.Message);
        }
    }

    /// <summary>
    /// Returns an empty string for null or empty input, otherwise the text after the list
    /// replacements and control-character removal.
    /// </summary>
    private static string SanitizeJsonString(string input)
    {
        if (string.IsNullOrEmpty(input))
        {
            return string.Empty;
        }

        string sanitizedString = input;

        // Replacements run in list order over the whole string, one pass per entry.
        foreach (var accent in listaAcentos)
        {
            string oldValue = accent.accent;
            string newValue = accent.accentReplace;
            sanitizedString = sanitizedString.Replace(oldValue, newValue);
        }

        //Remove outros caracteres de controle
        sanitizedString = Regex.Replace(sanitizedString, @"[\x00-\x08\x0B\x0C\x0E-\x1F]", string.Empty);

        return sanitizedString;
    }
}
