/*
 * Pushes products from the local database to a remote store API and records failures in an
 * integration log. SincronizarProduto first makes sure the product's brand and group exist on the
 * site: it registers them through CadastrarMarca or CadastrarCategoria when they have no site id
 * yet, and stores the returned id locally. It then builds the product JSON by hand in
 * MontarJsonProduto and sends it with POST (new) or PUT (existing). SincronizarEstoque sends only
 * the stock quantity. Every outcome is returned as a RetornoApiJaldaZo, whose IdSite field carries
 * the raw response body from which ids are parsed, and each failure path writes a LogIntegracao
 * entry whose save errors are swallowed.
 */
using IntegracaoB2B.Common.Models.PortalJaldaZo;
using Portal.JaldaZo.Models.Ixvinia2003;
using Portal.JaldaZo.Repository.Ixvinia2003;
using System.Dynamic;
using System.Net.Http.Headers;
using System.Text;
using static Dapper.SqlMapper;

namespace Portal.JaldaZo.Services;

public class ProdutoService : IProdutoService
{
    /// <summary>
    /// Supplies the API base URL for every request and the platform code stamped on each log entry.
    /// </summary>
    private readonly IConfigJaldaZo _configJaldaZo;
    private readonly IProdutoRepository _produtoRepository;
    private readonly ILogIntegracaoRepository _logIntegracaoRepository;
    /// <summary>
    /// Performs the HTTP calls and wraps each response in a RetornoApiJaldaZo, whose IdSite is read
    /// here as a JSON body.
    /// </summary>
    private readonly IUtilService _utilService;

    public ProdutoService(IConfigJaldaZo configJaldaZo, IProdutoRepository produtoRepository, ILogIntegracaoRepository logIntegracaoRepository, IUtilService utilService)
    {
        _configJaldaZo = configJaldaZo;
        _produtoRepository = produtoRepository;
        _logIntegracaoRepository = logIntegracaoRepository;
        _utilService = utilService;
    }

    /// <summary>
    /// Runs brand, then group, then product, returning early with Sucesso false at the first
    /// dependency that is missing or cannot be created, so the product request is only sent once
    /// both are in place.
    /// </summary>
    public async Task<RetornoApiJaldaZo> SincronizarProduto(Produto produto)
    {
        // Status 900 is the default result value; it stays in place on the local not-found paths
        // and is overwritten by the API result once a request is made.
        RetornoApiJaldaZo ret = new RetornoApiJaldaZo { IdSite = string.Empty, Status = 900, Sucesso = false };
        // One log object is reused by every failure branch below, and each branch fills in its own
        // table, operation, key and text before saving.
        LogIntegracao log = new LogIntegracao { IdLog = 0, CodPlataforma = _configJaldaZo.IdPlataforma };
        try
        {
            Marca marca = _produtoRepository.GetMarca(produto.CodMarca);
            if (marca == null)
            {
                ret.Sucesso = false;
                ret.Status = 900;
                log.Observacoes = $"Produto {produto.IdProduto} não será cadastrado porque a Marca {produto.CodMarca} não foi encontrada";
                log.Operacao = (int)OperacaoLogEnum.Consulta;
                log.Tabela = "ProdutosAnuncio";
                log.DataLog = DateTime.Now;
                log.Chave = produto.IdProduto.ToString();
                try
                {
                    // A failure to write the log must not hide the sync result, so save errors are
                    // discarded here and in the other branches.
                    _logIntegracaoRepository.Salvar(log);
                }
                catch { }
                ret.Mensagens.Add(log.Observacoes);
                ret.IdSite = string.Empty;
                return ret;
            }

            // An empty IdSite means the brand was never sent to the site, so it is created now and
            // its new id is saved, letting later products of the same brand skip this step.
            if (string.IsNullOrEmpty(marca.IdSite))
            {
                RetornoApiJaldaZo retMarca = CadastrarMarca(marca);
                if (retMarca.Sucesso)
                {
                    // The success body is parsed as JSON and its "id" property becomes the brand's
                    // site id; a body without "id" throws and ends in the outer catch.
                    dynamic obj = Newtonsoft.Json.JsonConvert.DeserializeObject<ExpandoObject>(retMarca.IdSite);
                    marca.IdSite = obj.id.ToString();
                    _produtoRepository.AtualizarMarca(marca);
                }
                else
                {
                    ret.Sucesso = false;
                    ret.Status = retMarca.Status;
                    // The brand call's messages are handed on as this result's messages, so the
                    // caller sees why the brand request failed.
                    ret.Mensagens = retMarca.Mensagens;

                    log.Observacoes = $"Produto {produto.IdProduto} não será cadastrado porque não foi possível cadastrar a Marca {marca.Descricao}";
                    log.Operacao = (int)OperacaoLog.Insercao;
                    log.Tabela = "Marcas";
                    log.DataLog = DateTime.Now;
                    log.Chave = $"{produto.IdProduto}|{produto.CodMarca}";
                    ret.IdSite = string.Empty;
                    try
                    {
                        _logIntegracaoRepository.Salvar(log);

                    }
                    catch { }
                    return ret;
                }
            }

            Grupo grupo = _produtoRepository.GetGrupo(produto.CodGrupo);
            if (grupo == null)
            {
                ret.Sucesso = false;
                ret.Status = 900;
                log.Observacoes = $"Produto {produto.IdProduto} não será cadastrado porque o Grupo {produto.CodGrupo} não foi encontrado";
                log.Tabela = "ProdutosAnuncio";
                log.Operacao = (int)OperacaoLog.Atualizacao;
                log.DataLog = DateTime.Now;
                log.Chave = produto.IdProduto.ToString();
                try
                {
                    _logIntegracaoRepository.Salvar(log);
                }
                catch { }
                ret.Mensagens.Add(log.Observacoes);
                ret.IdSite = string.Empty;
                return ret;
            }

            // A group id of 0 is the marker for a category that does not yet exist on the site.
            if (grupo.IdSite == 0)
            {
                RetornoApiJaldaZo retGrupo = CadastrarCategoria(grupo);
                if (retGrupo.Sucesso)
                {
                    var dadosCategoria = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(retGrupo.IdSite);
                    // The category id is read through a dictionary and converted to int, so a
                    // non-numeric "id" throws and is handled by the outer catch.
                    grupo.IdSite = Convert.ToInt32(dadosCategoria["id"].ToString());
                    _produtoRepository.AtualizarGrupo(grupo);
                }
                else
                {
                    ret.Sucesso = false;
                    ret.Status = retGrupo.Status;
                    // The messages list is taken over from the category result, and the log text
                    // is then appended to it as well.
                    ret.Mensagens = retGrupo.Mensagens;

                    log.Observacoes = $"Produto {produto.IdProduto} não será cadastrado porque não foi possível cadastrar a Categoria {grupo.Nome}";
                    log.Tabela = "Grupos";
                    log.Operacao = (int)OperacaoLog.Insercao;
                    log.DataLog = DateTime.Now;
                    log.Chave = produto.IdProduto.ToString();
                    try
                    {
                        _logIntegracaoRepository.Salvar(log);
                    }
                    catch { }
                    ret.Mensagens.Add(log.Observacoes);
                    ret.IdSite = string.Empty;
                    return ret;
                }
            }

            string json = MontarJsonProduto(produto);
            string url = $"{_configJaldaZo.UrlApiJaldaZo}/produtos";
            // A product with no site reference is created with POST; otherwise it is updated with
            // PUT at /produtos/{IdProduto}, using the local id rather than RefProdutoSite.
            if (string.IsNullOrEmpty(produto.RefProdutoSite))
            {
                ret = await _utilService.PostAsync(url, json);
            }
            else
            {
                url += $"/{produto.IdProduto}";
                ret = await _utilService.PutAsync(url, json);
            }

            if (ret.Sucesso)
            {
                // An empty body is accepted on success; the site reference is only rewritten when
                // the response carries an id.
                if (!string.IsNullOrEmpty(ret.IdSite))
                {
                    dynamic obj = Newtonsoft.Json.JsonConvert.DeserializeObject<ExpandoObject>(ret.IdSite);
                    produto.RefProdutoSite = obj.id.ToString();
                    _produtoRepository.AtualizarAnuncio(produto);
                }

                // The sync flag is set and saved only on success, so a failed product stays
                // pending for a later run.
                produto.Atualizado = true;
                _produtoRepository.AtualizarSincProduto(produto);
            }
            else
            {
                log.Tabela = "ProdutosAnuncio";
                log.Operacao = string.IsNullOrEmpty(produto.RefProdutoSite) ? (int)OperacaoLog.Insercao : (int)OperacaoLog.Atualizacao;
                log.Chave = $"{produto.IdProduto}|{produto.IdAnuncio}";
                log.DataLog = DateTime.Now;
                log.Observacoes = string.Empty;
                // Messages are concatenated, each followed by ", ", so ["a", "b"] is stored as "a,
                // b, ".
                if (ret.Mensagens.Count > 0)
                    foreach (string msg in ret.Mensagens)
                        log.Observacoes += msg + ", ";
                try
                {
                    _logIntegracaoRepository.Salvar(log);
                }
                catch { }
            }
        }
        catch (Exception ex)
        {
            // This also receives the rethrown errors from CadastrarMarca and CadastrarCategoria.
            // Those already logged once, so they produce a second log entry here.
            // The product was not flagged, so it is not counted as updated.
            ret.Sucesso = false;
            ret.Mensagens.Add(ex.Message);
            log.Tabela = "ProdutosAnuncio";
            log.Operacao = string.IsNullOrEmpty(produto.RefProdutoSite) ? (int)OperacaoLog.Insercao : (int)OperacaoLog.Atualizacao;
            log.Chave = $"{produto.IdProduto}|{produto.IdAnuncio}";
            log.DataLog = DateTime.Now;
            log.Observacoes = ex.Message;
            try
            {
                _logIntegracaoRepository.Salvar(log);
            }
            catch { }
        }
        return ret;
    }

    /// <summary>
    /// Sends only the product's stock quantity through the batch stock endpoint and marks stock as
    /// synced when the API accepts it; exceptions come back as messages instead of being thrown.
    /// </summary>
    public async Task<RetornoApiJaldaZo> SincronizarEstoque(Produto produto)
    {
        RetornoApiJaldaZo ret = new RetornoApiJaldaZo { IdSite = string.Empty, Status = 900, Sucesso = false };
        try
        {
            string json = MontarJsonEstoque(produto);
            string url = $"{_configJaldaZo.UrlApiJaldaZo}/produtos/lote/estoque";
            // The batch endpoint takes a list, but MontarJsonEstoque always puts exactly one entry
            // in it.
            ret = await _utilService.PutAsync(url, json);
            if (ret.Sucesso)
            {
                produto.Atualizado = true;
                _produtoRepository.AtualizarSincEstoque(produto);
            }
            return ret;
        }
        catch (Exception ex)
        {
            ret.Mensagens.Add(ex.Message);
        }
        return ret;
    }

    /// <summary>
    /// Returns the API's response unchanged; on an exception the default failure result is returned
    /// with the exception message added.
    /// </summary>
    public async Task<RetornoApiJaldaZo> ListarProdutosSite()
    {
        RetornoApiJaldaZo ret = new RetornoApiJaldaZo { Sucesso = false, IdSite = string.Empty, Status = 900 };

        try
        {
            string url = $"{_configJaldaZo.UrlApiJaldaZo}/produtos?page=1?sort=id,sort";
            ret = await _utilService.GetAsync(url);
        }
        catch (Exception ex)
        {
            ret.Mensagens.Add(ex.Message);
        }
        return ret;
    }

    /// <summary>
    /// Reads an "id" property from the given JSON and returns it as text in IdSite with status 200.
    /// </summary>
    public async Task<RetornoApiJaldaZo> TesteJson(string json)
    {
        RetornoApiJaldaZo ret = new RetornoApiJaldaZo { IdSite = string.Empty, Status = 900, Sucesso = false };
        try
        {
            var dict = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(json);
            var data = Newtonsoft.Json.JsonConvert.DeserializeObject<ExpandoObject>(json);
            var data2 = Newtonsoft.Json.JsonConvert.DeserializeObject<Object>(json);
            // A missing "id" key throws here and produces a failure result carrying the exception
            // message.
            var idObj = dict["id"];
            // The converted value is not used, but a non-integer id makes this line throw, so only
            // integer ids reach the success branch.
            var id = Convert.ToInt32(dict["id"].ToString());

            ret.Sucesso = true;
            ret.IdSite = idObj.ToString();
            ret.Status = 200;
            ret.Mensagens.Add("Id site obtido com sucesso!");
        }
        catch (Exception ex)
        {
            ret.Sucesso = false;
            ret.Mensagens.Add(ex.Message);
        }
        return ret;
    }

    #region Metodos Privados
    private async Task<RetornoApiJaldaZo> AtualizarProduto(Produto produto)
    {
        return await _utilService.PutAsync(string.Empty, string.Empty);
    }

    private async Task<RetornoApiJaldaZo> CadastrarProduto(Produto produto)
    {
        return await _utilService.PostAsync(string.Empty, string.Empty);
    }

    /// <summary>
    /// Creates a brand on the site and returns the API result unchanged, logging a failed response;
    /// it waits synchronously for the request with .Result.
    /// </summary>
    private RetornoApiJaldaZo CadastrarMarca(Marca marca)
    {
        LogIntegracao log = new LogIntegracao
        {
            Chave = marca.Codigo.Trim(),
            Tabela = "Marcas",
            Operacao = (int)OperacaoLog.Insercao
        };
        try
        {

            StringBuilder json = new StringBuilder();
            json.Append("{ ");
            // The reference code is trimmed but not escaped, while the name goes through
            // JsonConvert.ToString, which adds the quotes and escapes special characters.
            json.Append($"  \"codigo_referencia\": \"{marca.Codigo.Trim()}\", ");
            json.Append($"  \"nome\" : {Newtonsoft.Json.JsonConvert.ToString(marca.Descricao.Trim())}");
            json.Append(" }");

            string url = $"{_configJaldaZo.UrlApiJaldaZo}/marcas";
            var retorno = _utilService.PostAsync(url, json.ToString()).Result;
            if (!retorno.Sucesso)
            {
                log.Observacoes = string.Join(',', retorno.Mensagens);
                RegistrarLog(log);
            }
            return retorno;
        }
        catch (Exception ex)
        {
            log.Observacoes = $"Erro ao cadastrar Marca no site: " + ex.Message;
            RegistrarLog(log);
            // Rethrowing after logging means SincronizarProduto receives this as an ordinary
            // exception and follows its outer catch path.
            throw new Exception(log.Observacoes);
        }
    }

    /// <summary>
    /// Creates a category on the site from a local group, following the same pattern as
    /// CadastrarMarca: it logs a failed response and logs then rethrows exceptions.
    /// </summary>
    private RetornoApiJaldaZo CadastrarCategoria(Grupo grupo)
    {
        LogIntegracao log = new LogIntegracao
        {
            Chave = grupo.Codigo.ToString(),
            Tabela = "Categorias",
            Operacao = (int)OperacaoLog.Insercao
        };
        try
        {
            StringBuilder json = new StringBuilder();
            json.Append("{ ");
            json.Append($"  \"codigo_referencia\": \"{grupo.Codigo}\", ");
            json.Append($"  \"nome\": {Newtonsoft.Json.JsonConvert.ToString(grupo.Nome.Trim())}, ");
            json.Append($"  \"menu_principal\": true, ");
            // The group name is sent both as the category name and as its description.
            json.Append($"  \"descricao\": {Newtonsoft.Json.JsonConvert.ToString(grupo.Nome.Trim())}");
            json.Append('}');

            string url = $"{_configJaldaZo.UrlApiJaldaZo}/categorias";
            var retorno = _utilService.PostAsync(url, json.ToString()).Result;
            if (!retorno.Sucesso)
            {
                log.Observacoes = string.Join(',', retorno.Mensagens);
                RegistrarLog(log);
            }
            return retorno;
        }
        catch (Exception ex)
        {
            log.Observacoes = $"Erro ao cadastrar Categoria: " + ex.Message;
            RegistrarLog(log);
            throw new Exception(log.Observacoes);
        }
    }

    /// <summary>
    /// Builds the product body as a hand-assembled JSON string: text fields go through
    /// JsonConvert.ToString, and numbers are written directly.
    /// </summary>
    private string MontarJsonProduto(Produto produto)
    {
        //Incluir ajuste de preco
        if (produto.AjustePreco != 0M)
        {
            // The adjustment is applied to the product object itself, so calling this method twice
            // on the same instance applies it twice; e.g. price 100 with AjustePreco 10 becomes
            // 110.0000 after one call.
            produto.PrecoVenda = Math.Round(produto.PrecoVenda * (1 + (produto.AjustePreco / 100M)), 4);
        }
        // Formatting with the en-US culture keeps '.' as the decimal separator whatever the server
        // culture, e.g. 110 becomes "110.0000".
        string precoVenda = produto.PrecoVenda.ToString("0.0000", System.Globalization.CultureInfo.GetCultureInfo("en-US"));
        string precoPromocional = produto.PrecoPromocional.ToString("0.0000", System.Globalization.CultureInfo.GetCultureInfo("en-US"));
        int peso = Convert.ToInt32(produto.PesoBruto);
        // Dimensions are multiplied by 100 and rounded by Convert.ToInt32, which rounds halves to
        // even, so 0.125 gives 12.5 and is sent as 12; weight is rounded without scaling.
        int altura = Convert.ToInt32(produto.Altura * 100);
        int largura = Convert.ToInt32(produto.Largura * 100);
        int comprimento = Convert.ToInt32(produto.Comprimento * 100);
        string nomeProduto = string.Empty;
        //Para facilitar a busca de produtos para o futuro vamos considerar o Número do Fabricante no nome caso este preenchido.
        if (!string.IsNullOrEmpty(produto.NumFabricante))
            nomeProduto = $"{produto.NumFabricante.Trim()} - FABRICANTE {produto.Marca?.Descricao} - {produto.Descricao.Trim()}";
        else
            nomeProduto = produto.Descricao.Trim();

        string seoKeywords = string.Empty;
        if (!string.IsNullOrEmpty(produto.Aplicacao.Trim()))
            seoKeywords = produto.Aplicacao.Trim();
        // Similar codes are joined with ';' and appended after the application text with ", ",
        // e.g. "X" plus ["a", "b"] gives "X, a;b".
        if (produto.Similares != null && produto.Similares.Count > 0)
        {
            string similares = string.Join(';', produto.Similares.ToArray());
            if (!string.IsNullOrEmpty(seoKeywords))
                seoKeywords = seoKeywords + ", " + similares;
            else
                seoKeywords = similares;
        }
        DateTime? dtTerminoPromocao = null;
        // A promotion end date is required whenever there is a promotional price, and its time is
        // set to 23:59:59 so the promotion lasts through that day.
        if (produto.PrecoPromocional > 0M)
            dtTerminoPromocao = new DateTime(produto.DataTerminoPromocao.Value.Year, produto.DataTerminoPromocao.Value.Month, produto.DataTerminoPromocao.Value.Day, 23, 59, 59);

        // The product is always linked to exactly one category, identified by its local group
        // code.
        string categoria = $"  \"categorias\" : [ \"{produto.CodGrupo}\" ], ";

        StringBuilder json = new StringBuilder();
        json.Append('{');
        // The SKU is sent only when creating the product; updates omit it.
        if (string.IsNullOrEmpty(produto.RefProdutoSite))
            json.Append($"  \"sku\": \"{produto.IdProduto}\",");
        json.Append("  \"tipo\": \"SIMPLES\",");
        json.Append("  \"status\": \"ATIVO\",");
        json.Append("  \"exibir_preco\": \"ATIVO\",");
        json.Append("  \"sob_consulta\": false,");
        json.Append($"  \"tempo_preparacao\" : {produto.Disponibilidade},");
        json.Append($"  \"garantia\" : {produto.Garantia},");
        json.Append($"  \"nome\": {Newtonsoft.Json.JsonConvert.ToString(nomeProduto.Trim())},");
        json.Append($"  \"seo_descricao\": {Newtonsoft.Json.JsonConvert.ToString(nomeProduto.Trim())},");
        if (!string.IsNullOrEmpty(seoKeywords))
            json.Append($"  \"seo_keywords\": {Newtonsoft.Json.JsonConvert.ToString(seoKeywords.Trim())}, ");
        json.Append($"  \"marca\" : \"{produto.CodMarca.Trim()}\",");
        if (categoria.Length > 0)
            json.Append(categoria);
        json.Append($"  \"quantidade_estoque\": {Convert.ToInt32(produto.QuantEstoque)},");
        json.Append($"  \"quantidade_minima_estoque\": {Convert.ToInt32(produto.EstoqueMinimo)},");
        if (!string.IsNullOrEmpty(produto.CodigoBarras))
            json.Append($"  \"codigo_ean\": \"{produto.CodigoBarras}\",");
        if (!string.IsNullOrEmpty(produto.CodigoNCM))
            json.Append($"  \"codigo_ncm\": \"{produto.CodigoNCM}\",");
        json.Append($"  \"descricao\": {Newtonsoft.Json.JsonConvert.ToString(produto.DescricaoCompleta.Trim())},");
        json.Append("  \"precificacao\": {");
        json.Append($"    \"preco_listagem\" : {precoVenda}, ");
        json.Append($"    \"preco_venda\": {precoVenda}");
        json.Append("  }, ");
        // The promotional block is added only for a positive promotional price, and
        // DataInicioPromocao must then have a value.
        if (produto.PrecoPromocional > 0M)
        {
            json.Append("  \"precificacao_promocional\": {");
            json.Append($"   \"preco_promocional\": {precoPromocional},");
            json.Append($"   \"data_inicio\": \"{produto.DataInicioPromocao.Value.ToString("yyyy-MM-dd HH:mm")}\",");
            json.Append($"   \"data_fim\": \"{dtTerminoPromocao.Value.ToString("yyyy-MM-dd HH:mm")}\"");
            json.Append("  }, ");
        }
        json.Append("  \"dimensoes\": {");
        json.Append($"    \"peso\": {peso},");
        json.Append($"    \"altura\": {altura},");
        json.Append($"    \"largura\": {largura},");
        json.Append($"    \"comprimento\": {comprimento}");
        json.Append("  },");
        if (produto.Imagens != null)
        {
            json.Append("  \"imagens\": [");
            int cont = 0;
            foreach (var src in produto.Imagens)
            {
                cont++;
                // The counter leaves out the comma after the last image, so three images produce
                // two separators, and an empty list produces "[ ]".
                if (cont < produto.Imagens.Count)
                    json.Append($"   \"{src}\", ");
                else
                    json.Append($"   \"{src}\"");
            }
            json.Append(" ], ");
        }
        json.Append("  \"marketplace\" : {");
        json.Append("    \"mercadolivre\": true");
        json.Append("  }");
        // The manufacturer number also goes into the configuration block; its leading comma is
        // needed because the marketplace block above has none after it.
        if (!string.IsNullOrEmpty(produto.NumFabricante))
        {
            json.Append(", \"configuracoes\": {");
            json.Append($"    \"codigoAuxiliar\": {Newtonsoft.Json.JsonConvert.ToString(produto.NumFabricante.Trim())}");
            json.Append("  }");
        }
        json.Append('}');
        return json.ToString();
    }

    /// <summary>
    /// Builds the batch stock body with a single entry keyed by the local product id as SKU, with
    /// the quantity converted to int.
    /// </summary>
    private string MontarJsonEstoque(Produto produto)
    {
        StringBuilder json = new StringBuilder();
        json.Append("{ \"dados\": [ {");
        json.Append($"  \"sku\": \"{produto.IdProduto}\",");
        json.Append($"  \"quantidade_estoque\": {Convert.ToInt32(produto.QuantEstoque)}");
        json.Append("  } ] ");
        json.Append('}');
        return json.ToString();
    }

    /// <summary>
    /// Completes a log entry with a zero id, the platform code and the current time, then saves it
    /// and discards any save error, so callers can log without their own try/catch.
    /// </summary>
    private void RegistrarLog(LogIntegracao log)
    {
        log.IdLog = 0;
        log.CodPlataforma = _configJaldaZo.IdPlataforma;
        log.DataLog = DateTime.Now;
        try
        {
            _logIntegracaoRepository.Salvar(log);
        }
        catch { }
    }

    #endregion
}
