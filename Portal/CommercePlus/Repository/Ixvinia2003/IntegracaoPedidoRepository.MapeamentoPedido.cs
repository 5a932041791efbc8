/*
 * Turns one dynamic query row into an IntegracaoPedido. It reads the same seventeen fields in both
 * branches, choosing the column-name casing from the database type configured in
 * _configCommercePlus. Every value passes through a DynamicUtil converter for its target type.
 * Once the header fields are set, the order's items are attached from GetLayoutItensPedido using
 * the record id just read, so the returned object carries both header and items.
 */
using Dapper;
using IntegracaoB2B.Common.Helpers;
using IntegracaoB2B.Common.Models.PortalCommercePlus;
using Portal.CommercePlus.Models.IXVINIA2003;
using System;
using System.Dynamic;
using static IntegracaoB2B.Common.Models.PortalCommercePlus.IConfigCommercePlus;

namespace Portal.CommercePlus.Repository.Ixvinia2003
{
    public partial class IntegracaoPedidoRepository : IIntegracaoPedidoRepository
    {
        /// <summary>
        /// The row is typed dynamic, so each column name is bound only at run time and the compiler
        /// never checks these names against the query that produced the row.
        /// </summary>
        private IntegracaoPedido ObterIntegracaoPedido(dynamic dynIntegracao)
        {
            var integracaopedido = new IntegracaoPedido();

            #region Monta Json
            // Firebird rows are read by upper-case column names, and every other database type
            // goes to the else branch. The #endregion between the blocks does not split the
            // if/else.
            if (_configCommercePlus.TipoBancoDados == EnumTipoBancoDados.Firebird)
            {
                integracaopedido.IdRegistro = DynamicUtil.ToInt(dynIntegracao?.IDREGISTRO);
                // CodPlataforma is a short, so the int from DynamicUtil goes through
                // Convert.ToInt16, which throws OverflowException outside -32768 to 32767; a
                // stored 40000, for example, fails the whole mapping.
                integracaopedido.CodPlataforma = Convert.ToInt16(DynamicUtil.ToInt(dynIntegracao?.CODPLATAFORMA));
                
                // Property and column names differ for ArquivoJson (ARQUIVOJSONPEDIDO) below, so
                // keep each pair in step in both branches.
                integracaopedido.NumeroPedidoOrigem = DynamicUtil.ToString(dynIntegracao?.NUMEROPEDIDOORIGEM);
                integracaopedido.DataColeta = DynamicUtil.ToDateTime(dynIntegracao?.DATACOLETA);
                integracaopedido.EmpresaPedidoGerado = DynamicUtil.ToInt(dynIntegracao?.EMPRESAPEDIDOGERADO);
                // CodPedidoGerado, NumeroItens and the money fields pass true to their converter,
                // while IdRegistro, EmpresaPedidoGerado and CodControle do not; keep the same
                // choice per field in both branches so both database types map alike.
                integracaopedido.CodPedidoGerado = DynamicUtil.ToInt(dynIntegracao?.CODPEDIDOGERADO, true);
                integracaopedido.TotalProduto = DynamicUtil.ToDecimal(dynIntegracao?.TOTALPRODUTO, true); // moeda
                integracaopedido.ValorFrete = DynamicUtil.ToDecimal(dynIntegracao?.VALORFRETE, true);       // moeda
                integracaopedido.TotalPedido = DynamicUtil.ToDecimal(dynIntegracao?.TOTALPEDIDO, true);     // moeda
                integracaopedido.Observacoes = DynamicUtil.ToString(dynIntegracao?.OBSERVACOES);
                integracaopedido.NumeroItens = DynamicUtil.ToInt(dynIntegracao?.NUMEROITENS, true);
                integracaopedido.JsonPedido = DynamicUtil.ToString(dynIntegracao?.JSONPEDIDO);
                integracaopedido.CodCondPagto = DynamicUtil.ToString(dynIntegracao?.CODCONDPAGTO);
                integracaopedido.CodControle = DynamicUtil.ToInt(dynIntegracao?.CODCONTROLE);
                integracaopedido.CodRastreio = DynamicUtil.ToString(dynIntegracao.CODRASTREIO);
                integracaopedido.ValorDesconto = DynamicUtil.ToDecimal(dynIntegracao?.VALORDESCONTO, true); // moeda
                integracaopedido.ArquivoJson = DynamicUtil.ToString(dynIntegracao?.ARQUIVOJSONPEDIDO);
            }
            #endregion
            else
            {
                // Here the column names match the property names in mixed case. Renaming a column
                // in the query means editing this branch and the Firebird branch together.
                integracaopedido.IdRegistro = DynamicUtil.ToInt(dynIntegracao?.IdRegistro);
                integracaopedido.CodPlataforma = Convert.ToInt16(DynamicUtil.ToInt(dynIntegracao?.CodPlataforma));
                
                integracaopedido.NumeroPedidoOrigem = DynamicUtil.ToString(dynIntegracao?.NumeroPedidoOrigem);
                integracaopedido.DataColeta = DynamicUtil.ToDateTime(dynIntegracao?.DataColeta);
                integracaopedido.EmpresaPedidoGerado = DynamicUtil.ToInt(dynIntegracao?.EmpresaPedidoGerado);
                integracaopedido.CodPedidoGerado = DynamicUtil.ToInt(dynIntegracao?.CodPedidoGerado, true);
                integracaopedido.TotalProduto = DynamicUtil.ToDecimal(dynIntegracao?.TotalProduto, true);  // moeda
                integracaopedido.ValorFrete = DynamicUtil.ToDecimal(dynIntegracao?.ValorFrete, true);      // moeda
                integracaopedido.TotalPedido = DynamicUtil.ToDecimal(dynIntegracao?.TotalPedido, true);    // moeda
                integracaopedido.Observacoes = DynamicUtil.ToString(dynIntegracao?.Observacoes);
                integracaopedido.NumeroItens = DynamicUtil.ToInt(dynIntegracao?.NumeroItens, true);
                integracaopedido.JsonPedido = DynamicUtil.ToString(dynIntegracao?.JsonPedido);
                integracaopedido.CodCondPagto = DynamicUtil.ToString(dynIntegracao?.CodCondPagto);
                integracaopedido.CodControle = DynamicUtil.ToInt(dynIntegracao?.CodControle);
                integracaopedido.CodRastreio = DynamicUtil.ToString(dynIntegracao.CodRastreio);
                integracaopedido.ValorDesconto = DynamicUtil.ToDecimal(dynIntegracao?.ValorDesconto, true); // moeda
                integracaopedido.ArquivoJson = DynamicUtil.ToString(dynIntegracao.ArquivoJsonPedido);
            }

            // This runs after the if/else because it needs IdRegistro, which either branch sets
            // first. It is called once for every row mapped by this method.
            integracaopedido.ItensPedido = GetLayoutItensPedido(integracaopedido.IdRegistro);

            // The caller receives one fully populated order with its item list already attached,
            // so no further lookup is needed here.
            return integracaopedido;
        }
    }
}
