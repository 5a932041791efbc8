/*
 * Turns one dynamically typed product row from a Dapper query into an ItemPedidoDto for this
 * partial PedidoRepository. The configured database type picks the member names used to read the
 * row: upper-case ones for Firebird, mixed-case ones for every other type. The price list code
 * comes from the argument, and the quantity always starts at zero.
 */
using Portal.CommercePlus.Models.IXVINIA2003;
using IntegracaoB2B.Common.Helpers;
using Dapper;
using Microsoft.Extensions.Configuration;
using IntegracaoB2B.Common.Models.PortalCommercePlus;

namespace Portal.CommercePlus.Repository.Ixvinia2003
{
    public partial class PedidoRepository : IPedidoRepository
    {
        /// <summary>
        /// A null row gives a null result rather than an empty DTO, so callers must check for null.
        /// </summary>
        private ItemPedidoDto TratarProduto(dynamic dynProd, int codLista)
        {
            if (dynProd == null)
            {
                return null;
            }

            var itemPedidoDto = new ItemPedidoDto();

            // Firebird returns upper-case column names, so the dynamic members are read
            // under those names here.
            if (_configCommercePlus.TipoBancoDados == IConfigCommercePlus.EnumTipoBancoDados.Firebird)
            {
                // Both branches fill the same fields in the same order and differ only in member
                // casing, so a new column has to be added to both branches.
                itemPedidoDto.CodProduto = DynamicUtil.ToInt(dynProd.CODIGO, true);
                itemPedidoDto.CodListaPreco = codLista;
                // Quantity is set to zero here, so the product's data carries no ordered amount.
                itemPedidoDto.Quantidade = 0;
                itemPedidoDto.ValorCustoFor = DynamicUtil.ToDecimal(dynProd.VALORCUSTOFOR, true);
                itemPedidoDto.ValorCustoMed = DynamicUtil.ToDecimal(dynProd.VALORCUSTOMEDIO, true);
                itemPedidoDto.ValorCustoUlt = DynamicUtil.ToDecimal(dynProd.VALORULTIMACOMPRA, true);
                itemPedidoDto.ValorCustoUltReal = DynamicUtil.ToDecimal(dynProd.VALORULTIMACOMPRAREAL, true);
                itemPedidoDto.AliqIPI = DynamicUtil.ToDecimal(dynProd.ALIQIPI, true);
                itemPedidoDto.IpiSobreVenda = DynamicUtil.ToBool(dynProd.IPISOBREVENDA, true);
                itemPedidoDto.EhKit = DynamicUtil.ToBool(dynProd.EHKIT, true);
                itemPedidoDto.TipoLote = DynamicUtil.ToInt(dynProd.TIPOLOTE, true);
                itemPedidoDto.FlagValidadeLote = DynamicUtil.ToBool(dynProd.FLAGVALIDADELOTE, true);
            }
            else
            {
                // Any database type other than Firebird reads the mixed-case member names below.
                itemPedidoDto.CodProduto = DynamicUtil.ToInt(dynProd.Codigo, true);
                itemPedidoDto.CodListaPreco = codLista;
                itemPedidoDto.Quantidade = 0;
                itemPedidoDto.ValorCustoFor = DynamicUtil.ToDecimal(dynProd.ValorCustoFor, true);
                // The DTO and column names differ for some fields: ValorCustoMed reads
                // ValorCustoMedio, and ValorCustoUlt reads ValorUltimaCompra.
                itemPedidoDto.ValorCustoMed = DynamicUtil.ToDecimal(dynProd.ValorCustoMedio, true);
                itemPedidoDto.ValorCustoUlt = DynamicUtil.ToDecimal(dynProd.ValorUltimaCompra, true);
                itemPedidoDto.ValorCustoUltReal = DynamicUtil.ToDecimal(dynProd.ValorUltimaCompraReal, true);
                itemPedidoDto.AliqIPI = DynamicUtil.ToDecimal(dynProd.AliqIPI, true);
                itemPedidoDto.IpiSobreVenda = DynamicUtil.ToBool(dynProd.IpiSobreVenda, true);
                itemPedidoDto.EhKit = DynamicUtil.ToBool(dynProd.EhKit, true);
                itemPedidoDto.TipoLote = DynamicUtil.ToInt(dynProd.TipoLote, true);
                itemPedidoDto.FlagValidadeLote = DynamicUtil.ToBool(dynProd.FlagValidadeLote, true);
            }

            return itemPedidoDto;
        }
    }
}
