/*
 * Sends HTTP requests to remote APIs and turns each reply into a result object: RetornoApiLanriZo
 * with Status, Sucesso, JsonRetorno and Mensagens, or RetornosApiIXVINIA with Sucesso, Status,
 * IdSite and Mensagens. Several calls authenticate with the Basic header that GetAuthorization
 * builds from the configured Email and Senha, plus the configured X-Client token. PostPedidoNovo
 * instead takes a bearer token, which the caller must first obtain from GetToken; GetToken returns
 * it in IdSite. GetIntegracoes is built on GetAsync and maps its reply into DTOs. Every call
 * creates its own HttpClient through the factory, so calls share only the read-only config.
 * Transport and parse failures are rethrown as plain exceptions that carry only a message, except
 * in GetToken, which reports every failure in its result, and PostPedidoNovo, which does so for
 * everything but WebException.
 */
using IntegracaoB2B.Common.Helpers;
using IntegracaoB2B.Common.Models.PortalLanriZo;
using Newtonsoft.Json;
using Portal.LanriZo.Models.LanriZo;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace Portal.LanriZo.Services
{
    public class UtilService : IUtilService
    {
        /// <summary>
        /// CreateClient hands back a new HttpClient on each call, and headers are added to that
        /// instance's DefaultRequestHeaders, so headers set in one method call never reach another.
        /// </summary>
        private readonly IHttpClientFactory _httpClientFactory;
        /// <summary>
        /// Supplies Email and Senha for Basic auth and form bodies, TokenApi for the X-Client
        /// header, the IXVINIA user and password for GetToken, and the V2 base URL that
        /// GetIntegracoes reads.
        /// </summary>
        private readonly IConfigLanriZo _configLanriZo;

        public UtilService(IHttpClientFactory httpClientFactory, IConfigLanriZo configLanriZo)
        {
            _httpClientFactory = httpClientFactory;
            _configLanriZo = configLanriZo;
        }

        public async Task<RetornoApiLanriZo> GetAsync(string url)
        {
            // The result starts as a success with status 200 and an empty body. The reply then
            // overwrites Status, and Sucesso is set again on every path that returns.
            var ret = new RetornoApiLanriZo
            {
                JsonRetorno = string.Empty,
                Status = 200,
                Sucesso = true
            };

            try
            {
                // Building the Uri makes a malformed url throw UriFormatException before any
                // request goes out, and the general catch rethrows its message. The request itself
                // is sent with the url string.
                Uri requestUri = new Uri(url);
                var client = _httpClientFactory.CreateClient();
                client.DefaultRequestHeaders.Add("Authorization", GetAuthorization());
                client.DefaultRequestHeaders.Add("X-Client", _configLanriZo.TokenApi);
                // Blocking on .Result wraps a failed request in an AggregateException, so
                // InnerException is set and the general catch joins the wrapper's text with the
                // underlying cause.
                var response = client.GetAsync(url).Result;
                var reader = await response.Content.ReadAsStringAsync();
                ret.Status = (int)response.StatusCode;
                // An empty body leaves JsonRetorno as string.Empty and adds a fixed message, so
                // callers can detect an empty reply from JsonRetorno alone.
                if (!string.IsNullOrEmpty(reader))
                {
                    ret.JsonRetorno = reader;
                }
                else
                {
                    ret.Mensagens.Add("Nenhum retorno devolvido. Vazio");
                }

                // Only 200 counts as success in this method. A 201 or 204 reply is a failure here,
                // unlike in the POST and PUT methods below, which also accept 201.
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    ret.Sucesso = true;
                }
                else
                {
                    ret.Sucesso = false;
                    if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                    {
                        // A 401 body is read as an object with a message member, and that member
                        // becomes the error text. If the member is absent or the body is empty,
                        // the dynamic lookup throws and the general catch rethrows it.
                        dynamic jsonErro = JsonConvert.DeserializeObject<ExpandoObject>(reader);                        
                        ret.Mensagens.Add(jsonErro.message);
                    }
                    else if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
                    {
                        // A 404 body is expected to hold an error object. For
                        // {"error":{"code":12,"message":"x"}} the added message is "Código: 12 -
                        // Mensagem: x". A 404 body with no error key adds no message of its own.
                        var dicErro = JsonConvert.DeserializeObject<Dictionary<string, object>>(reader);
                        if (dicErro.ContainsKey("error"))
                        {
                            dynamic jsonErro = JsonConvert.DeserializeObject<ExpandoObject>(dicErro["error"].ToString());
                            ret.Mensagens.Add(string.Format("Código: {0} - Mensagem: {1}", jsonErro.code, jsonErro.message));
                        }
                    }
                    else
                    {
                        // Any other failing status uses the raw body as the message, so the same
                        // text appears in both JsonRetorno and Mensagens.
                        ret.Mensagens.Add(reader);
                    }
                }

                return ret;
            }
            catch (WebException ex)
            {
                // Both catches replace the failure with a plain Exception that carries only text,
                // so callers never see the original exception type. When a response is attached,
                // Utils.TratarWebException builds that text.
                if (ex.Response != null)
                {
                    throw new Exception(Utils.TratarWebException(ex));
                }
                else
                {
                    throw new Exception(ex.Message);
                }
            }
            catch (Exception ex)
            {
                // The message and the inner message are joined with " - ". For an
                // AggregateException from .Result, this gives the wrapper's text followed by the
                // cause's text.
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
        /// Failures inside the try are not thrown. They end with Sucesso false, Status 500, an
        /// empty IdSite and an error message. On success IdSite holds the access_token value, and
        /// Status keeps whatever RetornosApiIXVINIA starts with.
        /// </summary>
        public async Task<RetornosApiIXVINIA> GetToken(string url)
        {
            var ret = new RetornosApiIXVINIA();
            try
            {
                // A malformed url throws here and is reported through the catch as a token error,
                // not rethrown.
                Uri requestUri = new Uri(url);

                var client = _httpClientFactory.CreateClient();

                // This is a password-grant form body with the UsuarioApiIxvinia and SenhaApiIxvinia
                // settings. The request carries neither the Basic header nor X-Client.
                var formContent = new FormUrlEncodedContent(new[]
                   {
                        new KeyValuePair<string, string>("grant_type", "password"),
                        new KeyValuePair<string, string>("username", _configLanriZo.UsuarioApiIxvinia),
                        new KeyValuePair<string, string>("password", _configLanriZo.SenhaApiIxvinia),
                        new KeyValuePair<string, string>("origem", "ixvinia-api")
                    });
                // This request is awaited rather than blocked on, so a transport failure surfaces
                // as its own exception and reaches the catch directly.
                var response = await client.PostAsync(requestUri, formContent);

                var content = new StreamReader(await response.Content.ReadAsStreamAsync()).ReadToEnd();

                // The body is parsed before the error check. A reply that is not a JSON object
                // throws here and ends in the catch with the parser's message.
                dynamic jsonRetorno = JsonConvert.DeserializeObject<ExpandoObject>(content);
                // This is a plain substring test on the raw text, so any reply containing "error"
                // anywhere counts as a rejection. The error_description member then supplies the
                // message, and its absence throws into the catch.
                if (content.Contains("error"))
                {
                    ret.Sucesso = false;
                    ret.Mensagens.Add(jsonRetorno.error_description);
                    ret.IdSite = string.Empty;
                    ret.Status = 500;
                    return ret;
                }
                
                // If access_token is missing, the dynamic lookup throws and the catch reports it
                // as a token error with Status 500.
                var token = jsonRetorno.access_token.ToString();

                ret.Sucesso = true;
                ret.Mensagens.Add("Token obtido com sucesso");
                ret.IdSite = token;

            }
            catch (Exception ex)
            {
                ret.Sucesso = false;
                // The catch replaces Mensagens with a new one-item list, so any message added
                // before the failure is dropped.
                ret.Mensagens = new List<string> { "Erro ao obter token de acesso: " + ex.Message };
                ret.Status = 500;
                ret.IdSite = string.Empty;
            }
            return ret;
        }

        /// <summary>
        /// Sends postString as the produtos field of a form body, next to email and senha from
        /// config. envia_autorizacao decides whether the Basic header is added; X-Client is always
        /// sent.
        /// </summary>
        public async Task<RetornoApiLanriZo> PostAsync(string url, string postString, bool envia_autorizacao)
        {

            var ret = new RetornoApiLanriZo
            {
                JsonRetorno = string.Empty,
                Status = 200,
                Sucesso = true
            };

            try
            {
                var formContent = new FormUrlEncodedContent(new Dictionary<string, string>
                {
                { "email", _configLanriZo.Email },
                { "senha", _configLanriZo.Senha },
                { "produtos", postString }
                });
                Uri requestUri = new Uri(url);
                var client = _httpClientFactory.CreateClient();
                // Without the flag the credentials still travel, but only inside the form fields,
                // not in a header.
                if (envia_autorizacao)
                    client.DefaultRequestHeaders.Add("Authorization", GetAuthorization());
                client.DefaultRequestHeaders.Add("X-Client", _configLanriZo.TokenApi);
                var response = client.PostAsync(url, formContent).Result;
                var reader = await response.Content.ReadAsStringAsync();
                ret.Status = (int)response.StatusCode;
                if (!string.IsNullOrEmpty(reader))
                {
                    ret.JsonRetorno = reader;
                }
                else
                {
                    ret.Mensagens.Add("Nenhum retorno devolvido. Vazio!");
                }
                // 200 and 201 both count as success. Any other status sets Sucesso false and takes
                // the error text from the body.
                switch (response.StatusCode)
                {
                    case HttpStatusCode.OK:
                        ret.Sucesso = true;
                        break;
                    case HttpStatusCode.Created:
                        ret.Sucesso = true;
                        break;
                    default:
                        ret.Sucesso = false;

                        // Both branches read the body's message member. A body without one, or an
                        // empty body that parses to null, makes the dynamic lookup throw into the
                        // general catch, which rethrows it.
                        if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                        {
                            dynamic jsonErro = JsonConvert.DeserializeObject<ExpandoObject>(reader);
                            ret.Mensagens.Add(jsonErro.message);
                        }
                        else
                        {
                            dynamic? jsonErro = JsonConvert.DeserializeObject<ExpandoObject>(reader);
                            ret.Mensagens.Add(jsonErro.message);
                        }

                        break;

                }
                return ret;
            }
            catch (WebException ex)
            {
                if (ex.Response != null)
                {
                    throw new Exception(Utils.TratarWebException(ex));
                }
                else
                {
                    throw new Exception(ex.Message);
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
        /// Posts the JSON body with Basic auth and X-Client and returns the reply body as text,
        /// whatever the status: the new record's id on success, the error list otherwise.
        /// </summary>
        public async Task<string> PostAsync(string url, string postString)
        {
            try
            {
                // The JSON text is sent unchanged as UTF-8 with an application/json content type,
                // and no Uri-derived value is used for the request.
                var content = new StringContent(postString, Encoding.UTF8, "application/json");

                Uri requestUri = new Uri(url);
                var client = _httpClientFactory.CreateClient();
                client.DefaultRequestHeaders.Add("Authorization", GetAuthorization());
                client.DefaultRequestHeaders.Add("X-Client", _configLanriZo.TokenApi);
                // This request is awaited, not blocked on, so a failure arrives as its own
                // exception. The general catch appends an inner message only if that exception has
                // one.
                var response = await client.PostAsync(url, content);
                // No status check is made, so a 4xx or 5xx reply returns its body as text just as
                // a 200 does.
                return await response.Content.ReadAsStringAsync();
            }
            catch (WebException ex)
            {
                if (ex.Response != null)
                {
                    throw new Exception(Utils.TratarWebException(ex));
                }
                else
                {
                    throw new Exception(ex.Message);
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
        /// Handles status the same way as the form-based PostAsync, but postString is the whole
        /// JSON body and both Basic auth and X-Client are always sent. On success the reply's id
        /// and chave are copied into Id and Chave.
        /// </summary>
        public async Task<RetornoApiLanriZo> PostAsyncBody(string url, string postString)
        {

            var ret = new RetornoApiLanriZo
            {
                JsonRetorno = string.Empty,
                Status = 200,
                Sucesso = true
            };

            try
            {

                var formContent = new StringContent(postString, Encoding.UTF8, "application/json"); ;
                
                Uri requestUri = new Uri(url);
                var client = _httpClientFactory.CreateClient();
                client.DefaultRequestHeaders.Add("Authorization", GetAuthorization());
                client.DefaultRequestHeaders.Add("X-Client", _configLanriZo.TokenApi);
                var response = client.PostAsync(url, formContent).Result;
                var reader = await response.Content.ReadAsStringAsync();
                // Status is recorded before the switch, so a caller still gets the real HTTP code
                // even if reading the error message below throws.
                ret.Status = (int)response.StatusCode;
                if (!string.IsNullOrEmpty(reader))
                {
                    ret.JsonRetorno = reader;
                }
                else
                {
                    ret.Mensagens.Add("Nenhum retorno devolvido. Vazio!");
                }
                switch (response.StatusCode)
                {
                    case HttpStatusCode.OK:
                        ret.Sucesso = true;
                        break;
                    case HttpStatusCode.Created:
                        ret.Sucesso = true;
                        break;
                    default:
                        ret.Sucesso = false;

                        // As in the form-based PostAsync, both branches read the message member,
                        // and a body without one throws into the general catch.
                        if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                        {
                            dynamic jsonErro = JsonConvert.DeserializeObject<ExpandoObject>(reader);
                            ret.Mensagens.Add(jsonErro.message);
                        }
                        else
                        {
                            dynamic? jsonErro = JsonConvert.DeserializeObject<ExpandoObject>(reader);
                            ret.Mensagens.Add(jsonErro.message);
                        }

                        break;

                }
                // The order post answers with the id and the key of the order it created. Other
                // replies carry neither, and both stay unset.
                if (ret.Sucesso && reader.TrimStart().StartsWith("{"))
                {
                    // Newtonsoft gives JSON integers as long and JSON strings as string, and
                    // Convert.ToInt32 accepts both, so 42 and "42" both give 42. A value beyond
                    // int range throws OverflowException, which the general catch rethrows.
                    var dicRetorno = JsonConvert.DeserializeObject<Dictionary<string, object>>(reader);
                    if (dicRetorno.ContainsKey("id")) ret.Id = Convert.ToInt32(dicRetorno["id"]);
                    // Convert.ToString turns a JSON null chave into an empty string, not null.
                    if (dicRetorno.ContainsKey("chave")) ret.Chave = Convert.ToString(dicRetorno["chave"]);
                }
                return ret;
            }
            catch (WebException ex)
            {
                if (ex.Response != null)
                {
                    throw new Exception(Utils.TratarWebException(ex));
                }
                else
                {
                    throw new Exception(ex.Message);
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
        /// Posts an order as JSON with only a bearer token, such as the one GetToken put in IdSite.
        /// A 200 reply gives Status 100 and any other reply gives 500. Exceptions other than
        /// WebException are returned with Status 900 instead of being thrown.
        /// </summary>
        public async Task<RetornosApiIXVINIA> PostPedidoNovo(string url, string postString, string tabela, string token)
        {
            var retorno = new RetornosApiIXVINIA();
            try
            {
                Uri requestUri = new Uri(url);

                var client = _httpClientFactory.CreateClient();                
                var formContent = new StringContent(postString, Encoding.UTF8, "application/json");
                // No Basic header and no X-Client are sent here; the bearer token is the only
                // credential.
                client.DefaultRequestHeaders.Add("Authorization", $"Bearer {token}");

               

                var response = client.PostAsync(requestUri, formContent).Result;
                var reader = new StreamReader(await response.Content.ReadAsStreamAsync()).ReadToEndAsync().Result;
                // The body is parsed before the status is examined, so a non-JSON body on any
                // status lands in the catch with Status 900.
                dynamic jsonRetorno = JsonConvert.DeserializeObject<ExpandoObject>(reader);

               

                // For example, a 200 reply gives Sucesso true with Status 100, while a 400 or 503
                // reply gives Sucesso false with Status 500.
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

                switch (response.StatusCode)
                {
                    case HttpStatusCode.OK:
                        // IdSite receives the pedido member serialized back to JSON text, so
                        // {"pedido":{"numero":5}} gives IdSite {"numero":5}. If pedido is missing,
                        // the lookup throws and the result ends with Status 900.
                        retorno.IdSite = JsonConvert.SerializeObject(jsonRetorno.pedido);
                       
                        retorno.Mensagens.Add("Pedido gerado com sucesso!");
                        break;
                    case HttpStatusCode.BadRequest:
                        // ExpandoObject member lookup is case-sensitive, so this branch needs a
                        // lower-case mensagem and the 401 branch needs Message with a capital M. A
                        // missing member throws into the catch. The raw body is added after the
                        // parsed message.
                        retorno.Mensagens.Add(jsonRetorno.mensagem);
                        retorno.Mensagens.Add(reader);
                        break;
                    case HttpStatusCode.Unauthorized:
                        retorno.Mensagens.Add(jsonRetorno.Message);
                        retorno.Mensagens.Add(reader);
                        break;
                    default:
                        // Any other status gets a fixed message followed by the raw body, without
                        // reading any member.
                        retorno.Mensagens.Add("Erro ao processar pedido");
                        retorno.Mensagens.Add(reader);
                        break;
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
                    throw new Exception(ex.Message);
                }
            }
            catch (Exception ex)
            {
                // Messages added before the failure stay in the list and are followed by the
                // exception text; IdSite is cleared.
                retorno.Sucesso = false;
                retorno.Status = 900;
                retorno.IdSite = string.Empty;

                if (ex.InnerException != null)
                {
                    retorno.Mensagens.Add(ex.Message + " - " + ex.InnerException.Message);
                }
                else
                {
                    retorno.Mensagens.Add(ex.Message);
                }

                return retorno;
            }
        }

       

        /// <summary>
        /// Sends the same email, senha and produtos form body as the form-based PostAsync, using
        /// PUT and always with Basic auth and X-Client. Failures set Sucesso false but add no
        /// message from the body, so callers must read JsonRetorno to see why.
        /// </summary>
        public async Task<RetornoApiLanriZo> PutAsync(string url, string postString)
        {

            var ret = new RetornoApiLanriZo
            {
                JsonRetorno = string.Empty,
                Status = 200,
                Sucesso = true
            };

            try
            {
                var formContent = new FormUrlEncodedContent(new Dictionary<string, string>
                {
                { "email", _configLanriZo.Email },
                { "senha", _configLanriZo.Senha },
                { "produtos", postString }
                });
                
                Uri requestUri = new Uri(url);
                var client = _httpClientFactory.CreateClient();
                client.DefaultRequestHeaders.Add("Authorization", GetAuthorization());
                client.DefaultRequestHeaders.Add("X-Client", _configLanriZo.TokenApi);
                var response = client.PutAsync(url, formContent).Result;
                var reader = await response.Content.ReadAsStringAsync();
                ret.Status = (int)response.StatusCode;
                if (!string.IsNullOrEmpty(reader))
                {
                    ret.JsonRetorno = reader;
                }
                else
                {
                    ret.Mensagens.Add("Nenhum retorno devolvido. Vazio!");
                }
                switch (response.StatusCode)
                {
                    case HttpStatusCode.OK:
                        ret.Sucesso = true;
                        break;
                    case HttpStatusCode.Created:
                        ret.Sucesso = true;
                        break;
                    default:
                        ret.Sucesso = false;
                        break;

                }
                return ret;
            }
            catch (WebException ex)
            {
                if (ex.Response != null)
                {
                    throw new Exception(Utils.TratarWebException(ex));
                }
                else
                {
                    throw new Exception(ex.Message);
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
        /// Fetches the integrations list through GetAsync and maps each entry of the registros
        /// array to an IntegracaoDTO. Returns null for an empty body and throws when GetAsync
        /// reports a failure.
        /// </summary>
        public async Task<List<IntegracaoDTO>> GetIntegracoes()
        {
            try
            {
                string url = _configLanriZo.UrlApiLanriZoV2 + "/integracoes";
                var retorno = await GetAsync(url);
                if (!retorno.Sucesso)
                {
                    // The messages are joined with no separator, so "A" and "B" give "AB". The
                    // exception is thrown inside the try, and the general catch rethrows it with
                    // the same text.
                    var erro = new StringBuilder();
                    foreach (var erroMsg in retorno.Mensagens)
                    {
                        erro.Append(erroMsg);
                    }
                    throw new Exception(erro.ToString());
                }
                else
                {
                    if (string.IsNullOrEmpty(retorno.JsonRetorno))
                    {
                        return null;
                    }
                    else
                    {
                        dynamic jsonRetorno = JsonConvert.DeserializeObject<ExpandoObject>(retorno.JsonRetorno);

                        var ret = new List<IntegracaoDTO>();
                        // The reply must contain registros, or the lookup throws. Each entry is
                        // read as a dynamic object, and the ids may be JSON numbers or numeric
                        // strings because Convert.ToInt32 accepts both.
                        foreach (var jsonConfig in jsonRetorno.registros)
                        {
                            try
                            {
                                var config = new IntegracaoDTO
                                {
                                    integracao_id = Convert.ToInt32(jsonConfig.integracao_id),
                                    descricao_plataforma = jsonConfig.descricao_plataforma,
                                    plataforma_id = Convert.ToInt32(jsonConfig.plataforma_id),
                                    plataforma = jsonConfig.plataforma
                                };

                                ret.Add(config);
                            }
                            catch (Exception e)
                            {

                                // A bad entry is rethrown with its message only, so one malformed
                                // record stops the whole list instead of being skipped.
                                throw new Exception(e.Message);
                            }

                        }

                        return ret;

                    }
                }

            }
            catch (WebException ex)
            {
                if (ex.Response != null)
                {
                    throw new Exception(Utils.TratarWebException(ex));
                }
                else
                {
                    throw new Exception(ex.Message);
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
        /// Posts the credentials and both ids as a form to a fixed endpoint, sending X-Client but
        /// no Authorization header. Only a 200 reply counts as success.
        /// </summary>
        public async Task<RetornoApiLanriZo> GetCategorias(int integracao_id, int plataforma_id)
        {
            var ret = new RetornoApiLanriZo
            {
                JsonRetorno = string.Empty,
                Status = 200,
                Sucesso = true
            };

            try
            {
                var formContent = new FormUrlEncodedContent(new Dictionary<string, string>
                {
                    { "email", _configLanriZo.Email },
                    { "senha", _configLanriZo.Senha },
                    { "IntegracaoID", integracao_id.ToString() },
                    { "PlataformaID", plataforma_id.ToString() }

                });

                Uri requestUri = new Uri("https://api.shoppingdeprecos.com.br/categorias");
                var client = _httpClientFactory.CreateClient();
                client.DefaultRequestHeaders.Add("X-Client", _configLanriZo.TokenApi);
                var response = client.PostAsync(requestUri, formContent).Result;
                var reader = await response.Content.ReadAsStringAsync();
                ret.Status = (int)response.StatusCode;
                // An empty body adds no message here, unlike in the other methods, and JsonRetorno
                // stays empty.
                if (!string.IsNullOrEmpty(reader))
                {                    
                    ret.JsonRetorno = reader;
                }

                ret.Sucesso = response.StatusCode == System.Net.HttpStatusCode.OK;

                if (!ret.Sucesso)
                {
                    // On failure the body must be a JSON object with a message member. An empty
                    // body parses to null, and the member lookup then throws into the general
                    // catch.
                    dynamic jsonErro = JsonConvert.DeserializeObject<ExpandoObject>(reader);
                    ret.Mensagens.Add(jsonErro.message);
                }

                return ret;

            }
            catch (WebException ex)
            {
                if (ex.Response != null)
                {
                    throw new Exception(Utils.TratarWebException(ex));
                }
                else
                {
                    throw new Exception(ex.Message);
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
        /// Posts postString as a JSON body with Basic auth and X-Client. 200 and 201 count as
        /// success.
        /// </summary>
        public async Task<RetornoApiLanriZo> PostMarketPlaces(string url, string postString)
        {
            var ret = new RetornoApiLanriZo
            {
                JsonRetorno = string.Empty,
                Status = 200,
                Sucesso = true
            };
            
            try
            {
                Uri requestUri = new Uri(url);
                var client = _httpClientFactory.CreateClient();
                client.DefaultRequestHeaders.Add("Authorization", GetAuthorization());
                client.DefaultRequestHeaders.Add("X-Client", _configLanriZo.TokenApi);

                var content = new StringContent(postString, Encoding.UTF8, "application/json");

                var response = client.PostAsync(url, content).Result;
                var reader = await response.Content.ReadAsStringAsync();
                ret.Status = (int)response.StatusCode;
                if (!string.IsNullOrEmpty(reader))
                {
                    ret.JsonRetorno = reader;
                }
                else
                {
                    ret.Mensagens.Add("Nenhum retorno devolvido. Vazio!");
                }
                switch (response.StatusCode)
                {
                    case HttpStatusCode.OK:
                        ret.Sucesso = true;
                        break;
                    case HttpStatusCode.Created:
                        ret.Sucesso = true;
                        break;
                    default:
                        ret.Sucesso = false;
                        // A 401 gets a fixed message without reading the body. Every other failing
                        // status takes the body's message member, which must be present.
                        if(response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                        {
                            ret.Mensagens.Add("Não autorizado!");
                        }
                        else
                        {
                            dynamic jsonErro = JsonConvert.DeserializeObject<ExpandoObject>(reader);
                            ret.Mensagens.Add(jsonErro.message);
                        }
                        
                        break;

                }
                return ret;
            }
            catch (WebException ex)
            {
                if (ex.Response != null)
                {
                    throw new Exception(Utils.TratarWebException(ex));
                }
                else
                {
                    throw new Exception(ex.Message);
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
        /// Builds the Basic header value by joining Email and Senha with a colon and
        /// Base64-encoding the UTF-8 bytes. For example, Email "user" and Senha "pw" give
        /// "user:pw", which becomes "Basic dXNlcjpwdw==".
        /// </summary>
        private string GetAuthorization()
        {
            string auth = Convert.ToBase64String(Encoding.UTF8.GetBytes(_configLanriZo.Email + ":" + _configLanriZo.Senha));
            return "Basic " + auth;
        }
    }
}
