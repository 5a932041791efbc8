using IntegracaoB2B.Common.Models.PortalWix;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Portal.Wix.Models.ErpWeb;
using Portal.Wix.Repository.ErpWeb;

namespace Portal.Wix.Services
{
    /// <summary>
    /// Envia os produtos do ERP para a loja Wix (catálogo v1 e estoque v2) e lista os produtos da
    /// loja. Toda falha é gravada em Cli_LogIntegracaoWix e o produto fica como não atualizado.
    /// </summary>
    public class ProdutoService : IProdutoService
    {
        //Produto sem variações no Wix tem uma única variante com este id
        private const string IdVariantePadrao = "00000000-0000-0000-0000-000000000000";

        private readonly IConfigWix _configWix;
        private readonly IUtilService _utilService;
        private readonly ICli_LogIntegracaoWixRepository _cliLogIntegracaoWixRepository;

        public ProdutoService(IConfigWix configWix, IUtilService utilService, ICli_LogIntegracaoWixRepository cli_LogIntegracaoWixRepository)
        {
            _configWix = configWix;
            _utilService = utilService;
            _cliLogIntegracaoWixRepository = cli_LogIntegracaoWixRepository;
        }

        /// <summary>
        /// Lista os produtos da loja. MensagemRetorno traz o retorno da loja como ela o devolve.
        /// </summary>
        public async Task<ResultIntegracaoWix> GetProdutosSite()
        {
            var ret = new ResultIntegracaoWix
            {
                Sucesso = false,
                ExisteProximaPagina = false,
                QuantidadeRegistros = 0,
                TotalAtualizados = 0,
                MensagemRetorno = string.Empty
            };

            try
            {
                var url = $"{_configWix.UrlApiWix}/stores/v1/products/query";
                var retorno = await _utilService.PostAsync(url, "{\"query\":{\"paging\":{\"limit\":100}}}");

                ret.Sucesso = retorno.Sucesso;
                if (retorno.Sucesso)
                {
                    var json = JObject.Parse(retorno.IdSite);
                    ret.QuantidadeRegistros = json["products"]?.Count() ?? 0;
                    ret.ExisteProximaPagina = (json.Value<int?>("totalResults") ?? 0) > ret.QuantidadeRegistros;
                    ret.MensagemRetorno = retorno.IdSite;
                }
                else
                {
                    ret.MensagemRetorno = $"{string.Join(", ", retorno.Mensagens)} {retorno.IdSite}";
                }
            }
            catch (Exception ex)
            {
                ret.Sucesso = false;
                ret.MensagemRetorno = ex.Message;
            }

            return ret;
        }

        /// <summary>
        /// Atualiza o preço e o estoque do produto já cadastrado na loja (RefProdutoSite).
        /// </summary>
        public async Task<bool> AtualizarPreco(Produto produto)
        {
            var json = JsonConvert.SerializeObject(new
            {
                product = new
                {
                    priceData = new { price = produto.PrecoVenda }
                }
            });

            try
            {
                var url = $"{_configWix.UrlApiWix}/stores/v1/products/{produto.RefProdutoSite}";
                var retorno = await _utilService.PatchAsync(url, json);

                if (!retorno.Sucesso)
                {
                    RegistrarLog(produto, $"Erro ao atualizar Preço do Produto no site: {string.Join(", ", retorno.Mensagens)} {retorno.IdSite}", json);
                    return false;
                }
            }
            catch (Exception ex)
            {
                RegistrarLog(produto, "Erro ao atualizar Preço do Produto no site: " + ex.Message, json);
                return false;
            }

            return await AtualizarEstoque(produto);
        }

        /// <summary>
        /// Cadastra o produto na loja e devolve o mesmo produto com RefProdutoSite (id da loja) e
        /// Atualizado. Depois do cadastro envia o estoque; uma falha no estoque é gravada no log,
        /// mas o produto segue como atualizado para que o id da loja seja gravado no anúncio.
        /// </summary>
        public async Task<Produto> IncluirProduto(Produto produto)
        {
            produto.Atualizado = false;

            //O peso no WIX deve ser maior que zero, então peso zero não é enviado
            var json = JsonConvert.SerializeObject(new
            {
                product = new
                {
                    name = produto.Titulo,
                    productType = "physical",
                    priceData = new { price = produto.PrecoVenda },
                    costAndProfitData = new { itemCost = produto.CustoLiquido },
                    weight = produto.PesoBruto > 0 ? produto.PesoBruto : (decimal?)null,
                    brand = produto.NomeMarca
                }
            }, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });

            try
            {
                var url = $"{_configWix.UrlApiWix}/stores/v1/products";
                var retorno = await _utilService.PostAsync(url, json);

                if (!retorno.Sucesso)
                {
                    RegistrarLog(produto, $"Erro ao incluir Produto no site: {string.Join(", ", retorno.Mensagens)} {retorno.IdSite}", json);
                    return produto;
                }

                produto.RefProdutoSite = JObject.Parse(retorno.IdSite)["product"]["id"].ToString();
                produto.Atualizado = true;
            }
            catch (Exception ex)
            {
                RegistrarLog(produto, "Erro ao incluir Produto no site: " + ex.Message, json);
                return produto;
            }

            await AtualizarEstoque(produto);

            return produto;
        }

        private async Task<bool> AtualizarEstoque(Produto produto)
        {
            var json = JsonConvert.SerializeObject(new
            {
                inventoryItem = new
                {
                    trackQuantity = true,
                    variants = new[]
                    {
                        new { variantId = IdVariantePadrao, quantity = Convert.ToInt32(Math.Truncate(produto.QuantEstoque ?? 0)) }
                    }
                }
            });

            try
            {
                var url = $"{_configWix.UrlApiWix}/stores/v2/inventoryItems/product/{produto.RefProdutoSite}";
                var retorno = await _utilService.PatchAsync(url, json);

                if (retorno.Sucesso)
                {
                    return true;
                }

                RegistrarLog(produto, $"Erro ao atualizar Estoque do Produto no site: {string.Join(", ", retorno.Mensagens)} {retorno.IdSite}", json);
            }
            catch (Exception ex)
            {
                RegistrarLog(produto, "Erro ao atualizar Estoque do Produto no site: " + ex.Message, json);
            }

            return false;
        }

        private void RegistrarLog(Produto produto, string mensagemErro, string json)
        {
            var cli_LogIntegracaoWix = new Cli_LogIntegracaoWix
            {
                DataLog = DateTime.Now,
                TipoIntegracao = TipoIntegracaoEnum.Produto,
                FlagSucesso = false,
                MensagemErro = mensagemErro,
                XmlDadosEntrada = string.Empty,
                JsonDadosEntrada = json,
                IdRegistroGerado = 0,
                IdOrigem = produto.IdProduto.ToString()
            };

            _cliLogIntegracaoWixRepository.SalvarLog(cli_LogIntegracaoWix);
        }
    }
}
