/*
 * Posts a JSON string to a URL with unit and key headers and returns the reply body parsed as a
 * dynamic JSON object. Each failure is rethrown as a plain exception.
 */
using IntegracaoB2B.Common.Helpers;
using IntegracaoB2B.Common.Models.PortalObdador;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace Portal.Obdador.Services
{
    public class UtilService : IUtilService
    {
        private readonly System.Net.Http.IHttpClientFactory _httpClientFactory;
        private readonly IConfigObdador _configObdador;

        public UtilService(System.Net.Http.IHttpClientFactory clientFactory, IConfigObdador configObdador)
        {
            _httpClientFactory = clientFactory;
            _configObdador = configObdador;
        }

        public async Task<dynamic> PostAsync(string url, string postString, string chaveAcesso)
        {
            try
            {
                Uri uri = new Uri(url);
                var client = _httpClientFactory.CreateClient();

                var content = new System.Net.Http.StringContent(postString, Encoding.UTF8, "application/json");

                // The unit header comes from injected configuration and the key header from the
                // caller; both go on this client's default headers.
                client.DefaultRequestHeaders.Add("unit", _configObdador.Unit.ToString());
                client.DefaultRequestHeaders.Add("key", chaveAcesso);

                // The body is read whatever the status code, so an error reply is parsed like a
                // success.
                var response = await client.PostAsync(uri, content).Result.Content.ReadAsStreamAsync();

                return JsonConvert.DeserializeObject<dynamic>((new StreamReader(response)).ReadToEnd());

            }
            catch (WebException wex)
            {
                if (wex.Response != null)
                {
                    // A WebException that carries a response gets its message built by
                    // Utils.TratarWebException.
                    throw new Exception(Utils.TratarWebException(wex));
                }
                else
                {
                    throw wex;
                }
            }
            catch (Exception ex)
            {
                // For other failures, outer and inner messages are joined with " - ", giving e.g.
                // "A - B".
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
