using System;
using Portal.CommercePlus.Models.IXVINIA2003;
using System.Xml;
using Newtonsoft.Json;
using IntegracaoB2B.Common.Helpers;
using Newtonsoft.Json.Linq;

namespace Portal.CommercePlus.Services;

public partial class PedidoService : IPedidoService
{
    /// <summary>
    /// Esta função simples cria uma integração de pedido e um pedido sem necessidade de procurar por clientes novos.
    /// </summary>
    /// <param name="pedidoIxvinia"></param>
    /// <param name="itensPed"></param>
    /// <param name="totalProdutos"></param>
    /// <param name="totalPedido"></param>
    /// <param name="valorfrete"></param>
    /// <param name="xmlJsonPedido"></param>
    /// <param name="numPedidoECommerce"></param>
    /// <param name="valordesconto"></param>
    /// <param name="jsonPedido"></param>
    /// <returns></returns>
    private IntegracaoPedido CriarIntegracaoPedido(Pedido pedidoIxvinia, JArray itensPed, decimal totalProdutos,
        decimal valorfrete, decimal totalPedido, XmlDocument xmlJsonPedido, decimal valordesconto,
        string numPedidoECommerce, string jsonPedido)
    {
        // DataColeta uses local time, and IdRegistro and CodControle are left at 0 by this method.
        IntegracaoPedido integracaoPedido = new IntegracaoPedido
        {
            IdRegistro = 0,
            CodPlataforma = (short)_configCommercePlus.CodigoPlataforma,
            NumeroPedidoOrigem = numPedidoECommerce,
            DataColeta = DateTime.Now,
            EmpresaPedidoGerado = pedidoIxvinia.Empresa,
            CodPedidoGerado = pedidoIxvinia.CodPedido,
            TotalProduto = totalProdutos,
            ValorFrete = valorfrete,
            TotalPedido = totalPedido,
            Observacoes = pedidoIxvinia.Observacoes,
            NumeroItens = pedidoIxvinia.ListaItens.Count,
            JsonPedido = xmlJsonPedido.OuterXml,
            CodCondPagto = pedidoIxvinia.CodCondPagto,
            CodControle = 0,
            CodRastreio = string.Empty,
            ValorDesconto = valordesconto,
            ArquivoJson = jsonPedido
        };

        // Atribui os itens
        foreach (dynamic item in itensPed)
        {
            // Verifica se o item é um kit
            JArray itensKit = null;
            var kit = false;
            // Any failure reading item.kit is swallowed here, so a line whose kit cannot be read
            // as an array is recorded as a plain product with its own sku and price.
            try
            {
                itensKit = item.kit;
                // A kit array that is null or empty also counts as no kit, so the line falls
                // through to the single-product path below.
                kit = itensKit != null && itensKit.Count > 0;
            }
            catch
            {
            }

            // Quantidade do item
            dynamic quantidadeItem = DynamicUtil.ToDecimal(item.qtd, true);

            if (kit){
                foreach (dynamic itemKit in itensKit){
                    int codItemKitIxvinia = DynamicUtil.ToInt(itemKit.sku, true);

                    // CodigoSku do Commerce plus
                    string codItemKitCommercePlus = itemKit.skucp.ToString();

                    decimal precoUnit = DynamicUtil.ToDecimal(itemKit.precounit, true);
                    // Each part's quantity is scaled by the kit line quantity: 2 kits with 3 units
                    // of a part give 6.
                    decimal quantidade = quantidadeItem * DynamicUtil.ToDecimal(itemKit.qtd, true);
                    // The part total uses the scaled quantity, so a part at 10.00 in that example
                    // totals 60.00; no rounding is applied.
                    decimal vTotal = precoUnit * quantidade;


                    IntegracaoPedidoItem integracaoPedidoItem = CriarIntegracaoItem(codItemKitIxvinia, codItemKitCommercePlus, quantidade, precoUnit, vTotal);
                    integracaoPedido.ItensPedido.Add(integracaoPedidoItem);
                }
                // The kit line itself is never recorded, only its parts. ItensPedido can therefore
                // hold more entries than NumeroItens, which is taken from
                // pedidoIxvinia.ListaItens.
                continue;
            }

            int codigoIxvinia = DynamicUtil.ToInt(item.sku, true);

            // CodigoSku do Commerce plus
            string codigoCommercePlus = item.skucp.ToString();

            ////// Preço unitário
            decimal precoUnitario = DynamicUtil.ToDecimal(item.precounit, true);

            ////// Quantidade
            decimal quantidadeProduto = DynamicUtil.ToDecimal(item.qtd, true);

            ////// Valor total
            decimal valorTotal = precoUnitario * quantidadeProduto;

            // Cria o item e coloca na lista de itens dentro do pedido
            IntegracaoPedidoItem integracaoPedidoItemUnit = CriarIntegracaoItem(codigoIxvinia, codigoCommercePlus, quantidadeProduto, precoUnitario, valorTotal);
            integracaoPedido.ItensPedido.Add(integracaoPedidoItemUnit);
        }

        return integracaoPedido;

        IntegracaoPedidoItem CriarIntegracaoItem(int codProduto, string codCommercePlus, decimal quantidade,
            decimal precoUnit, decimal valorTotal)
        {
            // IdRegistroPedido is 0 here; the item is tied to its order only by being added to
            // ItensPedido.
            return new IntegracaoPedidoItem
            {
                IdRegistroItem = 0,
                IdRegistroPedido = 0,
                IdProdutoIxvinia = codProduto,
                IdProdutoSite = codCommercePlus,
                Quantidade = quantidade,
                ValorUnitario = precoUnit,
                ValorTotal = valorTotal
            };
        }
    }
}
