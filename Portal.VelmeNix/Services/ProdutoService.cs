/*
 * Sends products that are pending sync to a remote API and computes per-item taxes for an order
 * request. The remote ids are stored on each product as small JSON strings: IdSite as
 * {"ProductId":n} and IdEstoque as {"EstoqueId" : n}. BuscarProduto and BuscarIdEstoque build
 * these strings, and MontarJsonProduto and AtualizarEstoqueAsync parse them back.
 * ProcessarIntegracaoPRITAVIK drives each product through four steps: find its product id, find
 * its stock id, then create or update the stock, then mark it synced. Failed API calls are written
 * to the integration log repository. CalcularImpostos shares the freight out by item value before
 * asking the repository for tax values.
 */
using System;
using System.Globalization;
using Newtonsoft.Json;
using Dapper;
using System.Text;
using System.Threading.Tasks;

using Portal.VelmeNix.Models.Ixvinia2003;
using Portal.VelmeNix.Repository.Ixvinia2003;
using IntegracaoB2B.Common.Models.PortalVelmeNix;
using IntegracaoB2B.Common.Helpers;
using System.Dynamic;
using System.Collections.Generic;

namespace Portal.VelmeNix.Services
{
	/// <summary>
	/// Keeps no state of its own apart from the injected services, so every call reads fresh data
	/// from the repositories and the remote API.
	/// </summary>
	public class ProdutoService : IProdutoService
	{
		#region Declaração de campos

		/// <summary>
		/// Supplies the API base URL and the warehouse id that are sent when stock is created.
		/// </summary>
		private readonly IConfigVelmeNix _configVelmeNix;
		private readonly IUtilService _utilService;
		private readonly IChaveAcessoService _chaveAcessoService;

		private readonly IProdutoRepository _produtoRepository;
		private readonly IIntegracaoPRITAVIKLogRepository _integracaoPRITAVIKLogRepository;
		private readonly IEntidadeRepository _entidadeRepository;

		#endregion Declaração de campos

		#region Construtor

		public ProdutoService(
			IConfigVelmeNix configVelmeNix,
			IUtilService utilService,
			IChaveAcessoService chaveAcessoService,
			IProdutoRepository produtoRepository,
			IIntegracaoPRITAVIKLogRepository integracaoPRITAVIKLogRepository,
			IEntidadeRepository entidadeRepository
			)
		{
			_configVelmeNix = configVelmeNix;
			_utilService = utilService;
			_chaveAcessoService = chaveAcessoService;
			_produtoRepository = produtoRepository;
			_integracaoPRITAVIKLogRepository = integracaoPRITAVIKLogRepository;
			_entidadeRepository = entidadeRepository;
		}

		#endregion Construtor

		#region Métodos Públicos

		/// <summary>
		/// Never throws: any exception, including one rethrown by the lookup or stock helpers,
		/// becomes a result with ExisteProximaPagina false and the message prefixed.
		/// ExisteProximaPagina is true whenever the batch held at least one product, so a caller
		/// can keep calling until a batch comes back empty.
		/// </summary>
		public async Task<ResultIntegracaoPRITAVIK> ProcessarIntegracaoPRITAVIK()
        {
			try
            {
				var retorno = new ResultIntegracaoPRITAVIK() { ExisteProximaPagina = false, MensagemErro = string.Empty };

				List<Produto> produtos;
				// Blocks on the repository task instead of awaiting it.
				produtos = _produtoRepository.GetLayoutProdutos().Result;

				if (produtos != null)
                {
					retorno.QuantidadeRegistros = produtos.Count;
					retorno.ExisteProximaPagina = (produtos.Count > 0);
                }                

				if (produtos == null || produtos?.Count == 0)
					retorno.ExisteProximaPagina = false;

				List<string> items = new List<string>();

				// The access key is checked once before the loop, and only when there is at least
				// one product to send.
				if(produtos.Count > 0)
					Utils.ChecarValidadeChaveAcesso(_chaveAcessoService);

				foreach (var produto in produtos)
				{
					// A product with no IdSite is looked up by brand and part code. If none is
					// found, its listing is inactivated and the product is skipped. It is marked
					// as synced only when the inactivation reports success.
					if (string.IsNullOrEmpty(produto.IdSite))
                    { 
						produto.IdSite = BuscarProduto(produto);

						if (string.IsNullOrEmpty(produto.IdSite))
						{
							var inativado = _produtoRepository.InativarAnuncio(produto);

							if (!inativado)
								continue;

							_produtoRepository.AtualizarSincProduto(produto);
							continue;
						}
                    }

					bool atualizarAnuncio = false;

					// atualizarAnuncio records that the stock id was only just found, so
					// AtualizarEstoqueAsync will save it through AtualizarAnuncio.
					if(string.IsNullOrEmpty(produto.IdEstoque) && !string.IsNullOrEmpty(produto.IdSite))
                    {
						produto.IdEstoque = BuscarIdEstoque(produto.IdSite);

						if (!string.IsNullOrEmpty(produto.IdEstoque))
							atualizarAnuncio = true;
					}
						
                    RetornosApiIXVINIA retProdPRITAVIK;
                    // With no stock id a stock record is created, otherwise the existing one is
                    // updated. A null API response makes either helper throw, which ends the whole
                    // run through the outer catch.
                    if (string.IsNullOrEmpty(produto.IdEstoque))
						retProdPRITAVIK = await CriarEstoqueAsync(produto);            
					else
						retProdPRITAVIK = await AtualizarEstoqueAsync(produto, atualizarAnuncio);		

					// Only a successful call marks the product synced and adds its IdProduto to
					// CodigosAtualizados. On failure, each message is appended with " - ", so
					// errors from several products build up in one string, e.g. "a - b - c".
					if (retProdPRITAVIK.Sucesso)
					{
						_produtoRepository.AtualizarSincProduto(produto);
						retorno.CodigosAtualizados.Add(produto.IdProduto.ToString());
					}
					else
					{
						foreach (var msg in retProdPRITAVIK.Mensagens)
						{
							if(string.IsNullOrEmpty(retorno.MensagemErro))
								retorno.MensagemErro = msg;
							else
								retorno.MensagemErro += " - " + msg;
						}						
					}
				}

				return retorno;
			}
			catch (Exception ex)
            {
				return new ResultIntegracaoPRITAVIK() { ExisteProximaPagina = false, MensagemErro = "Erro ao integrar Produtos! " + ex.Message };
			}
		}

		/// <summary>
		/// Posts the MontarJsonProduto body to the products endpoint. A non-null failed response is
		/// written as one log entry, with its messages joined by " - ". A WebException becomes a
		/// failed result with status 500, and any other exception becomes one with status 900
		/// carrying its message.
		/// </summary>
		private async Task<RetornosApiIXVINIA> ProcessarProdutoPRITAVIK(Produto produtoIxvinia, List<string> items)
        {
			try
			{
				string json = MontarJsonProduto(produtoIxvinia);

				string joinedItems = string.Join("&", items.ToArray());

				var apiBaseUrl = _configVelmeNix.UrlApiVelmeNix;
				var url = apiBaseUrl + "products";

				var retProdPRITAVIK = await _utilService.PostAsync(url, json, "Produto");

				if (retProdPRITAVIK != null && !retProdPRITAVIK.Sucesso)
                {
					var integracaoLog = new IntegracaoPRITAVIKLog

					{
						DataHora = DateTime.Now,
						TipoIntegracao = "Produto",
						IdRegistroPRITAVIK = produtoIxvinia.IdSite,
						IdRegistroIxvinia = produtoIxvinia.IdProduto.ToString()
					};

					foreach (var item in retProdPRITAVIK.Mensagens)
					{
						if (string.IsNullOrEmpty(integracaoLog.Mensagem))
							integracaoLog.Mensagem = item;
						else
							integracaoLog.Mensagem += " - " + item;
					}

					_integracaoPRITAVIKLogRepository.Salvar(integracaoLog);
				}

				return retProdPRITAVIK;
			}
			catch (System.Net.WebException webEx)
			{
				var retProdPRITAVIK = new RetornosApiIXVINIA() { Sucesso = false };

				// When the exception carries a response, it is handed to Utils.TratarWebException
				// and no message is added here. Otherwise the exception's own message is added.
				if (webEx.Response != null)
				{
					retProdPRITAVIK.Status = 500;

					Utils.TratarWebException(webEx);
				}
				else
				{
					retProdPRITAVIK.Status = 500;
					retProdPRITAVIK.Mensagens.Add(webEx.Message);
				}

				return retProdPRITAVIK;
			}
			catch (Exception ex)
			{
				return new RetornosApiIXVINIA() { Sucesso = false, Status = 900, Mensagens = { ex.Message } };
			}
		}

		/// <summary>
		/// Reads a dynamic request with empresa, num_pedido, cliente, valor_frete and itens, where
		/// each item has item, pre_unit and qtde. Returns an ExpandoObject whose status is "ok" or
		/// "error". Every failure path, exceptions included, sets mensagem and returns rather than
		/// throwing.
		/// </summary>
		public object CalcularImpostos(dynamic objRequest)
		{
			// All fields are set up front, so error responses have the same shape as successful
			// ones.
			dynamic retCalc = new ExpandoObject();

			retCalc.empresa = String.Empty;
			retCalc.num_pedido = 0;
			retCalc.cliente = String.Empty;
			retCalc.mensagem = String.Empty;
			retCalc.status = String.Empty;
			retCalc.itens = String.Empty;

            try
            {
				Utils.ChecarValidadeChaveAcesso(_chaveAcessoService);

				List<dynamic> itens;
                try
                {
					// The try catches a request that has no itens member. `as` gives null when
					// itens is not a List<dynamic>, and the check below rejects that.
					itens = objRequest.itens as List<dynamic>;
				}
				catch(Exception ex)
                {
					retCalc.mensagem = "Erro ao obter os itens do requisição enviada. " + ex.Message;
					retCalc.status = "error";
					return retCalc;
				}

				if(itens == null || itens.Count == 0)
                {
					retCalc.mensagem = "Nenhum item encontrado pra calcular imposto";
					retCalc.status = "error";
					return retCalc;
				}

				List<dynamic> itensRetorno = new List<dynamic>();

				retCalc.empresa = objRequest.empresa;
				retCalc.num_pedido = objRequest.num_pedido;
				retCalc.cliente = objRequest.cliente;

                long cnpjCpfCliente = 0;
                // The document number has ".", "/" and "-" stripped before parsing, e.g.
                // "1.234/5-6" becomes 123456. A failed parse leaves 0, which is rejected next.
                long.TryParse(objRequest.cliente.ToString().Replace(".", "").Replace("/", "").Replace("-", ""), out cnpjCpfCliente);

                if (cnpjCpfCliente == 0)
				{
					retCalc.mensagem = "Número do CNPJ/CPF do cliente inválido ou não informado!";
					retCalc.status = "error";

					return retCalc;
				}

				var entidade = _entidadeRepository.GetEntidadeByCnpj(cnpjCpfCliente);

				if (entidade == null)
				{
					retCalc.mensagem = "Cliente não cadastrado!";
					retCalc.status = "error";

					return retCalc;
				}
				if(itens == null || itens?.Count == 0)
				{
					retCalc.mensagem = "Nenhum item encontrado na requisição!";
					retCalc.status = "error";

					return retCalc;
				}

				// totalProdutos adds up pre_unit * qtde over all items. It has to be complete
				// before the second loop, because each item's freight share is divided by it.
				decimal totalFrete = DynamicUtil.ToDecimal(objRequest.valor_frete, true);
				decimal totalProdutos = 0;
				decimal proporcaoFrete = 0;

				foreach (var item in itens)
					totalProdutos += DynamicUtil.ToDecimal(item.pre_unit, true) * DynamicUtil.ToInt(item.qtde, true);

                foreach (var item in itens)
                {
					dynamic itemCalc = new ExpandoObject();
					itemCalc.item = item.item;

					itemCalc.st = string.Empty;
					itemCalc.ipi = string.Empty;
					itemCalc.base_icms = string.Empty;
					itemCalc.valor_icms = string.Empty;

					var numFabricante = DynamicUtil.ToString(item.item);

					decimal itemTotal = DynamicUtil.ToDecimal(item.pre_unit, true) * DynamicUtil.ToInt(item.qtde, true);
					decimal itemFreteTotal = 0;

					if(totalFrete > 0) //O valor de Frete deve ser rateado entre os produtos de acordo com o valor de cada item para calcular o imposto ST.
					{
						// Example: freight 10 and items worth 30 and 70 give shares 0.3 and 0.7,
						// so 3.00 and 7.00. Each share is rounded to 2 places on its own. If
						// freight is positive but totalProdutos is 0, the division throws and the
						// outer catch returns an error.
						proporcaoFrete = (itemTotal / totalProdutos);
						itemFreteTotal = Math.Round(totalFrete * proporcaoFrete, 2);
					}

					// The item's part code is mapped to an internal product code, where 0 means no
					// match. An unmatched item returns zero st and ipi and leaves the ICMS fields
					// empty.
					var codProduto = _produtoRepository.GetCodProdutoByNumFabricante(numFabricante);

					if (codProduto == 0)
					{
						itemCalc.st = "0.000000";
						itemCalc.ipi = "0.000000";

						itensRetorno.Add(itemCalc);
					}
					else
					{
						//Buscar Calculos
						var impostos = _produtoRepository.CalcularImpostos(codProduto, entidade.Codigo, itemTotal, itemFreteTotal);

						// When there is no tax result, all four values are returned as zero.
						if (impostos == null)
						{
							itemCalc.st = "0.000000";
							itemCalc.ipi = "0.000000";
							itemCalc.base_icms = "0.000000";
							itemCalc.valor_icms = "0.000000";

							itensRetorno.Add(itemCalc);
						}
						else
						{
							// Each value gets six decimals and the invariant culture, so the
							// decimal point is always ".", e.g. 12.5 becomes "12.500000".
							itemCalc.st = DynamicUtil.ToDecimal(impostos.ValorSubTrib, true).ToString("0.000000", CultureInfo.InvariantCulture);
							itemCalc.ipi = DynamicUtil.ToDecimal(impostos.ValorIPI, true).ToString("0.000000", CultureInfo.InvariantCulture);
							itemCalc.base_icms = DynamicUtil.ToDecimal(impostos.ValorBaseICM, true).ToString("0.000000", CultureInfo.InvariantCulture);
							itemCalc.valor_icms = DynamicUtil.ToDecimal(impostos.ValorICM, true).ToString("0.000000", CultureInfo.InvariantCulture);

							itensRetorno.Add(itemCalc);
						}
					}
				} //fim for

				retCalc.mensagem = "Impostos calculados com sucesso!";
				retCalc.status = "ok";
				retCalc.itens = itensRetorno;

				return retCalc;
			}
            catch (Exception ex)
            {
				retCalc.mensagem = "Erro ao processar cálculo de imposto: " + ex.Message;
				retCalc.status = "error";

				return retCalc;
			}
		}

		#endregion Métodos Públicos

		#region Métodos Privados

		/// <summary>
		/// Builds the body for creating stock by concatenating strings. IdSite must be the
		/// {"ProductId":n} JSON that BuscarProduto produces. The price uses two decimals with the
		/// invariant culture, and the warehouse id comes from configuration.
		/// </summary>
		private string MontarJsonProduto(Produto produtoIxvinia)
		{
			// A null, zero or negative quantity is sent as "0", e.g. -3 becomes "0".
			var qtdEstoq = produtoIxvinia.QuantEstoque > 0 ? produtoIxvinia.QuantEstoque.ToString() : "0";

			dynamic roProdUpdated = JsonConvert.DeserializeObject(produtoIxvinia.IdSite);

			StringBuilder stringBuilder = new StringBuilder();

			stringBuilder.Append("{ ");
			stringBuilder.Append($"\"productId\" : {roProdUpdated.ProductId.ToString()},");
			stringBuilder.Append("\"warehouseId\": " + $"{_configVelmeNix.WharehouseId}" + ", ");
			stringBuilder.Append("\"quantity\": " + $"{qtdEstoq}" + ", ");
			stringBuilder.Append("\"price\": " + $"{produtoIxvinia.PrecoVenda?.ToString("0.00", CultureInfo.InvariantCulture)}" + ", ");
			stringBuilder.Append("\"virtualQuantity\": 0, ");
			stringBuilder.Append("\"leadTime\": 0,");
			stringBuilder.Append("\"byRequest\": false, ");
			stringBuilder.Append("\"partCode\": " + $"\"{produtoIxvinia.NumFabricante}\"" + "");
			stringBuilder.Append('}');

			return stringBuilder.ToString();
		}

		/// <summary>
		/// Searches products/find by trimmed brand and part code, both URL-escaped, with
		/// composition fixed to UNITARY. On success it wraps the found id as {"ProductId":123}. Any
		/// failed response returns empty, which makes the caller inactivate the listing. Exceptions
		/// are rethrown and end the run.
		/// </summary>
		private string BuscarProduto(Produto produtoIxvinia)
        {
			try
			{
				var url = $"{_configVelmeNix.UrlApiVelmeNix}/products/find?brand={Uri.EscapeDataString(produtoIxvinia.NomeMarca.Trim())}&composition=UNITARY&partCode={Uri.EscapeDataString(produtoIxvinia.NumFabricante)}";

				var response = _utilService.GetAsync(url).Result;

                if (response.Sucesso)
                {
					// On success the first message holds the response body.
					dynamic result = JsonConvert.DeserializeObject(response.Mensagens[0]);

					var id = "{\"";
					id += "ProductId";
					id += "\":";
					id += result.id;
					id += "}";

					return id;
				}				

				return string.Empty;
			}
			catch(Exception ex)
            {
				throw ex;
            }
		}

		/// <summary>
		/// A 404 means the product has no stock yet and returns an empty string, so the caller
		/// creates one. Any other failed lookup throws with all messages, one per line. The
		/// exception is not caught in the loop, so it ends the whole run.
		/// </summary>
		private string BuscarIdEstoque(string productId)
        {
            try
            {
				dynamic itemProduto = JsonConvert.DeserializeObject(productId);

				// productId is the IdSite JSON, and its ProductId value goes into the stocks/find
				// path.
				var url = string.Format("{0}/stocks/find/{1}", _configVelmeNix.UrlApiVelmeNix, itemProduto.ProductId);

				var response = _utilService.GetAsync(url).Result;

				if (response.Status == 404)
					return string.Empty;

                if (!response.Sucesso)
                {
					var errorMsg = new StringBuilder();

					foreach (var msg in response.Mensagens)
					{
						errorMsg.AppendLine(msg);
					}
					throw new Exception(errorMsg.ToString());
				}
					

				dynamic result = JsonConvert.DeserializeObject(response.Mensagens[0]);

				// Only the first stock entry's id is used. If there is no "stock" key or it holds
				// no entry, an empty string is returned and the caller creates a new stock record.
				if (result["stock"] != null && result["stock"].HasValues)
                {
					// The id is wrapped as {"EstoqueId" : 456}, the shape AtualizarEstoqueAsync
					// reads back.
					var resultEstoque = result["stock"][0]["id"].ToString();

					string estoqueId = "{\"EstoqueId\" : ";

					estoqueId += resultEstoque;
					estoqueId += "}";

					return estoqueId;
				}					

				return string.Empty;
			}
            catch (Exception ex)
            {
				throw ex ;
            }
		}

		/// <summary>
		/// POSTs the MontarJsonProduto body to /stocks. On success, response.IdSite holds the new
		/// stock id. It is stored in IdEstoque and saved with AtualizarAnuncio, so later runs
		/// update the stock instead of creating it again. A failure is logged and returned. A null
		/// response is logged and then thrown.
		/// </summary>
		private async Task<RetornosApiIXVINIA> CriarEstoqueAsync(Produto produto)
		{
			try
			{
				string json = MontarJsonProduto(produto);

				var url = _configVelmeNix.UrlApiVelmeNix + "/stocks";

				var response = await _utilService.PostAsync(url, json, "Produto");

				if(response != null)
                {
					if (!response.Sucesso)
					{
						string idRegistroPRITAVIK = produto.IdSite;

						// The ProductId is pulled out only when IdSite looks like JSON; otherwise
						// the raw IdSite is logged.
						if (!string.IsNullOrEmpty(produto.IdSite) && produto.IdSite.Contains("{"))
						{
							dynamic idSiteJson = JsonConvert.DeserializeObject(produto.IdSite);
							idRegistroPRITAVIK = idSiteJson.ProductId.ToString();
						}

						var integracaoLog = new IntegracaoPRITAVIKLog
						{
							DataHora = DateTime.Now,
							TipoIntegracao = "Produto",
							IdRegistroPRITAVIK = idRegistroPRITAVIK,
							IdRegistroIxvinia = $"{produto.IdProduto}"
						};

						foreach (var item in response.Mensagens)
						{
							if (string.IsNullOrEmpty(integracaoLog.Mensagem))
								integracaoLog.Mensagem = item;
							else
								integracaoLog.Mensagem += " - " + item;
						}

						_integracaoPRITAVIKLogRepository.Salvar(integracaoLog);
					}
					else
					{
						produto.IdEstoque = "{\"EstoqueId\" : " + response.IdSite + " }";
						_produtoRepository.AtualizarAnuncio(produto);
					}

					return response;
				}

				string prodId;

				if (!string.IsNullOrEmpty(produto.IdSite) && produto.IdSite.Contains("{"))
				{
					dynamic idSiteJson = JsonConvert.DeserializeObject(produto.IdSite);
					prodId = idSiteJson.ProductId.ToString();
				}
				else
					prodId = produto.IdSite;

				var integr = new IntegracaoPRITAVIKLog
				{
					DataHora = DateTime.Now,
					TipoIntegracao = "Produto",
					IdRegistroPRITAVIK = prodId,
					IdRegistroIxvinia = $"{produto.IdProduto}",
					Mensagem = "Retorno de Criação do Estoque foi vazio!"
				};

				_integracaoPRITAVIKLogRepository.Salvar(integr);
				throw new Exception(integr.Mensagem);
			}
			catch (Exception ex)
			{
				throw ex;
			}			
		}

		/// <summary>
		/// Sends a PUT to /stocks/{EstoqueId} with quantity, price and part code; the body has no
		/// productId or warehouseId, unlike the create body. IdSite and IdEstoque must both be JSON
		/// holding ProductId and EstoqueId. A failure is logged with type "Estoque" and with
		/// "IdProduto/IdEstoque" as the local id.
		/// </summary>
		private async Task<RetornosApiIXVINIA> AtualizarEstoqueAsync(Produto produto, bool atualizarAnuncio)
		{
			try
			{
				// A null quantity is sent as 0, but a negative one is sent as it is, unlike
				// MontarJsonProduto, which sends 0 for it.
				var intQtdEstoque = produto.QuantEstoque ?? 0;

				var qtdEstoque = intQtdEstoque.ToString();

				dynamic roProdUpdated = JsonConvert.DeserializeObject(produto.IdSite);
				var idProduct = roProdUpdated.ProductId;

				dynamic roEstDownloaded = JsonConvert.DeserializeObject(produto.IdEstoque);
				var idEstoque = roEstDownloaded.EstoqueId;

				var json = new StringBuilder();

				json.Append("{ \"quantity\" : " + $"{qtdEstoque}" + ", ");
				json.Append("\"price\": " + $"{produto.PrecoVenda?.ToString("0.00", CultureInfo.InvariantCulture)}" + ", ");
				json.Append("\"virtualQuantity\": 0, ");
				json.Append("\"leadTime\": 0,");
				json.Append("\"byRequest\": false, ");
				json.Append("\"partCode\": " + $"\"{produto.NumFabricante}\"" + "");
				json.Append('}');

				var url = string.Format("{0}/stocks/{1}", _configVelmeNix.UrlApiVelmeNix, idEstoque);

				var response = await _utilService.PutAsync(url, json.ToString(), "Produto");

                if (response != null)
                {
					if (!response.Sucesso)
                    {
						var integracaoLog = new IntegracaoPRITAVIKLog
						{
							DataHora = DateTime.Now,
							TipoIntegracao = "Estoque",
							IdRegistroPRITAVIK = idProduct,
							IdRegistroIxvinia = $"{produto.IdProduto}/{produto.IdEstoque}"
						};

						foreach (var item in response.Mensagens)
						{
							if (string.IsNullOrEmpty(integracaoLog.Mensagem))
								integracaoLog.Mensagem = item;
							else
								integracaoLog.Mensagem += " - " + item;
						}

						_integracaoPRITAVIKLogRepository.Salvar(integracaoLog);
					}

					// Saves a stock id found by BuscarIdEstoque whether or not the PUT succeeded.
					if(atualizarAnuncio)
						_produtoRepository.AtualizarAnuncio(produto);

					return response;
				}

				// A null response is logged with the raw IdSite and then thrown, which ends the
				// run through ProcessarIntegracaoPRITAVIK's catch.
				var integr = new IntegracaoPRITAVIKLog
				{
					DataHora = DateTime.Now,
					TipoIntegracao = "Produto",
					IdRegistroPRITAVIK = produto.IdSite ?? string.Empty,
					IdRegistroIxvinia = $"{produto.IdProduto}",
					Mensagem = "Retorno de Atualização do Estoque foi vazio!"
				};

				_integracaoPRITAVIKLogRepository.Salvar(integr);
				throw new Exception(integr.Mensagem);

			}
            catch (Exception ex)
            {
				throw ex ;
            }
		}
        #endregion Métodos Privados
    }
}
