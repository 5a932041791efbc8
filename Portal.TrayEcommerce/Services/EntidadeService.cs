/*
 * Imports customers from the Tray store API and creates matching client records (Entidade) in the
 * IXVINIA repository. GetClientesTray pages through the customer list with
 * ListarClientesTrayPorPagina and gathers the results with PreencherCustomerRetorno. For a single
 * customer, TratarEntidade looks up an existing record by the cleaned CPF or CNPJ. If none exists,
 * it builds a new one, resolves cities by name and state, and fetches each address through
 * GetCustomerAddressPorId to fill the billing fields. It then reserves the next "C" code and
 * inserts the record, writing an IntegracaoTray log entry whenever a new record cannot be
 * inserted. Every Tray call rebuilds its query string from Utils.ChecarValidadeChaveAcesso, so
 * access-key handling stays in that helper.
 */
using IntegracaoB2B.Common.Models.PortalTrayEcommerce;
using Microsoft.Extensions.DependencyInjection;
using Portal.TrayEcommerce.Helpers;
using Portal.TrayEcommerce.Models.ClassesTray;
using Portal.TrayEcommerce.Models.ErpWeb;
using Portal.TrayEcommerce.Repository.ErpWeb;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;
using static System.Net.WebRequestMethods;

namespace Portal.TrayEcommerce.Services
{
    /// <summary>
    /// Holds no mutable state of its own; every call reads the API and repositories fresh, so
    /// instances can be shared across requests as long as the injected services allow it.
    /// </summary>
    public class EntidadeService : IEntidadeService
    {
        private readonly IHttpClientFactory _httpClientFactory;
        private readonly IConfigTrayEcommerce _configTrayEcommerce;
        private readonly IUtilService _utilService;
        private readonly IChaveAcessoService _chaveAcessoService;
        private readonly IEntidadeRepository _entidadeRepository;
        /// <summary>
        /// Resolves a city name plus state into an IXVINIA city id, both for the main address and
        /// the billing address.
        /// </summary>
        private readonly ICidadeRepository _cidadeRepository;
        private readonly IIntegracaoTrayRepository _integracaoTrayRepository;

        public EntidadeService(
            IHttpClientFactory httpClientFactory, 
            IConfigTrayEcommerce configTrayEcommerce, 
            IUtilService utilService,
            IChaveAcessoService chaveAcessoService,
            IEntidadeRepository entidadeRepository, 
            ICidadeRepository cidadeRepository,
            IIntegracaoTrayRepository integracaoTrayRepository
            )
        {
            _httpClientFactory = httpClientFactory;
            _configTrayEcommerce = configTrayEcommerce;
            _utilService = utilService;
            _chaveAcessoService = chaveAcessoService;
            _entidadeRepository = entidadeRepository;
            _cidadeRepository = cidadeRepository;
            _integracaoTrayRepository = integracaoTrayRepository;
        }
        
        /// <summary>
        /// The loop starts with total=1 and offset=0, so the first page is always requested. It
        /// then adopts page, total and offset from each response and stops once the reported offset
        /// is no longer below the reported total. Any failure is rewrapped with a prefix and only
        /// the original message.
        /// </summary>
        public async Task<List<CustomerObj>> GetClientesTray()
        {
            var customerRetorno = new List<CustomerObj>();
            try
            {
                int page = 0, total = 1, offset = 0;
                while (offset < total)
                {
                    // page is incremented before the request and then overwritten with the page
                    // the API reports, so the next pass asks for the page after the one actually
                    // returned.
                    page++;
                    var objCustomersTray = ListarClientesTrayPorPagina(page);
                    page = objCustomersTray.paging.page;
                    total = objCustomersTray.paging.total;
                    offset = objCustomersTray.paging.offset;
                    PreencherCustomerRetorno(objCustomersTray, customerRetorno);
                }
                return customerRetorno;
            }
            catch (Exception ex)
            {
                throw new Exception("Erro ao listar Clientes da Tray: " + ex.Message);
            }
        }

        /// <summary>
        /// Issues a GET to /customers/{id} with the access-key parameters and unwraps the Customer
        /// from the ObjectCustomer envelope. It returns null for a non-OK status, and any exception
        /// is rethrown as a plain Exception carrying only its message.
        /// </summary>
        public async Task<Customer> GetClienteTrayPorId(string id)
        {
            try
            {
                string json;
                List<string> querystring = Utils.ChecarValidadeChaveAcesso(_chaveAcessoService);

                // The access-key parameters come back as "name=value" strings and are joined with
                // "&" into the query string.
                string stringListData = string.Join("&", querystring.ToArray());
                var webRequestListData = WebRequest.Create($"{_configTrayEcommerce.UrlApiTray}/customers/{id}?{stringListData}");
                webRequestListData.Credentials = CredentialCache.DefaultCredentials;

                var response = await webRequestListData.GetResponseAsync();
                if (((HttpWebResponse)response).StatusCode != HttpStatusCode.OK)
                {
                    return null;
                }

                var reader = new StreamReader(response.GetResponseStream());
                json = reader.ReadToEnd();
                reader.Close();
                response.Close();
                return JsonSerializer.Deserialize<ObjectCustomer>(json).Customer;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }

        }

        /// <summary>
        /// Same request pattern as GetClienteTrayPorId against /customers/addresses/{id}, but the
        /// JSON is deserialized directly as CustomerAddress with no envelope. TratarEntidade calls
        /// this once per address listed on a customer.
        /// </summary>
        public async Task<CustomerAddress> GetCustomerAddressPorId(string idAddress)
        {
            try
            {
                string json;
                List<string> querystring = Utils.ChecarValidadeChaveAcesso(_chaveAcessoService);

                string stringListData = string.Join("&", querystring.ToArray());
                var webRequestListData = WebRequest.Create($"{_configTrayEcommerce.UrlApiTray}/customers/addresses/{idAddress}?{stringListData}");
                webRequestListData.Credentials = CredentialCache.DefaultCredentials;

                var response = await webRequestListData.GetResponseAsync();
                if (((HttpWebResponse)response).StatusCode != HttpStatusCode.OK)
                {
                    return null;
                }

                var reader = new StreamReader(response.GetResponseStream());
                json = reader.ReadToEnd();
                reader.Close();
                response.Close();

                return JsonSerializer.Deserialize<CustomerAddress>(json);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }

        }

        /// <summary>
        /// Returns a RetornosApiIXVINIA whose first message describes the outcome. It reports
        /// status 200 when the client already exists or was inserted, and 400 when the insert
        /// returns false or anything throws. Both failure paths write an IntegracaoTray log, and
        /// that save happens outside any guard, so a logging error reaches the caller.
        /// </summary>
        public async Task<RetornosApiIXVINIA> TratarEntidade(Customer customer)
        {
            RetornosApiIXVINIA ret = new RetornosApiIXVINIA();
            try
            {
                string documentoLimpo =  string.Empty;
                string tipoPessoa =  string.Empty;
                string nomeCliente =  string.Empty;
                string docNumero =  string.Empty;
                string telefone =  string.Empty;
                string telefoneFixo =  string.Empty;
                int idCidadeEnd =  0;
                int idCidadeCob = 0;

                // type "0" is handled as an individual (CPF, RG, phone as residential). Any other
                // value, including an unexpected one, takes the company branch. A null type throws
                // here and ends in the catch block with status 400.
                if (customer.type.Equals("0")) //pessoa Fisica
                {
                    // Strips punctuation from the CPF, so "123.456.789-09" becomes "12345678909",
                    // matching the stored format used by GetEntidadePorCnpj.
                    documentoLimpo = !String.IsNullOrEmpty(customer.cpf) ? customer.cpf.Replace(".", "").Replace("-", "") : string.Empty;
                    tipoPessoa = "Fisica";
                    nomeCliente = customer.name;
                    docNumero = !String.IsNullOrEmpty(customer.rg) ? customer.rg : string.Empty;
                    telefone = !String.IsNullOrEmpty(customer.phone) ? customer.phone : string.Empty;
                }
                else
                {
                    // The CNPJ also loses "/", so "12.345.678/0001-90" becomes "12345678000190".
                    // The company name falls back to the personal name when company_name is empty.
                    documentoLimpo = !String.IsNullOrEmpty(customer.cnpj) ? customer.cnpj.Replace(".", "").Replace("/", "").Replace("-", "") : string.Empty;
                    tipoPessoa = "Juridica";
                    nomeCliente = !String.IsNullOrEmpty(customer.company_name) ? customer.company_name : customer.name;
                    docNumero = !String.IsNullOrEmpty(customer.state_inscription) ? customer.state_inscription : string.Empty;
                    telefoneFixo = !String.IsNullOrEmpty(customer.phone) ? customer.phone : string.Empty;
                }

                // Duplicate detection relies only on the cleaned document number, so a customer
                // already imported returns success without touching the repository further.
                Entidade entidade = _entidadeRepository.GetEntidadePorCnpj(documentoLimpo);

                if (entidade != null)
                {
                    ret.Sucesso = true;
                    ret.Status = 200;
                    ret.Mensagens.Add("Cliente Tray Id " + customer.id.ToString() + " já cadastrado. Código IXVINIA: " + entidade.IdEntidade);
                    return ret;
                }

                // An unparseable or missing birth date leaves conversaoData false, and
                // DataFundacao is then stored as null instead of DateTime.MinValue.
                bool conversaoData = DateTime.TryParse(customer.birth_date, out DateTime dataFundacao);

                // When the city is missing or not found, idCidadeEnd keeps its initial 0 and the
                // record is saved with IdCidade 0.
                if (!String.IsNullOrEmpty(customer.city))  //se o objeto contiver cidade, vai tentar localizar pelo nome e UF a cidade no IXVINIA
                {
                    Cidade objCidade = _cidadeRepository.GetLayoutCidadePorNomeUF(customer.city, customer.state);
                    if (objCidade != null)
                    {
                        idCidadeEnd = objCidade.IdCidade;
                    }
                }


                // Optional text fields are normalized to string.Empty rather than null. The
                // billing fields start empty and IdCidadeCob starts null, so a customer without a
                // billing address is still inserted with blank billing data.
                entidade = new Entidade
                {
                    IdEntidade = string.Empty,
                    TipoContribuinte = _entidadeRepository.GetTipoContribuintePadrao(),
                    IdTipoEntidade = "C",
                    RazaoSocial = nomeCliente,
                    NomeFantasia = string.Empty,
                    TipoPessoa = tipoPessoa,
                    NumCNPJ = documentoLimpo,
                    NumInscricaoEstadual = docNumero,
                    NumInscricaoMunicipal = string.Empty,
                    DataFundacao = conversaoData ? dataFundacao : null,
                    DataCadastro = DateTime.Now,
                    Logradouro = !String.IsNullOrEmpty(customer.address) ? customer.address : string.Empty,
                    Numero = !String.IsNullOrEmpty(customer.number) ? customer.number : string.Empty,
                    Complemento = !String.IsNullOrEmpty(customer.complement) ? customer.complement : string.Empty,
                    Bairro = !String.IsNullOrEmpty(customer.neighborhood) ? customer.neighborhood : string.Empty,
                    CEP = !String.IsNullOrEmpty(customer.zip_code) ? customer.zip_code : string.Empty,
                    IdCidade = idCidadeEnd,
                    TelefoneCom1 = telefoneFixo,
                    TelefoneCom2 = string.Empty,
                    TelefoneRes = telefone,
                    TelefoneCel = !String.IsNullOrEmpty(customer.cellphone) ? customer.cellphone : string.Empty,
                    Email = !String.IsNullOrEmpty(customer.email) ? customer.email : string.Empty,
                    LogradouroCob = string.Empty,
                    NumeroCob = string.Empty,
                    ComplementoCob = string.Empty,
                    BairroCob = string.Empty,
                    CEPCob = string.Empty,
                    TelefoneCob = string.Empty,
                    IdCidadeCob = null
                };

                //tentar percorrer os endereços do cliente para salvar em IXVINIA
                foreach (var custAddr in customer.CustomerAddress)
                {
                    // Each address lookup is isolated: a failed request or bad JSON for one
                    // address is swallowed, and the loop moves on so the client is still inserted.
                    try
                    {
                        CustomerAddress objCustAdd = await GetCustomerAddressPorId(custAddr.id);
                        // Only addresses of type "0" fill the billing fields. When several
                        // qualify, the last one processed overwrites the earlier ones.
                        if((objCustAdd != null) && (objCustAdd.type != null) && objCustAdd.type.Equals("0")) //Customer Addresses: 0 - Cobrança / 1- Entrega
                        {
                            if (!String.IsNullOrEmpty(objCustAdd.city))  //se o objeto contiver cidade, vai tentar localizar pelo nome e UF a cidade no IXVINIA
                            {
                                Cidade objCidadeCob = _cidadeRepository.GetLayoutCidadePorNomeUF(objCustAdd.city, objCustAdd.state);
                                if (objCidadeCob != null)
                                {
                                    idCidadeCob = objCidadeCob.IdCidade;
                                }
                            }

                            entidade.LogradouroCob = !String.IsNullOrEmpty(objCustAdd.address) ? objCustAdd.address : string.Empty;
                            entidade.NumeroCob = !String.IsNullOrEmpty(objCustAdd.number) ? objCustAdd.number : string.Empty;
                            entidade.ComplementoCob = !String.IsNullOrEmpty(objCustAdd.complement) ? objCustAdd.complement : string.Empty;
                            entidade.BairroCob = !String.IsNullOrEmpty(objCustAdd.neighborhood) ? objCustAdd.neighborhood : string.Empty;
                            entidade.CEPCob = !String.IsNullOrEmpty(objCustAdd.zip_code) ? objCustAdd.zip_code : string.Empty;
                            entidade.TelefoneCob = string.Empty;
                            entidade.IdCidadeCob = idCidadeCob;
                        }
                    }catch
                    {

                    }
                    
                }

                // The code is reserved only after every lookup has succeeded, just before the
                // insert. For example, a next number of 42 yields "C000042".
                int idEntRetorno = _entidadeRepository.GetObterProximoCodigo("C");
                entidade.IdEntidade = "C" + idEntRetorno.ToString().PadLeft(6, '0');

                // A false return from Incluir is treated as a handled failure: status 400, a
                // message naming the reserved code, and a log entry that records that code as
                // IdRegistroIxvinia.
                if (!_entidadeRepository.Incluir(entidade))
                {
                    ret.Sucesso = false;
                    ret.Status = 400;
                    ret.Mensagens.Add("Erro ao incluir Entidade " + customer.name + " - Código: " + entidade.IdEntidade);
                    //salvar log
                    IntegracaoTray log = new IntegracaoTray
                    {
                        DataHora = DateTime.Now,
                        IdRegistroTray = customer.id,
                        IdRegistroIxvinia = entidade.IdEntidade,
                        Mensagem = ret.Mensagens[0],
                        TipoIntegracao = "Entidade"
                    };
                    // This save is called directly rather than through RegistrarLog, so a save
                    // error reaches the caller.
                    _integracaoTrayRepository.Salvar(log);

                    return ret;
                }

                ret.Sucesso = true;
                ret.Status = 200;
                ret.Mensagens.Add("Entidade Tray " + customer.name + " salva com sucesso: Código: " + entidade.IdEntidade);
                return ret;
            }
            catch (Exception ex)
            {
                // Exceptions from any earlier step land here. The log keeps the Tray id but an
                // empty IXVINIA id, since no record is known to exist.
                ret.Sucesso = false;
                ret.Status = 400;
                ret.Mensagens.Add("Erro ao incluir Cliente Tray: " + customer.name + ": " + ex.Message);
                //salvar log
                IntegracaoTray log = new IntegracaoTray
                {
                    DataHora = DateTime.Now,
                    IdRegistroTray = customer.id,
                    IdRegistroIxvinia = string.Empty,
                    Mensagem = ret.Mensagens[0],
                    TipoIntegracao = "Entidade"
                };
                _integracaoTrayRepository.Salvar(log);
                return ret;
            }

        }

        /// <summary>
        /// Looks up the postal code through IUtilService, blocking on the task with .Result, then
        /// maps the returned city and UF to an IXVINIA city. It returns null when the lookup
        /// reports no success, and rethrows other errors with a prefixed message.
        /// </summary>
        private Cidade ObterCidadePorCep(int cep)  
        {
            try
            {
                EnderecoCepCorreios enderecoCep = _utilService.GetEnderecoAsync(cep.ToString()).Result;

                if (enderecoCep.Sucesso)
                {
                    return _cidadeRepository.GetLayoutCidadePorNomeUF(enderecoCep.Dados.Cidade, enderecoCep.Dados.Uf);
                }
                else
                    return null;
            }
            catch (Exception ex)
            {
                throw new Exception("Erro ao obter cidade por Cep: " + ex.Message);
            }
        }

        /// <summary>
        /// Stamps the log with the current time and suppresses any save error, so a logging failure
        /// cannot interrupt the caller.
        /// </summary>
        private void RegistrarLog(IntegracaoTray log)
        {
            log.DataHora = DateTime.Now;
            try
            {
                _integracaoTrayRepository.Salvar(log);
            }catch
            {
                //oculta
            }
        }

        /// <summary>
        /// Fetches one page of up to 50 customers synchronously. The page parameter is added only
        /// from page 2 onward, so the first request relies on the API's default first page. A
        /// non-OK status returns null.
        /// </summary>
        private CustomersTray ListarClientesTrayPorPagina(int pagina)
        {
            try
            {
                string json;
                int itensPorPagina = 50;
                List<string> querystring = Utils.ChecarValidadeChaveAcesso(_chaveAcessoService);
                // The value is URL-encoded for safety in the query string, even though a number
                // needs no escaping.
                querystring.Add("limit" + "=" + System.Web.HttpUtility.UrlEncode(itensPorPagina.ToString()));
                if (pagina > 1)
                {
                    querystring.Add("page" + "=" + System.Web.HttpUtility.UrlEncode(pagina.ToString()));
                }

                string stringListData = string.Join("&", querystring.ToArray());
                var webRequestListData = WebRequest.Create(_configTrayEcommerce.UrlApiTray + "/customers/?" + stringListData);
                webRequestListData.Credentials = CredentialCache.DefaultCredentials;

                var response = webRequestListData.GetResponse();
                if (((HttpWebResponse)response).StatusCode != HttpStatusCode.OK)
                {
                    return null;
                }

                var reader = new StreamReader(response.GetResponseStream());
                json = reader.ReadToEnd();
                reader.Close();
                response.Close();
                return JsonSerializer.Deserialize<CustomersTray>(json)!;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// A null page is ignored. Otherwise each entry's inner Customer is appended in API order,
        /// so results accumulate across pages into the caller's list.
        /// </summary>
        private void PreencherCustomerRetorno(CustomersTray? objCustomersTray, List<CustomerObj> customerRetorno)
        {
            if (objCustomersTray == null)
            {
                return;
            }
            foreach (var item in objCustomersTray.Customers)
            {
                customerRetorno.Add(item.Customer);
            }
        }
    }
}
