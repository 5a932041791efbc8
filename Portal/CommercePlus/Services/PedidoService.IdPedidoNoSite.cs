/*
 * Records an order code on a CommercePlus site order by sending a PUT with {"iderp": code} to that
 * order's endpoint.
 */
using System.Dynamic;
using IntegracaoB2B.Common.Models.PortalCommercePlus;

namespace Portal.CommercePlus.Services;

public partial class PedidoService : IPedidoService
{
    private void SetarIdPedidoIxviniaNoSite(dynamic pedidoSite, string codPedidoIxvinia)
    {
        // The order id comes from the dynamic pedidoSite, so idpedido is resolved at runtime from
        // whatever object the caller passes.
        var url = string.Format("{0}/pedidos/{1}", _configCommercePlus.UrlApiCommercePlus, pedidoSite.idpedido);
        
        // Newtonsoft writes the ExpandoObject's members as a JSON object, giving {"iderp":
        // codPedidoIxvinia}.
        dynamic pedido = new ExpandoObject();
        pedido.iderp = codPedidoIxvinia;
    
        _utilService.PutSetarIdPedidoIxviniaNoSite(url, Newtonsoft.Json.JsonConvert.SerializeObject(pedido));
    }
}
