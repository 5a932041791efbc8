/*
 * Sends PUT, POST, PATCH and GET requests to the store's remote API and reduces each reply to a
 * result object that callers inspect instead of the HTTP status. Each method builds a fresh client
 * from the factory, adds the configured credentials, waits for the reply, reads the whole body as
 * text and keeps it in IdSite. Only an HTTP 200 counts as success, and every other status is
 * mapped to a failure result. Any exception raised inside the request is rethrown as a plain
 * Exception with a flattened message. The methods share no state beyond the injected factory and
 * configuration, so they can be called in any order.
 */
using IntegracaoB2B.Common.Models.PortalWix;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace Portal.Wix.Services
{
    /// <summary>
    /// Wraps the store API calls. Every request carries the configured token and site id headers,
    /// and the reply is always turned into a RetornosApiIxvinia. Its Status is an internal code,
    /// not the HTTP code: 100 means success, 110 means an empty GET reply, and 400 or 500 mean
    /// failure depending on the verb.
    /// </summary>
    public class UtilService : IUtilService
    {
        /// <summary>
        /// Each call asks this factory for a new HttpClient, so the headers added to
        /// DefaultRequestHeaders do not pile up across calls.
        /// </summary>
        private readonly IHttpClientFactory _httpClientFactory;
        /// <summary>
        /// Read on every request for the token and site id, so whatever values it holds at call
        /// time are the ones sent.
        /// </summary>
        private IConfigWix _configWix;

        public UtilService(IHttpClientFactory clientFactory, IConfigWix configWix)
        {
            _httpClientFactory = clientFactory;
            _configWix = configWix;
        }

        public async Task<RetornosApiIxvinia> PutAsync(string url, string postString)
        {
            // These starting values never reach the caller: both branches below overwrite Sucesso
            // and Status, giving 100 on a 200 reply and 400 otherwise.
            var ret = new RetornosApiIxvinia
            {
                IdSite = string.Empty,
                Mensagens = new(),
                Status = 200,
                Sucesso = true
            };
            try
            {
                var posturl = new Uri(url);
                HttpClient httpClient = _httpClientFactory.CreateClient();
                // The token is sent as the whole Authorization value, with no scheme prefix added
                // here.
                httpClient.DefaultRequestHeaders.Add("Authorization", _configWix.TokenWix);
                httpClient.DefaultRequestHeaders.Add("wix-site-id", _configWix.IdSiteWix);
                var postcontent = new StringContent(postString, System.Text.Encoding.UTF8, "application/json");
                // .Result blocks until the reply arrives; a failed send is then wrapped in an
                // AggregateException, which the general catch below turns into one message.
                var response = httpClient.PutAsync(posturl, postcontent).Result;

                // The body is read whatever the status, so failure results also carry the server's
                // text in IdSite.
                var stream = await response.Content.ReadAsStreamAsync();
                var reader = new StreamReader(stream);
                string conteudo = reader.ReadToEnd();

                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    // Parsing throws on a body that is not valid JSON, so a 200 reply with such a
                    // body ends in the general catch and is rethrown rather than returned.
                    dynamic result = JsonConvert.DeserializeObject<dynamic>(conteudo);

                    ret.Sucesso = true;
                    ret.Mensagens.Add("Requisição realizada com sucesso!");
                    // IdSite receives the whole raw body, not a field extracted from it.
                    ret.IdSite = conteudo;
                    ret.Status = 100;
                }
                else
                {
                    ret.Sucesso = false;
                    // Any non-200 code is a failure here, including other 2xx codes: a 204 reply
                    // gives Sucesso false, the generic message and Status 400, and only 404 gets
                    // the not-found message.
                    if (response.StatusCode == HttpStatusCode.NotFound)
                        ret.Mensagens.Add("Produto não encontrado");
                    else
                        ret.Mensagens.Add("Erro ao processar requisição");

                    ret.IdSite = conteudo;
                    ret.Status = 400;
                }

                return ret;
            }
            catch (WebException e)
            {
                // When the exception carries a server response, Utils.TratarWebException builds
                // the message; otherwise only the exception's own message is kept.
                if (e.Response != null)
                    throw new Exception(Utils.TratarWebException(e)!);
                throw new Exception(e.Message);
            }
            catch (Exception e)
            {
                // Rethrowing as a new Exception keeps the text but not the original type or stack
                // trace; an AggregateException wrapping a connection error, for example, becomes
                // "outer message - inner message".
                if (e.InnerException != null)
                    throw new Exception(e.Message + " - " + e.InnerException.Message);
                throw new Exception(e.Message);
            }
        }

        public async Task<RetornosApiIxvinia> PostAsync(string url, string postString)
        {
            var ret = new RetornosApiIxvinia
            {
                IdSite = string.Empty,
                Mensagens = new(),
                Status = 100,
                Sucesso = true
            };

            try
            {
                var posturl = new Uri(url);
                HttpClient httpClient = _httpClientFactory.CreateClient();
                httpClient.DefaultRequestHeaders.Add("Authorization", _configWix.TokenWix);
                httpClient.DefaultRequestHeaders.Add("wix-site-id", _configWix.IdSiteWix);
                HttpResponseMessage response;

                // A null or empty payload sends the POST with no body at all, a case PUT and PATCH
                // do not handle separately.
                if (!string.IsNullOrEmpty(postString))
                {
                    var postcontent = new StringContent(postString, Encoding.UTF8, "application/json");
                    response = httpClient.PostAsync(posturl, postcontent).Result;
                }
                else
                {
                    response = httpClient.PostAsync(posturl, null).Result;
                }

                var stream = await response.Content.ReadAsStreamAsync();
                var reader = new StreamReader(stream);
                string conteudo = reader.ReadToEnd();

                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    dynamic result = JsonConvert.DeserializeObject<dynamic>(conteudo);

                    ret.Sucesso = true;
                    ret.Mensagens.Add("Requisição realizada com sucesso!");
                    ret.IdSite = conteudo;
                    ret.Status = 100;
                }
                else
                {
                    ret.Sucesso = false;
                    ret.Mensagens.Add("Erro ao processar requisição");
                    ret.IdSite = conteudo;
                    // POST failures use 500 instead of 400 and give no separate message for 404.
                    ret.Status = 500;
                }

                return ret;
            }
            catch (WebException e)
            {
                if (e.Response != null)
                    throw new Exception(Utils.TratarWebException(e)!);
                throw new Exception(e.Message);
            }
            catch (Exception e)
            {
                if (e.InnerException != null)
                    throw new Exception(e.Message + " - " + e.InnerException.Message);
                throw new Exception(e.Message);
            }
        }

        /// <summary>
        /// Follows the same flow as PutAsync, including the not-found message and Status 400 on
        /// failure, differing only in the HTTP verb.
        /// </summary>
        public async Task<RetornosApiIxvinia> PatchAsync(string url, string postString)
        {
            var ret = new RetornosApiIxvinia
            {
                IdSite = string.Empty,
                Mensagens = new(),
                Status = 200,
                Sucesso = true
            };
            try
            {
                var posturl = new Uri(url);
                HttpClient httpClient = _httpClientFactory.CreateClient();
                httpClient.DefaultRequestHeaders.Add("Authorization", _configWix.TokenWix);
                httpClient.DefaultRequestHeaders.Add("wix-site-id", _configWix.IdSiteWix);
                var postcontent = new StringContent(postString, System.Text.Encoding.UTF8, "application/json");
                var response = httpClient.PatchAsync(posturl, postcontent).Result;

                var stream = await response.Content.ReadAsStreamAsync();
                var reader = new StreamReader(stream);
                string conteudo = reader.ReadToEnd();

                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    dynamic result = JsonConvert.DeserializeObject<dynamic>(conteudo);

                    ret.Sucesso = true;
                    ret.Mensagens.Add("Requisição realizada com sucesso!");
                    ret.IdSite = conteudo;
                    ret.Status = 100;
                }
                else
                {
                    ret.Sucesso = false;
                    if (response.StatusCode == HttpStatusCode.NotFound)
                        ret.Mensagens.Add("Produto não encontrado");
                    else
                        ret.Mensagens.Add("Erro ao processar requisição");

                    ret.IdSite = conteudo;
                    ret.Status = 400;
                }

                return ret;
            }
            catch (WebException e)
            {
                if (e.Response != null)
                    throw new Exception(Utils.TratarWebException(e)!);
                throw new Exception(e.Message);
            }
            catch (Exception e)
            {
                if (e.InnerException != null)
                    throw new Exception(e.Message + " - " + e.InnerException.Message);
                throw new Exception(e.Message);
            }
        }

        /// <summary>
        /// Função utilizada para se realizar consultas no Site
        /// </summary>
        /// <param name="url">Endereço completo com parametros da consulta GET</param>
        public async Task<RetornosApiIxvinia> GetAsync(string url)
        {
            var ret = new RetornosApiIxvinia
            {
                IdSite = string.Empty,
                Mensagens = new(),
                Status = 200,
                Sucesso = true
            };
            try
            {
                var posturl = new Uri(url);
                HttpClient httpClient = _httpClientFactory.CreateClient();
                httpClient.DefaultRequestHeaders.Add("Authorization", _configWix.TokenWix);
                httpClient.DefaultRequestHeaders.Add("wix-site-id", _configWix.IdSiteWix);
                var response = httpClient.GetAsync(posturl).Result;
                // GET reads the body straight into a string instead of through a stream reader.
                var htmlSource = await response.Content.ReadAsStringAsync();

                // Avalia se o retorno retorna com sucesso os dados da consulta.
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    // A 200 reply with an empty body is not parsed; it yields Status 110 and
                    // Sucesso false, and IdSite stays empty.
                    if (!string.IsNullOrEmpty(htmlSource))
                    {
                        dynamic result = JsonConvert.DeserializeObject<dynamic>(htmlSource);

                        // Unlike the other verbs, a successful GET adds no message, so Mensagens
                        // stays empty.
                        ret.Sucesso = true;
                        ret.Status = 100;
                        ret.IdSite = htmlSource;
                    }
                    else
                    {
                        ret.Status = 110;
                        ret.Sucesso = false;
                        ret.Mensagens.Add("Nenhum retorno devolvido. Vazio!");
                    }
                }
                else
                {
                    // The body of a failed GET is dropped and IdSite stays empty, whereas the
                    // other verbs return it.
                    ret.Status = 500;
                    ret.Sucesso = false;
                    ret.Mensagens.Add("Retorno sem mensagens definidas!");
                }
                return ret;
            }
            catch (WebException e)
            {
                if (e.Response != null)
                    throw new Exception(Utils.TratarWebException(e)!);
                throw new Exception(e.Message);
            }
            catch (Exception e)
            {
                if (e.InnerException != null)
                    throw new Exception(e.Message + " - " + e.InnerException.Message);
                throw new Exception(e.Message);
            }
        }
    }
}
