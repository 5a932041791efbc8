/*
 * Sends GET, POST, PUT and DELETE requests to the platform API and reduces each response to a
 * RetornoApiJaldaZo with the status code, a success flag and messages. Each call takes a new
 * client from the factory, attaches Accept, X-Api-Key and X-User-Email headers from the shared
 * configuration, blocks on the send and awaits the body. The accepted success codes differ by
 * verb: GET 200, POST 200 or 201, PUT 200, 201 or 204, and DELETE any 2xx. GET, POST and PUT
 * rethrow failures as a plain Exception with message text, while DELETE lets exceptions reach the
 * caller unchanged.
 */
using System.Dynamic;
using System.Net;
using IntegracaoB2B.Common.Helpers;
using IntegracaoB2B.Common.Models.PortalJaldaZo;
using Newtonsoft.Json;

namespace Portal.JaldaZo.Services
{
    /// <summary>
    /// Issues one HTTP request per call against the platform API and maps the response into
    /// RetornoApiJaldaZo. When the response has a body, it is returned raw in IdSite.
    /// </summary>
    public class UtilService : IUtilService
    {
        private readonly IHttpClientFactory _httpClientFactory;
        private readonly IConfigJaldaZo _configJaldaZo;

        public UtilService(IHttpClientFactory httpClientFactory, IConfigJaldaZo configJaldaZo)
        {
            _httpClientFactory = httpClientFactory;
            _configJaldaZo = configJaldaZo;
        }

        public async Task<RetornoApiJaldaZo> GetAsync(string url)
        {
            // The result starts as a 200 success with an empty IdSite and changes only when the
            // response says otherwise.
            var ret = new RetornoApiJaldaZo
            {
                IdSite = string.Empty,
                Status = 200,
                Sucesso = true
            };

            try
            {
                // A malformed or relative url throws here and leaves through the general catch
                // with the UriFormatException message.
                var requestUri = new Uri(url);
                // The factory hands out a new client per call, so adding the same default headers
                // each time does not duplicate them.
                var httpClient = _httpClientFactory.CreateClient();
                httpClient.DefaultRequestHeaders.Add("Accept", "application/json");
                httpClient.DefaultRequestHeaders.Add("X-Api-Key", _configJaldaZo.TokenJaldaZo);
                httpClient.DefaultRequestHeaders.Add("X-User-Email", _configJaldaZo.UserEmailJaldaZo);

                // Result blocks until the response arrives. A transport failure surfaces as an
                // AggregateException, which the general catch flattens into "outer message - inner
                // message".
                var response = httpClient.GetAsync(requestUri).Result;
                var result = await response.Content.ReadAsStringAsync();

                // Only 200 counts as success here, so a 201 or 204 from a GET goes to the failure
                // branch and gets no message from the switch.
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    // An empty 200 body keeps Sucesso true, and the caller gets the "Vazio"
                    // message instead of an IdSite.
                    if (!string.IsNullOrEmpty(result))
                        ret.IdSite = result;
                    else
                        ret.Mensagens.Add("Nenhum retorno devolvido. Vazio!");
                }
                else
                {
                    ret.Status = (int)response.StatusCode;
                    ret.Sucesso = false;

                    // Codes 402 and 403 add no message, and neither does any unlisted code such as
                    // 500, so the caller sees only Status and Sucesso set to false.
                    switch ((int)response.StatusCode)
                    {
                        case 402:
                        case 403:
                            break;
                        case 401:
                            ret.Mensagens.Add("Acesso não autorizado");
                            break;
                        case 422:
                            ret.Mensagens.Add($"Erro ao processar requisição");
                            break;
                        case 404:
                            ret.Mensagens.Add($"Registro não encontrado");
                            break;
                        case 405:
                            // The 405 message embeds the full url that was requested.
                            ret.Mensagens.Add($"End-Point {url} não encontrada");
                            break;
                    }
                }

                return ret;
            }
            catch (WebException wEx)
            {
                // When the exception has a response attached, the message text comes from
                // Utils.TratarWebException; otherwise the exception's own message is used.
                if (wEx.Response != null)
                    throw new Exception(Utils.TratarWebException(wEx));

                throw new Exception(wEx.Message);
            }
            catch (Exception ex)
            {
                // For example, an outer message "A" with inner message "B" is rethrown as "A - B";
                // only the text is carried over, not the exception objects.
                if (ex.InnerException != null)
                    throw new Exception($"{ex.Message} - {ex.InnerException.Message}");

                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// POST reads descricao from the error body for every failing status, whereas PUT reads it
        /// only for 422.
        /// </summary>
        public async Task<RetornoApiJaldaZo> PostAsync(string url, string postString)
        {
            var ret = new RetornoApiJaldaZo
            {
                IdSite = string.Empty,
                Status = 200,
                Sucesso = true
            };

            try
            {
                var requestUri = new Uri(url);
                var httpClient = _httpClientFactory.CreateClient();
                httpClient.DefaultRequestHeaders.Add("Accept", "application/json");
                httpClient.DefaultRequestHeaders.Add("X-Api-Key", _configJaldaZo.TokenJaldaZo);
                httpClient.DefaultRequestHeaders.Add("X-User-Email", _configJaldaZo.UserEmailJaldaZo);
                var content = new StringContent(postString);
                // Setting this header replaces the text/plain media type that StringContent uses
                // by default, so the API receives application/json.
                content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
                var response = httpClient.PostAsync(requestUri, content).Result;
                var result = await response.Content.ReadAsStringAsync();

                if (response.StatusCode == HttpStatusCode.OK || response.StatusCode == HttpStatusCode.Created)
                {
                    // Status keeps the real code, so a created resource is reported as 201 while
                    // Sucesso stays true.
                    ret.Status = (int)response.StatusCode;

                    if (!string.IsNullOrEmpty(result))
                        ret.IdSite = result;
                    else
                        ret.Mensagens.Add("Nenhum retorno devolvido. Vazio!");

                }
                else
                {
                    ret.Status = (int)response.StatusCode;
                    ret.Sucesso = false;

                    // The error body is read as a JSON object. Its descricao value, when there is
                    // one, is appended after the status message for every failing code, including
                    // 402 and 403. A body that is not JSON ends in the catch below.
                    var data = JsonConvert.DeserializeObject<ExpandoObject>(result) as IDictionary<string, object>;

                    switch ((int)response.StatusCode)
                    {
                        case 402:
                        case 403:
                            break;
                        case 401:
                            ret.Mensagens.Add("Acesso não autorizado");
                            break;
                        case 422:
                            ret.Mensagens.Add($"Erro ao processar requisição");
                            break;
                        case 404:
                            ret.Mensagens.Add($"Registro não encontrado");
                            break;
                        case 405:
                            ret.Mensagens.Add($"End-Point {url} não encontrada"); break;
                    }

                    // For a 422 response with body {"descricao":"x"}, Mensagens ends as "Erro ao
                    // processar requisição" followed by "x".
                    if (data != null && data.TryGetValue("descricao", out var descricao))
                        ret.Mensagens.Add(descricao?.ToString());
                }

                return ret;
            }
            catch (WebException wEx)
            {
                if (wEx.Response != null)
                    throw new Exception(Utils.TratarWebException(wEx));

                throw new Exception(wEx.Message);
            }
            catch (Exception ex)
            {
                if (ex.InnerException != null)
                    throw new Exception($"{ex.Message} - {ex.InnerException.Message}");

                throw new Exception(ex.Message);
            }
        }

        public async Task<RetornoApiJaldaZo> PutAsync(string url, string postString)
        {
            var ret = new RetornoApiJaldaZo
            {
                IdSite = string.Empty,
                Status = 200,
                Sucesso = true
            };

            try
            {
                var requestUri = new Uri(url);
                var httpClient = _httpClientFactory.CreateClient();
                httpClient.DefaultRequestHeaders.Add("Accept", "application/json");
                httpClient.DefaultRequestHeaders.Add("X-Api-Key", _configJaldaZo.TokenJaldaZo);
                httpClient.DefaultRequestHeaders.Add("X-User-Email", _configJaldaZo.UserEmailJaldaZo);
                var content = new StringContent(postString);
                content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
                var response = httpClient.PutAsync(requestUri, content).Result;
                var result = await response.Content.ReadAsStringAsync();
                // The body is parsed only for 422, the one status whose descricao is used.
                var data = (int)response.StatusCode == 422 ? JsonConvert.DeserializeObject<ExpandoObject>(result) as IDictionary<string, object> : null;

                // 204 is accepted here, and an empty body leaves IdSite empty without the "Vazio"
                // message that GET and POST add.
                if (response.StatusCode == HttpStatusCode.OK || response.StatusCode == HttpStatusCode.Created || response.StatusCode == HttpStatusCode.NoContent)
                {
                    ret.Status = (int)response.StatusCode;

                    if (!string.IsNullOrEmpty(result))
                        ret.IdSite = result;

                }
                else
                {
                    // The body was parsed before this branch, so a 422 whose body is not JSON
                    // throws and leaves through the catch instead of returning a result.
                    ret.Status = (int)response.StatusCode;
                    ret.Sucesso = false;

                    switch ((int)response.StatusCode)
                    {
                        case 402:
                        case 403:
                            break;
                        case 401:
                            ret.Mensagens.Add("Acesso não autorizado");
                            break;
                        case 422:
                            ret.Mensagens.Add($"Erro ao processar requisição");
                            if (data != null && data.TryGetValue("descricao", out var descricao))
                                ret.Mensagens.Add(descricao?.ToString());
                            break;
                        case 404:
                            ret.Mensagens.Add($"Registro não encontrado");
                            break;
                        case 405:
                            ret.Mensagens.Add($"End-Point {url} não encontrada"); break;
                    }

                }

                return ret;
            }
            catch (WebException wEx)
            {
                if (wEx.Response != null)
                    throw new Exception(Utils.TratarWebException(wEx));

                throw new Exception(wEx.Message);
            }
            catch (Exception ex)
            {
                if (ex.InnerException != null)
                    throw new Exception($"{ex.Message} - {ex.InnerException.Message}");

                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Unlike the other verbs, this method has no try/catch. A bad url or a failed send reaches
        /// the caller as the original exception, wrapped in an AggregateException when it comes
        /// through Result.
        /// </summary>
        public async Task<RetornoApiJaldaZo> DeleteAsync(string url)
        {
            var ret = new RetornoApiJaldaZo
            {
                IdSite = string.Empty,
                Status = 200,
                Sucesso = true
            };

            var requestUri = new Uri(url);
            var httpClient = _httpClientFactory.CreateClient();
            httpClient.DefaultRequestHeaders.Add("Accept", "application/json");
            httpClient.DefaultRequestHeaders.Add("X-Api-Key", _configJaldaZo.TokenJaldaZo);
            httpClient.DefaultRequestHeaders.Add("X-User-Email", _configJaldaZo.UserEmailJaldaZo);
            // Any 2xx status counts as success, and the actual code is kept in Status. The body is
            // read and discarded.
            var response = httpClient.DeleteAsync(requestUri).Result;
            await response.Content.ReadAsStringAsync();
            ret.Status = (int)response.StatusCode;
            // Mensagens is never filled here, so a failed delete is known only from Sucesso being
            // false and the numeric Status, for example 404.
            ret.Sucesso = response.IsSuccessStatusCode;

            return ret;
        }
    }
}
