/*
 * Turns a sequence of dynamic order-item rows into a list of IntegracaoPedidoItem, reading each
 * column under the spelling used by the configured database engine. Null input yields null, while
 * an empty sequence yields an empty list.
 */
using System.Collections.Generic;
using System.Text.Json;
using Dapper;
using Newtonsoft.Json;
using FirebirdSql.Data.FirebirdClient;
using IntegracaoB2B.Common.Models;
using IntegracaoB2B.Common.Helpers;
using IntegracaoB2B.Common.Models.PortalCommercePlus;
using Portal.CommercePlus.Models.IXVINIA2003;
using System.Net.Http;

namespace Portal.CommercePlus.Repository.Ixvinia2003
{
    public partial class IntegracaoPedidoRepository : IIntegracaoPedidoRepository
    {
        /// <summary>
        /// Builds one item per row, keeping the input order; duplicate rows become duplicate items.
        /// </summary>
        private List<IntegracaoPedidoItem> ObterIntegracaoPedidoItem(dynamic dynItens)
        {
            // Callers see null here but an empty list for an empty sequence, so the two cases must
            // be told apart.
            if (dynItens == null)
                return null;

            var itens = new List<IntegracaoPedidoItem>();

            // Because dynItens is dynamic, the foreach binds at runtime, and a value that is not
            // enumerable fails only when this runs.
            foreach (var dynItem in dynItens)
            {
                var item = new IntegracaoPedidoItem();

                // Each engine returns these columns under its own spelling. Firebird rows are
                // read by the upper-case names, so renaming a column in either query means
                // changing the matching branch here.
                if (_configCommercePlus.TipoBancoDados == IConfigCommercePlus.EnumTipoBancoDados.Firebird)
                {
                    item.IdRegistroItem = DynamicUtil.ToInt(dynItem.IDREGISTROITEM);
                    item.IdRegistroPedido = DynamicUtil.ToInt(dynItem.IDREGISTROPEDIDO);
                    // The product id columns are named Cod… in the row but stored in Id…
                    // properties.
                    item.IdProdutoIxvinia = DynamicUtil.ToInt(dynItem.CODPRODUTOIXVINIA);
                    item.IdProdutoSite = DynamicUtil.ToString(dynItem.CODPRODUTOSITE);
                    item.Quantidade = DynamicUtil.ToDecimal(dynItem.QUANTIDADE, true);
                    item.ValorUnitario = DynamicUtil.ToDecimal(dynItem.VALORUNITARIO, true);
                    // ValorTotal is copied as read, not derived from Quantidade times
                    // ValorUnitario, so a row with 3 at 10.00 and a stored total of 29.50 keeps
                    // 29.50.
                    item.ValorTotal = DynamicUtil.ToDecimal(dynItem.VALORTOTAL, true);
                }
                else
                {
                    // Every engine other than Firebird goes through this mixed-case branch.
                    item.IdRegistroItem = DynamicUtil.ToInt(dynItem.IdRegistroItem);
                    item.IdRegistroPedido = DynamicUtil.ToInt(dynItem.IdRegistroPedido);
                    item.IdProdutoIxvinia = DynamicUtil.ToInt(dynItem.CodProdutoIxvinia);
                    item.IdProdutoSite = DynamicUtil.ToString(dynItem.CodProdutoSite);
                    item.Quantidade = DynamicUtil.ToDecimal(dynItem.Quantidade, true);
                    item.ValorUnitario = DynamicUtil.ToDecimal(dynItem.ValorUnitario, true);
                    // Same three decimal fields as the Firebird branch, converted with the same
                    // flag.
                    item.ValorTotal = DynamicUtil.ToDecimal(dynItem.ValorTotal, true);
                }

                itens.Add(item);
            }

            return itens;
        }
    }
}
