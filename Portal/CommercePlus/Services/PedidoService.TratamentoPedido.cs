/*
 * Decides whether one site order becomes an ERP order. TratarPedido takes the dynamic order's
 * idpedido and returns 0 when it is empty. It also returns 0 after logging and sending the
 * existing ERP code to the site when an integration record already exists, and 0 after logging
 * when the customer address lacks idendereco or uf. Only when all checks pass does
 * CriarPedidoIxvinia run, and its result is returned. Any exception is rethrown as a new Exception
 * carrying the original's full text.
 */
using FirebirdSql.Data.FirebirdClient;
using IntegracaoB2B.Common.Helpers;
using Portal.CommercePlus.Models.IXVINIA2003;
using Portal.CommercePlus.Repository.Ixvinia2003;
using System;
using System.Data.SqlClient;
using System.Text.Json;
using System.Web;

namespace Portal.CommercePlus.Services
{
    public partial class PedidoService : IPedidoService
    {
        private int TratarPedido(dynamic pedidoSite, string jsonPedido)
        {
            //PEDIDO IMPORTADO
            try
            {
                LogIntegracaoCommercePlus logIntegracao = new LogIntegracaoCommercePlus();
                // An empty id returns 0 at once, with no log entry.
                if (String.IsNullOrEmpty(pedidoSite.idpedido.ToString()))
                {
                    return 0;
                }

                var idPedido = pedidoSite.idpedido.ToString();
                if (String.IsNullOrEmpty(idPedido))
                {
                    logIntegracao.IdRegistroCommercePlus = String.Empty;
                    logIntegracao.IdRegistroIxvinia = String.Empty;
                    logIntegracao.Mensagem = $@"Número do pedido Site inválido: Número: {idPedido}";
                    RegistrarLog(logIntegracao, "Pedidos");
                    return 0;
                }

                // An existing record means the order is not created again. The method still
                // answers 0, yet the site is given the ERP code already generated.
                dynamic pedidoIxvinia = _integracaoPedidoRepository.GetLayoutIntegracaoPedido(idPedido);
                if (pedidoIxvinia != null)
                {
                    // DynamicUtil.ToInt converts the stored CodPedidoGerado. For example, 1523 is
                    // logged as "1523" and also sent to the site as "1523".
                    var codPedidoIxvinia = DynamicUtil.ToInt(pedidoIxvinia.CodPedidoGerado);
                    logIntegracao.IdRegistroCommercePlus = idPedido;
                    logIntegracao.IdRegistroIxvinia = pedidoIxvinia.CodPedidoGerado.ToString();
                    logIntegracao.Mensagem = $@"Pedido já importado para o sistema";
                    RegistrarLog(logIntegracao, "Pedido");
                    SetarIdPedidoIxviniaNoSite(pedidoSite, codPedidoIxvinia.ToString());
                    return 0;
                }

                // Both idendereco and uf must be present. This exit writes no integration record,
                // so nothing here marks the order as handled.
                if (pedidoSite.cliente.endereco.idendereco == null || pedidoSite.cliente.endereco.uf == null)
                {
                    LogIntegracaoCommercePlus logIntegracao1 = new LogIntegracaoCommercePlus()
                    {
                        IdRegistroCommercePlus = pedidoSite.idpedido.ToString(),
                        IdRegistroIxvinia = String.Empty,
                        Mensagem = $@"Pedido não foi importado por falta de dados do endereço no cliente. Nova tentativa ocorrerá em breve"
                    };
                    RegistrarLog(logIntegracao1, "Pedidos");
                    return 0;
                }

                // Every earlier exit returns 0, so the value here is whatever CriarPedidoIxvinia
                // returns for the order and its raw JSON.
                return CriarPedidoIxvinia(pedidoSite, jsonPedido);
            }
            catch (Exception ex)
            {
                // ex.ToString() keeps the type name, message and stack trace as text. The rethrown
                // object is a plain Exception, though, so callers can no longer catch by the
                // original exception type.
                throw new Exception(ex.ToString());
            }
        }

    }
}
