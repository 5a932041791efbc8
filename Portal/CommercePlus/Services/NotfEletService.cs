using IntegracaoB2B.Common.Helpers;
using Newtonsoft.Json;

namespace Portal.CommercePlus.Services
{
    /// <summary>
    /// Nota de um pedido do site, montada a partir do json do pedido recebido da API.
    /// </summary>
    public class NotfEletService
    {
        public string idpedido { get; set; }
        public string Json { get; set; }

        public NotfEletService(string json)
        {
            dynamic nota = JsonConvert.DeserializeObject<dynamic>(json);

            idpedido = DynamicUtil.ToString(nota?.idpedido);
            Json = json;
        }
    }
}
