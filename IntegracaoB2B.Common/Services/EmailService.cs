/*
 * Posts an EmailRequestIxvinia as JSON to a fixed mail endpoint and turns the reply into an
 * EmailResponse. Successful and HTTP 500 replies are both parsed and returned, so callers must
 * check IsSucesso. Every other status, and any network or parse failure, reaches the caller as an
 * Exception.
 */
using IntegracaoB2B.Common.Models;
using Newtonsoft.Json;
using System.Net.Http.Json;

namespace IntegracaoB2B.Common.Services
{
    public class EmailService : IEmailService
    {
        private readonly IHttpClientFactory _httpClientFactory;
        public EmailService(IHttpClientFactory httpClientFactory)
        {
            _httpClientFactory = httpClientFactory;
        }
        public async Task<EmailResponse> EnviarEmail(EmailRequestIxvinia emailRequest)
        {
            try
            {
                try
                {
                    EmailResponse response = null;
                    var httpClient = _httpClientFactory.CreateClient();
                    string url = "http://sendmail.gestoremail.example/Servicos/GestorEmail/Api/GerenteEmail?chave=CHAVE_API";

                    // JsonContent.Create writes the body with System.Text.Json web defaults,
                    // giving camelCase names, while replies are read with Newtonsoft.
                    var request = new HttpRequestMessage(HttpMethod.Post, new Uri(url))
                    {
                        Content = JsonContent.Create(emailRequest),
                    };
                    var httpResponse = await httpClient.SendAsync(request);

                    if (httpResponse.IsSuccessStatusCode)
                    {
                        response = JsonConvert.DeserializeObject<EmailResponse>(await httpResponse.Content.ReadAsStringAsync());
                        return response;
                    }
                    else
                    {
                        // A 500 reply is parsed and returned instead of thrown; if its body is not
                        // valid JSON, the parse throws and the error is wrapped below.
                        if(httpResponse.StatusCode == System.Net.HttpStatusCode.InternalServerError)
                        {
                            response = JsonConvert.DeserializeObject<EmailResponse>(await httpResponse.Content.ReadAsStringAsync());
                            return response;
                        }
                        else
                        {
                            // For any other non-success status this throws HttpRequestException.
                            httpResponse.EnsureSuccessStatusCode();
                            return response;
                        }    
                    }
                   
                }
                catch (Exception excResult)
                {
                    throw new Exception("Falha na comunicação com o serviço IxviniaWeb API: " + excResult.Message + ". Verifique se o serviço esta ativo e se o endereço de conexão esta correto.");
                }
            }
            catch (Exception ex)
            {
                // Errors wrapped by the inner catch land here as well, so the caller sees this
                // prefix followed by the inner message.
                throw new Exception("Falha na comunicação com o serviço IxviniaWeb API, verifique se o serviço esta ativo e se o endereço de conexão esta correto" + ex.Message);
            }
        }

    }
}
