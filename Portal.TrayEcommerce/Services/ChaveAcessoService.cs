/*
 * Obtains and renews the access token for the Tray store API over HTTP. GerarChaveAcessoApi posts
 * the configured consumer key, secret and code as a form to UrlApiTray plus /auth/.
 * AtualizarChaveAcessoApi sends a GET to the same path with the refresh token held in the static
 * Utils.ChaveAcessoAtual, so it needs a key from an earlier call. Both read the JSON reply into
 * ChaveAcessoWebApi, fall back to reading its fields by their JSON names, and turn every failure
 * into a plain Exception carrying the messages. Utils stores the returned key and decides which of
 * the two to call.
 */
using Portal.TrayEcommerce.Helpers;
using IntegracaoB2B.Common.Models.PortalTrayEcommerce;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text.Json;
using System.Web;

namespace Portal.TrayEcommerce.Services
{
    public class ChaveAcessoService : IChaveAcessoService
    {
        /// <summary>
        /// Singleton settings registered in AreaRegistration. Only UrlApiTray and the three
        /// consumer values are read here.
        /// </summary>
        private readonly IConfigTrayEcommerce _configTrayEcommerce;

        public ChaveAcessoService(IConfigTrayEcommerce configTrayEcommerce)
        {
            _configTrayEcommerce = configTrayEcommerce;
        }

        /// <summary>
        /// Gera a chave de acesso que será utilizada em todas as requisições
        /// </summary>
        public ChaveAcessoWebApi GerarChaveAcessoApi()
        {
            try
            {
                var url = (_configTrayEcommerce.UrlApiTray + "/auth/");
                //gerando requisição
                NameValueCollection parametros = new NameValueCollection()
                {
                    { "consumer_key", _configTrayEcommerce.ConsumerKey},
                    { "consumer_secret", _configTrayEcommerce.ConsumerSecret},
                    { "code", _configTrayEcommerce.ConsumerCode }
                };

                var query = new List<String>();
                foreach (string key in parametros)
                {
                    // Each value is URL-encoded so characters such as & or = in the secret can't
                    // split the form body. For example, "a b&c" is sent as "a+b%26c".
                    query.Add(key + "=" + HttpUtility.UrlEncode(parametros[key]));
                }
                var postData = String.Join("&", query.ToArray());

                HttpWebRequest httpWReq = WebRequest.Create(url) as HttpWebRequest;
                httpWReq.Method = "POST";
                httpWReq.ContentType = "application/x-www-form-urlencoded";
                // The writer must be closed before GetResponse, because closing it flushes the
                // text and ends the request body.
                StreamWriter requestWriter = new StreamWriter(httpWReq.GetRequestStream());
                requestWriter.Write(postData);
                requestWriter.Close();

                StreamReader responseReader = new StreamReader(httpWReq.GetResponse().GetResponseStream());
                string json = responseReader.ReadToEnd();

                var chaveAcesso = JsonSerializer.Deserialize<ChaveAcessoWebApi>(json);

                // When the typed pass leaves Access_Token null, the reply is read again as a
                // dictionary keyed by JSON field name. A reply without "code" throws
                // KeyNotFoundException, which the general catch rewraps.
                if (chaveAcesso.Access_Token == null)
                {
                    var camposJson = JsonSerializer.Deserialize<Dictionary<string, object>>(json);
                    int.TryParse(camposJson["code"].ToString(), out var codigo);

                    // Only codes 200 and 201 fill the key. Any other code returns the object with
                    // its token still null, and the caller gets it without an error.
                    if (codigo == 200 || codigo == 201)
                    {
                        chaveAcesso.Access_Token = camposJson["access_token"].ToString();
                        chaveAcesso.Refresh_Token = camposJson["refresh_token"].ToString();
                        chaveAcesso.Code = Convert.ToInt32(camposJson["code"].ToString());
                        chaveAcesso.Message = camposJson["message"].ToString();
                        chaveAcesso.Date_Expiration_Access_Token = Convert.ToDateTime(camposJson["date_expiration_access_token"].ToString());
                        chaveAcesso.Date_Expiration_Refresh_Token = Convert.ToDateTime(camposJson["date_expiration_refresh_token"].ToString());
                        chaveAcesso.Date_Activation_Access_Token = Convert.ToDateTime(camposJson["date_activated"].ToString());
                        chaveAcesso.Store_Id = Convert.ToInt32(camposJson["store_id"].ToString());
                    }
                }

                responseReader.Close();
                return chaveAcesso;
            }
            catch (WebException wex)
            {
                // With a response attached, the message also carries the response body, read by
                // Utils.TratarWebException. The exception thrown here isn't caught by the sibling
                // catch below.
                if (wex.Response != null)
                    throw new Exception(Helpers.Utils.TratarWebException(wex));
                else
                    throw new Exception(wex.Message);
            }
            catch (Exception ex)
            {
                // Only one level of inner exception reaches the message, and the original
                // exception object is not attached.
                if (ex.InnerException != null)
                    throw new Exception(ex.Message + " - " + ex.InnerException.Message);
                else
                    throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Utilizado para gerar uma nova chave de acesso da aplicação
        /// </summary>
        public ChaveAcessoWebApi AtualizarChaveAcessoApi()
        {
            try
            {
                // Reads the refresh token from the shared static key. If Utils.ChaveAcessoAtual is
                // null, the resulting NullReferenceException is rewrapped by the catch below.
                NameValueCollection parametros = new NameValueCollection()
                {
                    { "refresh_token", Utils.ChaveAcessoAtual.Refresh_Token }
                };

                var query = new List<String>();
                foreach (string key in parametros)
                {
                    query.Add(key + "=" + HttpUtility.UrlEncode(parametros[key]));
                }
                var parametro = String.Join("&", query.ToArray());
                // The refresh is a GET with the token in the query string, encoded the same way as
                // the form above.
                WebRequest request = WebRequest.Create("" + _configTrayEcommerce.UrlApiTray + "/auth/?" + parametro);
                request.Credentials = CredentialCache.DefaultCredentials;
                // HTTP error statuses surface here as WebException. With no WebException catch in
                // this method, the response body is not added to the message.
                WebResponse response = request.GetResponse();

                StreamReader responseReader = new StreamReader(response.GetResponseStream());
                string json = responseReader.ReadToEnd();

                var chaveAcesso = JsonSerializer.Deserialize<ChaveAcessoWebApi>(json);
                if (chaveAcesso.Access_Token == null)
                {
                    var camposJson = JsonSerializer.Deserialize<Dictionary<string, object>>(json);
                    int.TryParse(camposJson["code"].ToString(), out var codigo);

                    if (codigo == 200 || codigo == 201)
                    {
                        chaveAcesso.Access_Token = camposJson["access_token"].ToString();
                        chaveAcesso.Refresh_Token = camposJson["refresh_token"].ToString();
                        chaveAcesso.Code = Convert.ToInt32(camposJson["code"].ToString());
                        chaveAcesso.Message = camposJson["message"].ToString();
                        chaveAcesso.Date_Expiration_Access_Token = Convert.ToDateTime(camposJson["date_expiration_access_token"].ToString());
                        chaveAcesso.Date_Expiration_Refresh_Token = Convert.ToDateTime(camposJson["date_expiration_refresh_token"].ToString());
                        chaveAcesso.Date_Activation_Access_Token = Convert.ToDateTime(camposJson["date_activated"].ToString());
                        chaveAcesso.Store_Id = Convert.ToInt32(camposJson["store_id"].ToString());
                    }
                }

                responseReader.Close();
                response.Close();

                return chaveAcesso;
            }
            catch (Exception ex)
            {
                if (ex.InnerException != null)
                    throw new Exception(ex.Message + " - " + ex.InnerException.Message);
                else
                    throw new Exception(ex.Message);
            }
        }
    }
}
