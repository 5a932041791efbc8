/*
 * Requests an OAuth password-grant token by posting the configured login and password as a form to
 * the configured base URL plus "/oauth/token". The reply is read as a JSON dictionary. A failed
 * status or a missing access_token throws, using the server's error and error_description when
 * they are present. On success the token is returned with an expiry of the current local time plus
 * expires_in seconds.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using IntegracaoB2B.Common.Helpers;
using IntegracaoB2B.Common.Models.PortalVelmeNix;

namespace Portal.VelmeNix.Services
{
    /// <summary>
    /// Obtém o token de acesso à API VelmeNix com o usuário e a senha de IConfigVelmeNix.
    /// </summary>
    public class ChaveAcessoService : IChaveAcessoService
    {
        private readonly IHttpClientFactory _httpClientFactory;
        private readonly IConfigVelmeNix _configVelmeNix;

        public ChaveAcessoService(
            IHttpClientFactory httpClientFactory,
            IConfigVelmeNix configVelmeNix)
        {
            _httpClientFactory = httpClientFactory;
            _configVelmeNix = configVelmeNix;
        }

        /// <summary>
        /// Gera a chave de acesso que será utilizada em todas as requisições
        /// </summary>
        public ChaveAcessoWebApi GerarChaveAcessoApi()
        {
            try
            {
                var uri = new Uri(_configVelmeNix.UrlApiVelmeNix + "/oauth/token");
                var httpClient = _httpClientFactory.CreateClient();
                var form = new FormUrlEncodedContent(new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("grant_type", "password"),
                    new KeyValuePair<string, string>("username", _configVelmeNix.LoginUserName),
                    new KeyValuePair<string, string>("password", _configVelmeNix.LoginPassword)
                });

                // .Result blocks until the request finishes. A failure surfaces as an
                // AggregateException, and the catch below appends its inner message.
                var response = httpClient.PostAsync(uri, form).Result;
                string jsonResult = response.Content.ReadAsStringAsync().Result;

                // A body that is not a JSON object makes this throw, and the catch reports it. A
                // null result is handled by the check below.
                var dicRetorno = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(jsonResult);

                // Any one of the three conditions means no usable token.
                if (!response.IsSuccessStatusCode || dicRetorno == null || !dicRetorno.ContainsKey("access_token"))
                {
                    if (dicRetorno != null && dicRetorno.ContainsKey("error"))
                        throw new Exception($"{dicRetorno["error"]} - {(dicRetorno.ContainsKey("error_description") ? dicRetorno["error_description"] : string.Empty)}");

                    // Used when the body has no "error" key. For example, a 401 reply becomes "401
                    // - " followed by the raw body.
                    throw new Exception($"{(int)response.StatusCode} - {jsonResult}");
                }

                // Sem "expires_in" o token vence na hora, e a próxima checagem pede outro.
                int expiraEm = dicRetorno.ContainsKey("expires_in") ? DynamicUtil.ToInt(dicRetorno["expires_in"], true).Value : 0;

                return new ChaveAcessoWebApi
                {
                    Access_Token = dicRetorno["access_token"].ToString(),
                    Date_Expiration_Access_Token = DateTime.Now.AddSeconds(expiraEm)
                };
            }
            catch (Exception ex)
            {
                // Exceptions thrown inside the try also land here, so every failure message starts
                // with the authentication prefix.
                if (ex.InnerException != null)
                    throw new Exception("Falha na autenticação: " + ex.Message + " - " + ex.InnerException.Message);
                else
                    throw new Exception("Falha na autenticação: " + ex.Message);
            }
        }
    }
}
