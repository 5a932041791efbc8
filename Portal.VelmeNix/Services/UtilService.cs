/*
 * Sends JSON bodies to a remote API by PUT and POST, reads from it by GET, and turns each HTTP
 * reply into a RetornosApiIXVINIA holding Sucesso, Status, IdSite and message lines. Each call
 * makes its own HttpClient from the injected factory and attaches the Bearer token found in
 * Utils.ChaveAcessoAtual at that moment, so the token must be set before any call. PUT and POST
 * share the same logic for failed statuses: the body is parsed as a JSON object, and its "error",
 * "status" and "id" keys decide the result. Exceptions leave every public method as plain
 * Exception objects carrying only message text. The private TratarErroEnvio reads a different
 * reply shape, keyed by "code", "name", "message" and "causes".
 */
using System.Collections;
using System.Net;
using System.Text;
using IntegracaoB2B.Common.Models;

namespace Portal.VelmeNix.Services
{
    /// <summary>
    /// Wraps authenticated JSON calls to the store API and maps each reply to a
    /// RetornosApiIXVINIA. Status 900 marks an error reported in the reply body, and 500 a body
    /// that parses to null.
    /// </summary>
    public class UtilService : IUtilService
    {
        /// <summary>
        /// CreateClient returns a new HttpClient on each call, so headers set on one request's
        /// client do not carry into another request.
        /// </summary>
        private readonly IHttpClientFactory _httpClientFactory;
        private readonly IConfiguracaoApi _configuracaoApi;

        public UtilService(
            IHttpClientFactory httpClientFactory,
            IConfiguracaoApi configuracaoApi)
        {
            _httpClientFactory = httpClientFactory;
            _configuracaoApi = configuracaoApi;
        }

        public async Task<RetornosApiIXVINIA> PutAsync(string url, string postString, string tabela)
        {
            var retornoApiIxvinia = new RetornosApiIXVINIA();

            try
            {
                
                var uri = new Uri(url);
                var httpClient = _httpClientFactory.CreateClient();
                // The token is read on every call rather than kept in this class, so a replaced
                // Utils.ChaveAcessoAtual takes effect on the next request.
                httpClient.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", Utils.ChaveAcessoAtual.Access_Token);
                var content = new StringContent(postString, Encoding.UTF8, "application/json");
                var response = httpClient.PutAsync(uri, content).Result;
                string jsonResult = new StreamReader(await response.Content.ReadAsStreamAsync()).ReadToEndAsync().Result;

                // Only HTTP 200 counts as success here, and it reports Status 200, while the
                // success paths elsewhere report 100. A 201 or 204 goes to the else branch and is
                // judged by its body.
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    retornoApiIxvinia.Sucesso = true;
                    retornoApiIxvinia.Status = 200;
                    retornoApiIxvinia.Mensagens.Add(tabela + " atualizado(a) com sucesso!");
                }
                else
                {
                    retornoApiIxvinia.Sucesso = false;

                    Dictionary<string, object> dicRetorno;
                    // A body that deserializes to null, such as the JSON literal null, goes to the
                    // 500 branch. Text that is not a JSON object makes Newtonsoft throw, and the
                    // generic catch rethrows that as a plain Exception.
                    dicRetorno = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(jsonResult);
                    if (dicRetorno != null)
                    {
                        // The "error" and "status" checks are not exclusive: a body with both keys
                        // adds the error line first, then the status lines, and ends with Status
                        // 900. This branch also indexes "error_description", so a body with
                        // "error" but without "error_description" throws KeyNotFoundException.
                        if (dicRetorno.ContainsKey("error"))
                        {
                            var msg = $"{dicRetorno["error"]} - {dicRetorno["error_description"]}"; 
                            retornoApiIxvinia.Mensagens.Add(msg);
                            retornoApiIxvinia.Status = 900;
                        }

                        // Example: {"status":422,"message":"Name required\nPrice invalid"} yields
                        // Sucesso false, Status 900 and the messages "Status: 422", "Name
                        // required" and "Price invalid". A "status" without a "message" key throws
                        // KeyNotFoundException.
                        if (dicRetorno.ContainsKey("status"))
                        {
                            retornoApiIxvinia.Status = 900;
                            retornoApiIxvinia.Mensagens.Add("Status: " + dicRetorno["status"]);

                            // A message with no newline splits into one element that holds the
                            // whole text. With CRLF breaks, each part keeps its trailing carriage
                            // return.
                            var msgs = dicRetorno["message"].ToString()!.Split("\n");

                            if (msgs.Length > 0)
                            {
                                for (var i = 0; i < msgs.Length; i++)
                                {
                                   retornoApiIxvinia.Mensagens.Add(msgs[i]);
                                }
                            }
                            else
                            {
                                retornoApiIxvinia.Mensagens.Add(dicRetorno["message"].ToString()!);
                            }
                        }
                        else if (!dicRetorno.ContainsKey("error"))
                        {
                            // A non-200 reply whose body has neither "status" nor "error" counts
                            // as success with Status 100. It must then carry an "id", which
                            // becomes IdSite.
                            retornoApiIxvinia.Sucesso = true;
                            retornoApiIxvinia.Status = 100;
                            retornoApiIxvinia.IdSite = dicRetorno["id"].ToString();
                            retornoApiIxvinia.Mensagens.Add(tabela + " atualizado(a) com sucesso");
                        }
                    }
                    else
                    {
                        retornoApiIxvinia.Sucesso = false;
                        retornoApiIxvinia.Status = 500;
                        retornoApiIxvinia.Mensagens.Add("Retorno API sem informação");    
                    }
                }

                return retornoApiIxvinia;
            }
            catch (WebException ex)
            {

                // A WebException that carries a response is replaced by an Exception with the text
                // from Utils.TratarWebException. Without a response, the same object is thrown
                // again. The generic clause below handles neither, because a sibling catch of the
                // same try does not see exceptions thrown inside another catch.
                if (ex.Response != null)
                {
                    throw new Exception(Utils.TratarWebException(ex));
                }

                throw ex;
            }
            catch (Exception ex)
            {
                // Any other exception, including KeyNotFoundException and JSON parse errors from
                // above, becomes a plain Exception whose message joins the outer message and the
                // first inner message with " - ". Its type, deeper inner exceptions and stack
                // trace are lost.
                if (ex.InnerException != null)
                {
                    throw new Exception(ex.Message + " - " + ex.InnerException.Message);
                }
                throw new Exception(ex.Message);
            }
        }

        public async Task<RetornosApiIXVINIA> PostAsync(string url, string postString, string tabela)
        {
            var retornoApiIxvinia = new RetornosApiIXVINIA();

            try
            {
                
                var uri = new Uri(url);
                var httpClient = _httpClientFactory.CreateClient();
                httpClient.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", Utils.ChaveAcessoAtual.Access_Token);
                var content = new StringContent(postString, Encoding.UTF8, "application/json");
                var response = httpClient.PostAsync(uri, content).Result;
                string jsonResult = new StreamReader(await response.Content.ReadAsStreamAsync()).ReadToEndAsync().Result;

                // Both 200 and 201 count as success here, and the body must then be a JSON object
                // with an "id" key. A missing key or a null body throws, and the caller sees a
                // plain Exception. Example: a 201 with {"id":57} gives Sucesso true, Status 100
                // and IdSite "57".
                if (response.StatusCode == System.Net.HttpStatusCode.OK || response.StatusCode == System.Net.HttpStatusCode.Created)
                {
                    Dictionary<string, object> dicRetorno;
                    dicRetorno = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(jsonResult);
                    retornoApiIxvinia.Sucesso = true;
                    retornoApiIxvinia.Status = 100;
                    retornoApiIxvinia.IdSite = dicRetorno["id"].ToString();
                    retornoApiIxvinia.Mensagens.Add(tabela + " atualizado(a) com sucesso!");
                }
                else
                {
                    // From here on, the failure handling matches PutAsync, so the two stay
                    // consistent only if both are changed together.
                    retornoApiIxvinia.Sucesso = false;

                    Dictionary<string, object> dicRetorno;
                    dicRetorno = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(jsonResult);
                    if (dicRetorno != null)
                    {
                        if (dicRetorno.ContainsKey("error"))
                        {
                            var msg = $"{dicRetorno["error"]} - {dicRetorno["error_description"]}"; 
                            retornoApiIxvinia.Mensagens.Add(msg);
                            retornoApiIxvinia.Status = 900;
                        }

                        if (dicRetorno.ContainsKey("status"))
                        {
                            retornoApiIxvinia.Status = 900;
                            retornoApiIxvinia.Mensagens.Add("Status: " + dicRetorno["status"]);

                            var msgs = dicRetorno["message"].ToString()!.Split("\n");

                            if (msgs.Length > 0)
                            {
                                for (var i = 0; i < msgs.Length; i++)
                                {
                                   retornoApiIxvinia.Mensagens.Add(msgs[i]);
                                }
                            }
                            else
                            {
                                retornoApiIxvinia.Mensagens.Add(dicRetorno["message"].ToString()!);
                            }
                        }
                        else if (!dicRetorno.ContainsKey("error"))
                        {
                            // As in PutAsync, a failing status whose body lacks both "status" and
                            // "error" is reported as success with Status 100, and its "id" becomes
                            // IdSite.
                            retornoApiIxvinia.Sucesso = true;
                            retornoApiIxvinia.Status = 100;
                            retornoApiIxvinia.IdSite = dicRetorno["id"].ToString();
                            retornoApiIxvinia.Mensagens.Add(tabela + " atualizado(a) com sucesso");
                        }
                    }
                    else
                    {
                        retornoApiIxvinia.Sucesso = false;
                        retornoApiIxvinia.Status = 500;
                        retornoApiIxvinia.Mensagens.Add("Retorno API sem informação");    
                    }
                }

                return retornoApiIxvinia;
            }
            catch (WebException ex)
            {

                if (ex.Response != null)
                {
                    throw new Exception(Utils.TratarWebException(ex));
                }

                throw ex;
            }
            catch (Exception ex)
            {
                if (ex.InnerException != null)
                {
                    throw new Exception(ex.Message + " - " + ex.InnerException.Message);
                }
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Returns the raw body as the only message, whatever the status. Only 200 counts as
        /// success with Status 100; 404 keeps Status 404 and any other status gets 900.
        /// </summary>
        public async Task<RetornosApiIXVINIA> GetAsync(string url)
        {
            
            try
            {
                var ret = new RetornosApiIXVINIA();
                var uri = new Uri(url);
                var httpClient = _httpClientFactory.CreateClient();
                httpClient.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", Utils.ChaveAcessoAtual.Access_Token);
                var response = await httpClient.GetAsync(uri);
                var strRetorno = response.Content.ReadAsStringAsync().Result;
                // Because the body is parsed here, a body that is not valid JSON throws and leaves
                // as a plain Exception, whatever the HTTP status.
                var objRetorno = Newtonsoft.Json.JsonConvert.DeserializeObject<object>(strRetorno);

                if (response.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    // Example: a 404 gives Status 404, while a 401 or a 500 both give 900. Callers
                    // can tell "not found" apart from other failures only by this value.
                    ret.Status = response.StatusCode == System.Net.HttpStatusCode.NotFound ? 404 : 900;
                    ret.Sucesso = false;
                }
                else
                {
                    ret.Sucesso = true;
                    ret.Status = 100;
                }
                
                ret.Mensagens.Add(strRetorno.ToString());

                return ret;
            }
            catch (WebException ex)
            {

                if (ex.Response != null)
                {
                    throw new Exception(Utils.TratarWebException(ex));
                }

                throw ex;
            }
            catch (Exception ex)
            {
                if (ex.InnerException != null)
                {
                    throw new Exception(ex.Message + " - " + ex.InnerException.Message);
                }
                throw new Exception(ex.Message);
            }
        }
        /// <summary>
        /// Decides success from a numeric "code" field in the body rather than from the HTTP
        /// status. A "code" that does not parse as an integer leaves codigo at 0, so it is reported
        /// as Status 0 through the generic message branch. A missing "code", or a missing "name" or
        /// "message" on the branch taken, throws KeyNotFoundException, and this method has no catch
        /// of its own.
        /// </summary>
        private static RetornosApiIXVINIA TratarErroEnvio(string jsonResult, string tabela)
        {
            var retorno = new RetornosApiIXVINIA { Sucesso = true };

            var dicRetorno = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(jsonResult);
            if (dicRetorno != null)
            {
                int.TryParse(dicRetorno["code"].ToString(), out var codigo);
                if (codigo != 200)
                {
                    retorno.Sucesso = false;
                    retorno.Status = codigo;
                    // Only code 400 reads "name" and looks into "causes". Every other non-200 code
                    // builds its single line from "message" instead.
                    if (codigo == 400)
                    {
                        retorno.Mensagens.Add($"HttpStatus Tray: {codigo} - Mensagem: {dicRetorno["name"]}");
                        if (dicRetorno.ContainsKey("causes"))
                        {
                            // When "causes" arrives as a JSON object, it is parsed again, and each
                            // key under its "Product" object becomes one line. Example:
                            // {"Product":{"price":"required"}} adds "Campo: price - Motivo:
                            // required".
                            if (dicRetorno["causes"] != null && dicRetorno["causes"] is Newtonsoft.Json.Linq.JObject)
                            {
                                var causasJson = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(dicRetorno["causes"].ToString()!)!;
                                if (causasJson != null && causasJson.Count > 0 && causasJson.ContainsKey("Product"))
                                {
                                    var dicProd = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(causasJson["Product"].ToString()!);
                                    if (dicProd != null)
                                    {
                                        foreach (var item in dicProd)
                                        {
                                            retorno.Mensagens.Add($"Campo: {item.Key} - Motivo: {item.Value}");

                                        }
                                    }
                                }
                            }

                            var causasDicionario = dicRetorno["causes"] as Dictionary<string, object>;
                            if (causasDicionario != null && causasDicionario.Count > 0 && causasDicionario.ContainsKey("Product"))
                            {
                                retorno.Mensagens.Add("Causa Provável: Produto");
                                var dicProd = causasDicionario["Product"] as Dictionary<string, object>;
                                if (dicProd != null && dicProd.Count > 0)
                                {
                                    foreach (var item in dicProd)
                                    {
                                        retorno.Mensagens.Add($"Campo: {item.Key} - Motivo: {item.Value}");

                                    }
                                }
                            }

                            // When "causes" is a JSON array, each element is added through
                            // JToken.ToString. String elements therefore appear as plain text, and
                            // object elements appear as indented JSON.
                            var causasLista = dicRetorno["causes"] as Newtonsoft.Json.Linq.JArray;
                            if (causasLista != null && causasLista.Count > 0)
                            {
                                foreach (var item in causasLista)
                                {
                                    retorno.Mensagens.Add(item.ToString()!);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Example: {"code":401,"message":"Unauthorized"} gives Sucesso false,
                        // Status 401 and one line that carries both 401 and "Unauthorized".
                        retorno.Mensagens.Add($"HttpStatus Tray: {dicRetorno["code"]} - Mensagem: {dicRetorno["message"]}.");
                    }

                }
                else
                {
                    // A "code" of 200 maps to Status 100, the same success value that PostAsync
                    // and GetAsync report.
                    retorno.Sucesso = true;
                    retorno.Status = 100;
                    retorno.Mensagens.Add(tabela + " atualizado(a) com sucesso");
                }

            }
            else
            {
                // A body that deserializes to null gives Status 500 without reading any key.
                retorno.Sucesso = false;
                retorno.Status = 500;
                retorno.Mensagens.Add("Retorno API Tray sem informação");
            }

            return retorno;
        }
    }
}
