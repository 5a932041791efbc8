/*
 * Sends GET, POST and PUT requests with JSON bodies to the store API and runs a postal-code
 * lookup, turning each HTTP response into a RetornosApiIxvinia that callers read through Sucesso,
 * Status, IdSite and Mensagens. Every store call builds a fresh client from the injected factory
 * and attaches the configured user and password as request headers, while the postal-code lookup
 * sends no credentials. POST and the first PUT method read success, message and produto_id from
 * the JSON reply, and both GET methods hand back the raw body in IdSite. Store calls rethrow
 * failures as plain exceptions, whereas the postal-code lookup reports them inside its result.
 */
using IntegracaoB2B.Common.Models.PortalCommercePlus;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using System.Linq;
using System.Net;
using System.Text;

namespace Portal.CommercePlus.Services
{
    /// <summary>
    /// Wraps calls to the store API and reports each outcome in a RetornosApiIxvinia. The Status
    /// values used here are 100 for success, 110 for an empty body, 500 for a reported error and
    /// 900 for a failed postal-code lookup.
    /// </summary>
    public class UtilService : IUtilService
    {
        /// <summary>
        /// Source of a new HttpClient for each request; no client is kept between calls, so headers
        /// added to one request's client never pile up on the next.
        /// </summary>
        private readonly IHttpClientFactory _httpClientFactory;
        /// <summary>
        /// Supplies LoginUserName and LoginPassword, which every store call sends as the User and
        /// Password headers.
        /// </summary>
        private IConfigCommercePlus? _configCommercePlus;

        public UtilService(IHttpClientFactory httpClientFactory, IConfigCommercePlus configCommercePlus)
        {
            _httpClientFactory = httpClientFactory;
            _configCommercePlus = configCommercePlus;
        }

        /// <summary>
        /// Performs an authenticated GET and succeeds only on HTTP 200 with a non-empty body; the
        /// JSON is returned as text rather than mapped to a type.
        /// </summary>
        public async Task<RetornosApiIxvinia> GetAsync(string url)
        {
            RetornosApiIxvinia retorno = new();
            try
            {
                Uri uri = new Uri(url);
                var client = _httpClientFactory.CreateClient();
                client.DefaultRequestHeaders.Add("User", _configCommercePlus.LoginUserName);
                client.DefaultRequestHeaders.Add("Password", _configCommercePlus.LoginPassword);

                // Result blocks until the response arrives; a send failure surfaces wrapped in an
                // AggregateException, which the general catch below turns into a message built
                // from it and its inner exception.
                HttpResponseMessage response = client.GetAsync(uri).Result;
                string respostaSerializada = await response.Content.ReadAsStringAsync();

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    if (!string.IsNullOrEmpty(respostaSerializada))
                    {
                        // Parsing checks that the body is JSON; a 200 reply whose body is not JSON
                        // throws here and leaves through the general catch instead of yielding a
                        // result.
                        dynamic json = JsonConvert.DeserializeObject(respostaSerializada);

                        retorno.Sucesso = true;
                        retorno.Status = 100;
                        // IdSite carries the whole response text, not an id, so callers must
                        // deserialize it themselves.
                        retorno.IdSite = respostaSerializada;
                    }
                    else
                    {
                        retorno.Sucesso = false;
                        retorno.Status = 110;
                        retorno.Mensagens.Add("Nenhum retorno devolvido. Vazio!");
                    }
                }
                else
                {
                    // Any status other than 200, including 201 or 204, counts as an error here,
                    // and the body is dropped.
                    retorno.Sucesso = false;
                    retorno.Status = 500;
                    retorno.Mensagens.Add("Retorno com erro sem mensagens definidas!");
                }

                return retorno;
            }
            catch (WebException ex)
            {
                // A WebException that carries a response is rethrown with text from
                // Utils.TratarWebException, and one without a response is rethrown as it is. These
                // throws skip the general handler below, because sibling catch clauses don't catch
                // each other's exceptions.
                if (ex.Response != null)
                {
                    throw new Exception(Utils.TratarWebException(ex));
                }
                else
                {
                    throw ex;
                }
            }
            catch (Exception ex)
            {
                // Everything else, including errors from JSON parsing and dynamic member access,
                // becomes a plain Exception whose message joins the outer and inner messages with
                // a dash. For an AggregateException from Result, that is the aggregate text, then
                // the first inner error's text. The original type and stack trace are not kept.
                if (ex.InnerException != null)
                {
                    throw new Exception(ex.Message + " - " + ex.InnerException.Message);
                }
                else
                {
                    throw new Exception(ex.Message);
                }
            }
        }

        /// <summary>
        /// Posts postString as UTF-8 JSON and maps the store's success, message and produto_id
        /// fields onto the result.
        /// </summary>
        public async Task<RetornosApiIxvinia> PostAsync(string url, string postString, string tabela)
        {
            RetornosApiIxvinia retorno = new();
            try
            {
                Uri uri = new Uri(url);
                var client = _httpClientFactory.CreateClient();
                client.DefaultRequestHeaders.Add("User", _configCommercePlus.LoginUserName);
                client.DefaultRequestHeaders.Add("Password", _configCommercePlus.LoginPassword);
                StringContent content = new StringContent(postString, Encoding.UTF8, "application/json");

                HttpResponseMessage response = client.PostAsync(uri, content).Result;
                StreamReader streamReader = new(await response.Content.ReadAsStreamAsync());
                string respostaSerializada = streamReader.ReadToEnd();

                // Both 200 and 201 are parsed as a JSON reply, and the reply must carry a message
                // field, since a missing one makes the ToString call below throw.
                if (response.StatusCode == HttpStatusCode.OK || response.StatusCode == HttpStatusCode.Created)
                {
                    dynamic json = JsonConvert.DeserializeObject(respostaSerializada);

                    // The dynamic success value is converted to bool here and decides which branch
                    // runs below.
                    retorno.Sucesso = json.success;

                    string jsonMessage = json.message.ToString();
                    if (retorno.Sucesso)
                    {
                        // produto_id is optional on success; without it, IdSite keeps the value it
                        // had when the result was created.
                        if (((JObject)json).ContainsKey("produto_id"))
                            retorno.IdSite = json.produto_id;

                        retorno.Status = 100;
                    }
                    else if (jsonMessage.Contains("SKU já cadastrado"))
                    {
                        // A rejection because the SKU is already registered is treated as success
                        // and takes the product id from the same reply, so posting an existing
                        // product ends like a first post.
                        retorno.IdSite = json.produto_id;
                        retorno.Sucesso = true;
                        retorno.Status = 100;
                    }
                    else
                    {
                        retorno.Status = 500;
                    }

                    // The store's message is added on every branch of a 200 or 201 reply, failures
                    // included, so Mensagens explains a Status of 500.
                    retorno.Mensagens.Add(jsonMessage);
                }
                else
                {
                    // Other HTTP codes pass straight into Status; for example, a 404 gives Status
                    // 404 with Sucesso false and no message.
                    retorno.Status = (int)response.StatusCode;
                    retorno.Sucesso = false;
                }

                return retorno;
            }
            catch (WebException ex)
            {
                if (ex.Response != null)
                {
                    throw new Exception(Utils.TratarWebException(ex));
                }
                else
                {
                    throw ex;
                }
            }
            catch (Exception ex)
            {
                if (ex.InnerException != null)
                {
                    throw new Exception(ex.Message + " - " + ex.InnerException.Message);
                }
                else
                {
                    throw new Exception(ex.Message);
                }
            }
        }

        /// <summary>
        /// Follows the same flow as PostAsync but with a PUT and without the duplicate-SKU case, so
        /// any reply with success false becomes Status 500.
        /// </summary>
        public async Task<RetornosApiIxvinia> PutAsync(string url, string postString, string tabela)
        {
            RetornosApiIxvinia retorno = new();
            try
            {
                Uri uri = new Uri(url);
                var client = _httpClientFactory.CreateClient();
                client.DefaultRequestHeaders.Add("User", _configCommercePlus.LoginUserName);
                client.DefaultRequestHeaders.Add("Password", _configCommercePlus.LoginPassword);

                StringContent content = new StringContent(postString, Encoding.UTF8, "application/json");

                HttpResponseMessage response = client.PutAsync(uri, content).Result;
                StreamReader streamReader = new(await response.Content.ReadAsStreamAsync());
                string? respostaSerializada = streamReader.ReadToEnd();

                if (response.StatusCode == HttpStatusCode.OK || response.StatusCode == HttpStatusCode.Created)
                {
                    dynamic json = JsonConvert.DeserializeObject(respostaSerializada);

                    retorno.Sucesso = json.success;

                    string jsonMessage = json.message.ToString();
                    if (retorno.Sucesso)
                    {
                        // On the dynamic JSON object, ContainsKey is bound at run time to the
                        // JObject method, which PostAsync reaches through an explicit cast.
                        if (json.ContainsKey("produto_id"))
                            retorno.IdSite = json.produto_id;

                        retorno.Status = 100;
                    }
                    else
                    {
                        retorno.Status = 500;
                    }

                    retorno.Mensagens.Add(jsonMessage);
                }
                else
                {
                    retorno.Status = (int)response.StatusCode;
                    retorno.Sucesso = false;
                }

                return retorno;
            }
            catch (WebException ex)
            {
                if (ex.Response != null)
                {
                    throw new Exception(Utils.TratarWebException(ex));
                }
                else
                {
                    throw ex;
                }
            }
            catch (Exception ex)
            {
                if (ex.InnerException != null)
                {
                    throw new Exception(ex.Message + " - " + ex.InnerException.Message);
                }
                else
                {
                    throw new Exception(ex.Message);
                }
            }
        }

        /// <summary>
        /// Looks up a postal code without credentials and never throws for request failures; the
        /// outcome is always reported in the returned result.
        /// </summary>
        public async Task<RetornosApiIxvinia> GetDadosCepAsync(string cep)
        {
            // Starts as a failed result with Status 900, so both the non-200 path and the catch
            // can return it unchanged apart from a message.
            RetornosApiIxvinia retorno = new()
            {
                IdSite = string.Empty,
                Status = 900,
                Sucesso = false
            };

            try
            {
                // The code is appended to the path exactly as given, with no encoding or format
                // check.
                Uri uri = new Uri("http://api-server.example:88/producao/webapi/api/cep/" + cep);
                var client = _httpClientFactory.CreateClient();

                HttpResponseMessage response = client.GetAsync(uri).Result;
                string respostaSerializada = await response.Content.ReadAsStringAsync();

                if (response.StatusCode != HttpStatusCode.OK)
                {
                    retorno.Mensagens.Add($"Erro ao obter dados do cep: {cep}");
                    return retorno;
                }

                retorno.Sucesso = true;
                retorno.Status = 100;
                retorno.Mensagens.Add("Consulta efetuada com sucesso!");
                // As in GetAsync, IdSite holds the raw response body rather than an id.
                retorno.IdSite = respostaSerializada;

                return retorno;
            }
            catch (Exception ex)
            {
                // The message names the postal code and the exception text, and Status stays at
                // 900.
                retorno.Mensagens.Add($"Erro ao obter dados do cep: {cep}: {ex.Message}");
                return retorno;
            }
        }


       
        /// <summary>
        /// Sends an authenticated PUT with a JSON body and judges the outcome on the HTTP code
        /// alone: 200 or 201 is success, and anything else is failure. Only Sucesso and a fixed
        /// message are set, while Status and IdSite keep whatever values RetornosApiIxvinia starts
        /// with.
        /// </summary>
        public async Task<RetornosApiIxvinia> PutSetarIdPedidoIxviniaNoSite(string url, string postString)
        {
            RetornosApiIxvinia retorno = new RetornosApiIxvinia();
            try
            {
                Uri uri = new Uri(url);
                var client = _httpClientFactory.CreateClient();
                client.DefaultRequestHeaders.Add("User", _configCommercePlus.LoginUserName);
                client.DefaultRequestHeaders.Add("Password", _configCommercePlus.LoginPassword);

                StringContent content = new StringContent(postString, Encoding.UTF8, "application/json");

                HttpResponseMessage response = client.PutAsync(uri, content).Result;
                StreamReader streamReader = new(await response.Content.ReadAsStreamAsync());
                string? respostaSerializada = streamReader.ReadToEnd();

                // The reply text read above plays no part in this decision; a 200 reply is
                // reported as an update even if its body describes a failure.
                if (response.StatusCode == HttpStatusCode.OK || response.StatusCode == HttpStatusCode.Created)
                {
                    retorno.Sucesso = true;
                    retorno.Mensagens.Add("Pedido atualizado com sucesso na CommercePlus");
                }
                else
                {

                    retorno.Sucesso = false;
                    retorno.Mensagens.Add("Pedido não foi atualizado na CommercePlus");
                }

                return retorno;
            }
            catch (WebException ex)
            {
                if (ex.Response != null)
                {
                    throw new Exception(Utils.TratarWebException(ex));
                }
                else
                {
                    throw ex;
                }
            }
            catch (Exception ex)
            {
                if (ex.InnerException != null)
                {
                    throw new Exception(ex.Message + " - " + ex.InnerException.Message);
                }
                else
                {
                    throw new Exception(ex.Message);
                }
            }
        }



    }
}
