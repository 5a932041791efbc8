/*
 * Sends JSON or form bodies through HttpClient instances made by the injected factory and folds
 * each reply into a RetornosApiIXVINIA whose Sucesso, Status, Mensagens and IdSite the caller
 * reads. PutAsync, PostAsync and GetAsync follow one path: read the body as text, treat the
 * success statuses as success, and otherwise parse the body as a dictionary, passing the raw text
 * to TratarErroEnvio when its "code" is not 200. Those three rethrow every exception as a new
 * Exception built from the message text. PostPedidoNovo returns most failures inside the result,
 * GetToken returns all of them that way, and both read replies through dynamic ExpandoObject
 * members. GetEnderecoAsync looks up an address by postal code and fills an EnderecoCepCorreios
 * instead. Calls share no state beyond the two injected dependencies.
 */
using IntegracaoB2B.Common.Models.PortalTrayEcommerce;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Text;
using System.Dynamic;
using System.Collections;
using System.Security.Cryptography;
using System.Web;
using Portal.TrayEcommerce.Helpers;
using System.IO;
using System.Text.Json;
using Portal.TrayEcommerce.Models.ErpWeb;

namespace Portal.TrayEcommerce.Services
{
    /// <summary>
    /// Wraps the HTTP calls to the store API and turns each reply into a RetornosApiIXVINIA.
    /// IdSite carries whatever the caller needs back: a created id, a raw listing, an order, or a
    /// token.
    /// </summary>
    public class UtilService : IUtilService
    {
        public UtilService(IHttpClientFactory httpClientFactory, IConfigTrayEcommerce configTrayEcommerce)
        {
            _httpClientFactory = httpClientFactory;
            _configTrayEcommerce = configTrayEcommerce;
        }

        /// <summary>
        /// Each method creates its own client from this factory, so a header added in one method
        /// does not carry over to another call.
        /// </summary>
        private readonly IHttpClientFactory _httpClientFactory;
        /// <summary>
        /// Supplies the API user and password; only GetToken reads it.
        /// </summary>
        private readonly IConfigTrayEcommerce _configTrayEcommerce;

        /// <summary>
        /// Updates a record with PUT, sending postString as UTF-8 JSON; tabela only feeds the
        /// message text. A 200 reply is reported with Status 200, unlike the 100 that the POST and
        /// GET paths use, and every exception reaches the caller as a rethrown Exception.
        /// </summary>
        public async Task<RetornosApiIXVINIA> PutAsync(string url, string postString, string tabela)
        {
            RetornosApiIXVINIA retornoApiIxvinia = new RetornosApiIXVINIA();

            try
            {
                Uri baseUrl = new Uri(url);
                var client = _httpClientFactory.CreateClient();
                var content = new StringContent(postString, Encoding.UTF8, "application/json");

                // The body is read whatever the status, so that a failed reply can still be parsed
                // for its error details.
                HttpResponseMessage response = client.PutAsync(baseUrl, content).Result;
                Stream respStream = await response.Content.ReadAsStreamAsync();
                string jsonResult = new StreamReader(respStream).ReadToEndAsync().Result;

                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    retornoApiIxvinia.Sucesso = true;
                    retornoApiIxvinia.Status = (int)System.Net.HttpStatusCode.OK;
                    retornoApiIxvinia.Mensagens.Add($"{tabela} atualizado(a) com sucesso!");
                }
                else
                {
                    retornoApiIxvinia.Sucesso = false;
                    // On a non-200 status the body is read as a JSON object with a "code" field:
                    // {"code":404,...} goes to TratarErroEnvio, while {"code":200} is still
                    // reported as success.
                    Dictionary<string, object>? resultado = JsonConvert.DeserializeObject<Dictionary<string, object>>(jsonResult);

                    if (resultado != null)
                    {
                        // A non-numeric code leaves resultadoCode at 0, which differs from 200 and
                        // so takes the TratarErroEnvio branch.
                        int.TryParse(resultado["code"].ToString(), out int resultadoCode);
                        if (resultadoCode != (int)System.Net.HttpStatusCode.OK)
                        {
                            // The whole result is replaced, so the Sucesso set above gives way to
                            // the one TratarErroEnvio builds.
                            retornoApiIxvinia = UtilService.TratarErroEnvio(jsonResult, tabela);
                        }
                        else
                        {
                            retornoApiIxvinia.Sucesso = true;
                            retornoApiIxvinia.Status = (int)System.Net.HttpStatusCode.OK;
                            retornoApiIxvinia.Mensagens.Add($"{tabela} atualizado(a) com sucesso");
                        }
                    }
                    else
                    {
                        // Reached when the body deserializes to null, such as the JSON literal
                        // null, and reported as status 500.
                        retornoApiIxvinia.Sucesso = false;
                        retornoApiIxvinia.Status = (int)System.Net.HttpStatusCode.InternalServerError;
                        retornoApiIxvinia.Mensagens.Add("Retorno API Tray sem informação");
                    }
                }
                return retornoApiIxvinia;
            }
            catch (WebException webEx)
            {
                // With a response attached, Helpers.Utils.TratarWebException supplies the message
                // text; without one only the exception's own message is kept.
                if (webEx.Response != null)
                {
                    throw new Exception($"{Helpers.Utils.TratarWebException(webEx)}");
                } else
                {
                    throw new Exception($"{webEx.Message}");
                }
            }
            catch (Exception ex)
            {
                // Only text survives: the outer message, joined by " - " to the inner message when
                // there is one. The original exception object is not attached, and an exception
                // thrown from the WebException block above is not caught again here.
                if (ex.InnerException != null)
                {
                    throw new Exception($"{ex.Message} - {ex.InnerException.Message}");
                }
                else
                {
                    throw new Exception($"{ex.Message}");
                }
            }
        }
        /// <summary>
        /// Creates a record with POST. Both 200 and 201 count as success, with the internal Status
        /// 100. For every tabela except "imagens" the reply's "id" is returned in IdSite, which is
        /// where callers read the new record's id.
        /// </summary>
        public async Task<RetornosApiIXVINIA> PostAsync(string url, string postString, string tabela)
        {
            RetornosApiIXVINIA retornoApiIxvinia = new RetornosApiIXVINIA();

            try
            {
                Uri baseUrl = new Uri(url);
                var client = _httpClientFactory.CreateClient();
                var content = new StringContent(postString, Encoding.UTF8, "application/json");

                HttpResponseMessage response = client.PostAsync(baseUrl, content).Result;
                Stream respStream = await response.Content.ReadAsStreamAsync();
                string jsonResult = new StreamReader(respStream).ReadToEndAsync().Result;

                if (response.StatusCode == System.Net.HttpStatusCode.OK || response.StatusCode == System.Net.HttpStatusCode.Created)
                {
                    Dictionary<string, object>? resultado = JsonConvert.DeserializeObject<Dictionary<string, object>>(jsonResult);

                    retornoApiIxvinia.Sucesso = true;
                    // 100 is the success code these results use on the POST and GET paths and in
                    // TratarErroEnvio.
                    retornoApiIxvinia.Status = 100;
                    // The comparison ignores case through ToLower: "Imagens" becomes "imagens",
                    // skips the id, and leaves IdSite unset.
                    if (tabela.ToLower() != "imagens")
                    {
                        retornoApiIxvinia.IdSite = resultado["id"].ToString();
                    }
                    retornoApiIxvinia.Mensagens.Add($"{tabela} atualizado(a) com sucesso!");
                }
                else
                {
                    retornoApiIxvinia.Sucesso = false;
                    Dictionary<string, object>? resultado = JsonConvert.DeserializeObject<Dictionary<string, object>>(jsonResult);
                    if (resultado != null)
                    {
                        // A body without "code" yields one message, its "message" value or else
                        // the raw body, and Status stays at its default.
                        if (!resultado.ContainsKey("code"))
                        {
                            if (resultado.ContainsKey("message"))
                            {
                                retornoApiIxvinia.Mensagens.Add(resultado["message"].ToString());
                            }
                            else
                            {
                                retornoApiIxvinia.Mensagens.Add(jsonResult);
                            }
                        }
                        else
                        {
                            int.TryParse(resultado["code"].ToString(), out int resultadoCode);

                            // A non-numeric code parses to 0 and so is treated as an error.
                            if (resultadoCode != 200)
                            {
                                retornoApiIxvinia = UtilService.TratarErroEnvio(jsonResult, tabela);
                            }
                            else
                            {
                                retornoApiIxvinia.Sucesso = true;
                                retornoApiIxvinia.Status = 100;
                                retornoApiIxvinia.Mensagens.Add($"{tabela} atualizado(a) com sucesso");
                            }
                        }

                    }
                    else
                    {
                        retornoApiIxvinia.Sucesso = false;
                        retornoApiIxvinia.Status = (int)System.Net.HttpStatusCode.InternalServerError;
                        retornoApiIxvinia.Mensagens.Add("Retorno API Tray sem informação");
                    }
                }
                return retornoApiIxvinia;
            }
            catch (WebException webEx)
            {
                if (webEx.Response != null)
                {
                    throw new Exception($"{Helpers.Utils.TratarWebException(webEx)}");
                }
                else
                {
                    throw new Exception($"{webEx.Message}");
                }
            }
            catch (Exception ex)
            {
                if (ex.InnerException != null)
                {
                    throw new Exception($"{ex.Message} - {ex.InnerException.Message}");
                }
                else
                {
                    throw new Exception($"{ex.Message}");
                }
            }
        }
        /// <summary>
        /// Posts an order with a caller-supplied bearer token, such as the IdSite returned by
        /// GetToken. Only HTTP 200 counts as success (Status 100); IdSite then holds the reply's
        /// "pedido" member serialized back to JSON text. Any other status sets Status 500.
        /// </summary>
        public async Task<RetornosApiIXVINIA> PostPedidoNovo(string url, string postString, string tabela, string token)
        {
            RetornosApiIXVINIA retorno = new RetornosApiIXVINIA();

            try
            {
                Uri baseUrl = new Uri(url);
                var client = _httpClientFactory.CreateClient();
                var content = new StringContent(postString, Encoding.UTF8, "application/json");
                // The header goes on the default headers of the client just created, so it applies
                // to this request.
                client.DefaultRequestHeaders.Add("Authorization", $"Bearer {token}");

                HttpResponseMessage response = client.PostAsync(baseUrl, content).Result;
                Stream respStream = await response.Content.ReadAsStreamAsync();
                string jsonResult = new StreamReader(respStream).ReadToEndAsync().Result;

                // The body is parsed before the status check so that the switch can read members
                // by name: "pedido" on 200, "mensagem" on 400, "Message" on 401.
                dynamic json = JsonConvert.DeserializeObject<ExpandoObject>(jsonResult);
                if (response.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    retorno.Sucesso = false;
                    retorno.Status = 500;
                }
                else
                {
                    retorno.Sucesso = true;
                    retorno.Status = 100;
                }
                // Statuses other than 200, 400 and 401, for example 201 or 500, add a generic
                // message followed by the raw body.
                switch (response.StatusCode)
                {
                    case System.Net.HttpStatusCode.OK:
                        retorno.IdSite = JsonConvert.SerializeObject(json.pedido);
                        retorno.Mensagens.Add("Pedido gerado com sucesso!");
                        break;
                    case System.Net.HttpStatusCode.BadRequest: // 400
                        retorno.Mensagens.Add(json.mensagem);
                        break;
                    case System.Net.HttpStatusCode.Unauthorized: // 401
                        retorno.Mensagens.Add(json.Message);
                        break;
                    default:
                        retorno.Mensagens.Add("Erro ao processar pedido");
                        retorno.Mensagens.Add(jsonResult);
                        break;
                }
                return retorno;
            }
            catch (WebException webEx)
            {
                // A WebException still propagates to the caller, while any other exception is
                // turned into a returned result below.
                if (webEx.Response != null)
                {
                    throw new Exception(Helpers.Utils.TratarWebException(webEx));
                }
                else
                {
                    throw new Exception(webEx.Message);
                }
            }
            catch (Exception ex)
            {
                // Status 900 marks a failure raised inside this method, such as a parse error or a
                // missing dynamic member, rather than one the server reported. IdSite is cleared.
                retorno.Sucesso = false;
                retorno.Status = 900;
                retorno.IdSite = string.Empty;

                if (ex.InnerException != null)
                {
                    retorno.Mensagens.Add($"{ex.Message} - {ex.InnerException.Message}");
                } else
                {
                    retorno.Mensagens.Add(ex.Message);
                }

                return retorno;
            }
        }
        /// <summary>
        /// Fetches a listing. On 200 or 201 the raw body is put into IdSite unparsed, and the
        /// caller deserializes it.
        /// </summary>
        public async Task<RetornosApiIXVINIA> GetAsync(string url, string tabela)
        {
            RetornosApiIXVINIA retornoApi = new RetornosApiIXVINIA();

            try
            {
                Uri baseUrl = new Uri(url);
                var client = _httpClientFactory.CreateClient();

                HttpResponseMessage response = client.GetAsync(baseUrl).Result;
                Stream respStream = await response.Content.ReadAsStreamAsync();
                string jsonResult = new StreamReader(respStream).ReadToEnd();

                // Parsed before the status check; only the error branch uses the result.
                Dictionary<string, object>? resultado = JsonConvert.DeserializeObject<Dictionary<string, object>>(jsonResult);

                if (response.StatusCode == System.Net.HttpStatusCode.OK || response.StatusCode == System.Net.HttpStatusCode.Created)
                {
                    retornoApi.Sucesso = true;
                    retornoApi.Status = 100;
                    retornoApi.IdSite = jsonResult;
                    retornoApi.Mensagens.Add($"Listagem de {tabela} obtida com sucesso!");
                }
                else
                {
                    retornoApi.Sucesso = false;
                    if (resultado != null)
                    {
                        if (!resultado.ContainsKey("code"))
                        {
                            if (resultado.ContainsKey("message"))
                            {
                                retornoApi.Mensagens.Add(resultado["message"].ToString());
                            }
                            else
                            {
                                retornoApi.Mensagens.Add(jsonResult);
                            }
                        }
                        else
                        {
                            int.TryParse(resultado["code"].ToString(), out int resultadoCode);
                            // A non-success status that carries code 200 sets only Sucesso,
                            // leaving Status and Mensagens at their defaults, while PUT and POST
                            // also add a message in this case.
                            if (resultadoCode != 200)
                            {
                                retornoApi = UtilService.TratarErroEnvio(jsonResult, tabela);
                            }
                            else
                            {
                                retornoApi.Sucesso = true;
                            }
                        }

                    }
                    else
                    {
                        retornoApi.Sucesso = false;
                        retornoApi.Status = (int)System.Net.HttpStatusCode.InternalServerError;
                        retornoApi.Mensagens.Add("Retorno API Tray sem informação!");
                    }
                }

                return retornoApi;
            }
            catch (WebException webEx)
            {
                if (webEx.Response != null)
                {
                    throw new Exception(Helpers.Utils.TratarWebException(webEx));
                }
                else
                {
                    throw new Exception(webEx.Message);
                }
            }
            catch (Exception ex)
            {
                if (ex.InnerException != null)
                {
                    throw new Exception($"{ex.Message} - {ex.InnerException.Message}");
                }
                else
                {
                    throw new Exception($"{ex.Message}");
                }
            }
        }
        /// <summary>
        /// Looks up an address with a GET to a fixed endpoint, with cep appended to the path. It
        /// never throws: any failure returns Sucesso false, a message beginning "Erro ao obter
        /// dados do Cep:", and Dados null.
        /// </summary>
        public async Task<EnderecoCepCorreios> GetEnderecoAsync(string cep)
        {
            EnderecoCepCorreios cepCorreios = new EnderecoCepCorreios();
            try
            {
                Uri baseUrl = new Uri($"{"http://server.example:88/producao/webapi/api/cep/"}{cep}");
                var client = _httpClientFactory.CreateClient();
                HttpResponseMessage response = client.GetAsync(baseUrl).Result;

                Stream respStream = await response.Content.ReadAsStreamAsync();
                string jsonResult = new StreamReader(respStream).ReadToEnd();

                // Fields are read by name: "Message" on error, and CodLocalizacao, Logradouro,
                // Cep, Uf, Bairro and Cidade on success.
                dynamic json = JsonConvert.DeserializeObject<ExpandoObject>(jsonResult);

                if (response.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    cepCorreios.Sucesso = false;
                    cepCorreios.Mensagem = json.Message;
                    cepCorreios.Dados = null;
                }
                else
                {
                    cepCorreios.Sucesso = true;
                    cepCorreios.Mensagem = "Consulta efetuada com sucesso";
                    // Copies the fields one by one into cepCorreios.Dados. Any exception here, as
                    // anywhere in the try, ends in the catch below with Dados set to null.
                    cepCorreios.Dados.CodLocalizacao = json.CodLocalizacao;
                    cepCorreios.Dados.Logradouro = json.Logradouro;
                    cepCorreios.Dados.Cep = json.Cep;
                    cepCorreios.Dados.Uf = json.Uf;
                    cepCorreios.Dados.Bairro = json.Bairro;
                    cepCorreios.Dados.Cidade = json.Cidade;
                }

                return cepCorreios;
            }
            catch (Exception ex)
            {
                cepCorreios.Sucesso = false;
                cepCorreios.Mensagem = $"Erro ao obter dados do Cep: {ex.Message}";
                cepCorreios.Dados = null;
            }

            // Reached only through the catch, since the try block returns on its own.
            return cepCorreios;
        }
        /// <summary>
        /// Requests an access token with a password grant, with the user and password of the
        /// settings. It never throws, and on success the token is returned in IdSite.
        /// </summary>
        public async Task<RetornosApiIXVINIA> GetToken(string url)
        {
            RetornosApiIXVINIA ret = new RetornosApiIXVINIA();

            try
            {
                Uri baseUrl = new Uri(url);
                var client = _httpClientFactory.CreateClient();
                // FormUrlEncodedContent sends this as application/x-www-form-urlencoded, the body
                // of an OAuth 2 password grant, with the extra origem field alongside grant_type,
                // username and password.
                var form = new FormUrlEncodedContent(new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("grant_type", "password"),
                    new KeyValuePair<string, string>("username", _configTrayEcommerce.UsuarioApiIxvinia),
                    new KeyValuePair<string, string>("password", _configTrayEcommerce.SenhaApiIxvinia),
                    new KeyValuePair<string, string>("origem", "ixvinia-api")
                });

                // The HTTP status is not checked; success is judged from the body text alone.
                Stream respStream = await(await client.PostAsync(baseUrl, form)).Content.ReadAsStreamAsync();
                string jsonResult = new StreamReader(respStream).ReadToEnd();

                dynamic json = JsonConvert.DeserializeObject<ExpandoObject>(jsonResult);

                // Failure is decided by a substring test: any body containing the text "error"
                // takes this branch, and its message comes from error_description, as in an OAuth
                // 2 error reply.
                if (jsonResult.Contains("error"))
                {
                    ret.Sucesso = false;
                    ret.Mensagens.Add(json.error_description);
                    ret.IdSite = string.Empty;
                    ret.Status = (int)System.Net.HttpStatusCode.InternalServerError;
                    return ret;
                }

                ret.Sucesso = true;
                ret.Mensagens.Add("Token obtido com sucesso");
                // Status stays at its default on success. The token goes into IdSite, from which a
                // caller can pass it as the token of PostPedidoNovo.
                ret.IdSite = json.access_token.ToString();

                return ret;
            }
            catch (Exception ex)
            {
                ret.Sucesso = false;
                // The list is replaced rather than appended to. If access_token is missing, for
                // example, the "Token obtido com sucesso" already added is dropped and only this
                // error remains.
                ret.Mensagens = new List<string>() { $"Erro ao obter token de acesso: {ex.Message}" };
                ret.Status = (int)System.Net.HttpStatusCode.InternalServerError;
                ret.IdSite = string.Empty;
                return ret;
            }
        }
        /// <summary>
        /// Builds the error result from a body whose "code" the callers have already found not to
        /// be 200, parsing it with System.Text.Json so that values arrive as JsonElement. Codes
        /// 400, 401 and 404 add the "name" text and then the "causes" details; other codes get a
        /// single line with the code and "message". The branches for 200 and for a null body match
        /// the ones in the callers.
        /// </summary>
        private static RetornosApiIXVINIA TratarErroEnvio(string jsonResult, string tabela)
        {
            // Every branch below overwrites this initial Sucesso.
            RetornosApiIXVINIA retorno = new RetornosApiIXVINIA() { Sucesso = true };
            Dictionary<string, object>? resultado = System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, object>>(jsonResult);

            if (resultado != null)
            {
                // JsonElement.ToString gives the value's text, so both 404 and "404" parse to 404.
                int.TryParse(resultado["code"].ToString(), out int resultadoCode);
                if (resultadoCode != 200)
                {
                    retorno.Sucesso = false;
                    retorno.Status = resultadoCode;
                    if (resultadoCode == 400 || resultadoCode == 401 || resultadoCode == 404)
                    {
                        retorno.Mensagens.Add($"HttpStatus Tray: {resultadoCode} - Mensagem: {resultado["name"]}");
                        if (resultado.ContainsKey("causes"))
                        {
                            if (resultado["causes"] != null)
                            {
                                object causas = resultado["causes"];
                                // A causes array such as ["Invalid price","No stock"] becomes
                                // Invalid price,No stock once brackets and quotes are stripped. An
                                // object such as {"Product":{"price":"x"}} is flattened the same
                                // way into {Product:{price:x}}.
                                if (causas is JsonElement)
                                {
                                    retorno.Mensagens.Add(causas.ToString().Replace("[", "").Replace("]", "").Replace("\"", ""));
                                }
                                else
                                {
                                    // For a causes value that is not a JsonElement, its text is
                                    // re-read as an object, and each field under its Product key
                                    // becomes one message.
                                    Dictionary<string, object>? causasJson = System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, object>>(resultado["causes"].ToString());
                                    if (causasJson != null && causasJson.Count > 0 && causasJson.ContainsKey("Product"))
                                    {
                                        Dictionary<string, object>? camposProduto = System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, object>>(causasJson["Product"].ToString());
                                        if (camposProduto != null)
                                        {
                                            foreach (KeyValuePair<string, object> campo in camposProduto)
                                            {
                                                retorno.Mensagens.Add($"Campo: {campo.Key} - Motivo: {campo.Value}");
                                            }
                                        }
                                    }
                                }
                            }

                            // The as casts give null for values of any other type, so these two
                            // blocks add messages only when causes holds a Dictionary<string,
                            // object> or an ArrayList.
                            Dictionary<string, object>? causasDicionario = resultado["causes"] as Dictionary<string, object>;
                            if (causasDicionario != null && causasDicionario.Count > 0 && causasDicionario.ContainsKey("Product"))
                            {
                                retorno.Mensagens.Add("Causa Provável: Produto");
                                Dictionary<string, object>? produto = causasDicionario["Product"] as Dictionary<string, object>;
                                if (produto != null && produto.Count > 0)
                                {
                                    foreach (KeyValuePair<string, object> campo in produto)
                                    {
                                        retorno.Mensagens.Add($"Campo: {campo.Key} - Motivo: {campo.Value}");
                                    }
                                }
                            }

                            ArrayList? causasLista = resultado["causes"] as ArrayList;
                            if (causasLista != null && causasLista.Count > 0)
                            {
                                foreach (object causa in causasLista)
                                {
                                    retorno.Mensagens.Add(causa.ToString());
                                }
                            }
                        }
                    }
                    else
                    {
                        // Codes outside 400, 401 and 404, for example 500 with message Timeout,
                        // produce one line holding the code and the message.
                        retorno.Mensagens.Add($"HttpStatus Tray: {resultado["code"]} - Mensagem: {resultado["message"]}.");
                    }
                }
                else
                {
                    // Reached only if a caller passes a body whose code is 200, and it gives the
                    // same success shape as the callers' own branches.
                    retorno.Sucesso = true;
                    retorno.Status = 100;
                    retorno.Mensagens.Add($"{tabela} atualizado(a) com sucesso");
                }
            }
            else
            {
                // The body deserialized to null, so it is reported as status 500 with no details.
                retorno.Sucesso = false;
                retorno.Status = 500;
                retorno.Mensagens.Add("Retorno API Tray sem informação");
            }

            return retorno;
        }
    }
}
