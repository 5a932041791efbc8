/*
 * Fetches the configuration from the local API with a blocking GET and turns the JSON body into a
 * ConfiguracaoApi.
 */
using IntegracaoB2B.Common.Models;
using Newtonsoft.Json;
using System;
using System.Net.Http;

namespace IntegracaoB2B.Services
{
    public class ServiceConfiguracao
    {
        public ConfiguracaoApi ObterConfiguracao(string urlApiBase) 
        {
            using (var httpClient = new HttpClient())
            {
                using (var response = httpClient.GetAsync($"{urlApiBase}Configuracao/ObterConfiguracao").Result)
                {
                    if (!response.IsSuccessStatusCode)
                    {
                        // A non-success status becomes an exception that carries only the status
                        // code, and the form's Load shows that message.
                        throw new Exception($"Erro ao obter configurações: {response.StatusCode.ToString()}");
                    }

                    return JsonConvert.DeserializeObject<ConfiguracaoApi>(response.Content.ReadAsStringAsync().Result);
                }
            }
        }
    }
}
