/*
 * Turns loosely typed invoice rows returned by a query into DadosFiscais objects.
 * ObterDadosFiscais walks the rows and hands each one to CriarDadosFiscais. CriarDadosFiscais
 * picks the column-name spelling from the configured database engine and converts each column
 * through DynamicUtil. Rows that map to null are left out, so the list can be shorter than the
 * input.
 */
using Dapper;
using FirebirdSql.Data.FirebirdClient;
using IntegracaoB2B.Common.Helpers;
using IntegracaoB2B.Common.Models;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using Portal.CommercePlus.Models;
using Portal.CommercePlus.Models.IXVINIA2003;
using System.Data.SqlClient;
using static IntegracaoB2B.Common.Models.PortalCommercePlus.IConfigCommercePlus;

namespace Portal.CommercePlus.Repository.Ixvinia2003
{
    public partial class PedidoRepository : IPedidoRepository
    {
        /// <summary>
        /// Copies twelve columns from one query row into a new DadosFiscais; a null row is the only
        /// input that yields null.
        /// </summary>
        private DadosFiscais CriarDadosFiscais(dynamic dynDadosFiscais)
        {
            // A null row gives null instead of an empty object, which is what lets
            // ObterDadosFiscais drop it.
            if (dynDadosFiscais == null)
                return null;

            var dadosFiscais = new DadosFiscais();

            // Firebird rows are read through upper-case column names and every other engine
            // through mixed-case names. Each branch must match the names its engine's query
            // returns, so a new field has to be added to both branches.
            if (_configCommercePlus.TipoBancoDados == (EnumTipoBancoDados.Firebird))
            {
                // Integer columns go through ToInt, DataCriacao through ToDateTime and the text
                // columns through ToString, with true passed on every call in both branches.
                dadosFiscais.Empresa = DynamicUtil.ToInt(dynDadosFiscais.EMPRESA, true);
                dadosFiscais.CodPedido = DynamicUtil.ToInt(dynDadosFiscais.CODPEDIDO, true);
                dadosFiscais.DataCriacao = DynamicUtil.ToDateTime(dynDadosFiscais.DATACRIACAO, true);
                dadosFiscais.TipoControle = DynamicUtil.ToInt(dynDadosFiscais.TIPOCONTROLE, true);
                dadosFiscais.CodControle = DynamicUtil.ToInt(dynDadosFiscais.CODCONTROLE, true);
                dadosFiscais.NumDocumento = DynamicUtil.ToInt(dynDadosFiscais.NUMDOCUMENTO, true);
                dadosFiscais.Serie = DynamicUtil.ToString(dynDadosFiscais.SERIE, true);
                dadosFiscais.ChaveAcessoNFe = DynamicUtil.ToString(dynDadosFiscais.CHAVEACESSONFE, true);
                dadosFiscais.ArquivoXmlNFe = DynamicUtil.ToString(dynDadosFiscais.ARQUIVOXMLNFE, true);
                dadosFiscais.NumeroPedidoOrigem = DynamicUtil.ToString(dynDadosFiscais.NUMEROPEDIDOORIGEM, true);
                dadosFiscais.CodStatusPed = DynamicUtil.ToInt(dynDadosFiscais.CODSTATUSPED, true);
                dadosFiscais.NotaAutorizada = DynamicUtil.ToInt(dynDadosFiscais.NOTAAUTORIZADA, true);
            }

            else
            {

                // These names follow the returned columns, not the model properties; ArquivoXMLNFe
                // differs in casing.
                dadosFiscais.Empresa = DynamicUtil.ToInt(dynDadosFiscais.Empresa, true);
                // Members of a dynamic row are bound at run time, so the compiler cannot catch a
                // misspelled column name here; it only surfaces when a row is read.
                dadosFiscais.CodPedido = DynamicUtil.ToInt(dynDadosFiscais.CodPedido, true);
                dadosFiscais.DataCriacao = DynamicUtil.ToDateTime(dynDadosFiscais.DataCriacao, true);
                dadosFiscais.TipoControle = DynamicUtil.ToInt(dynDadosFiscais.TipoControle, true);
                dadosFiscais.CodControle = DynamicUtil.ToInt(dynDadosFiscais.CodControle, true);
                dadosFiscais.NumDocumento = DynamicUtil.ToInt(dynDadosFiscais.NumDocumento, true);
                dadosFiscais.Serie = DynamicUtil.ToString(dynDadosFiscais.Serie, true);
                dadosFiscais.ChaveAcessoNFe = DynamicUtil.ToString(dynDadosFiscais.ChaveAcessoNFe, true);
                dadosFiscais.ArquivoXmlNFe = DynamicUtil.ToString(dynDadosFiscais.ArquivoXMLNFe, true);
                dadosFiscais.NumeroPedidoOrigem = DynamicUtil.ToString(dynDadosFiscais.NumeroPedidoOrigem, true);
                dadosFiscais.CodStatusPed = DynamicUtil.ToInt(dynDadosFiscais.CodStatusPed, true);
                dadosFiscais.NotaAutorizada = DynamicUtil.ToInt(dynDadosFiscais.NotaAutorizada, true);

            }

            return dadosFiscais;
        }

        /// <summary>
        /// Maps every row of the invoice query through CriarDadosFiscais, keeping the query order.
        /// </summary>
        private List<DadosFiscais> ObterDadosFiscais(IEnumerable<dynamic> listaDadosFiscais)
        {
            // A new list is built on each call, so empty input gives an empty list rather than
            // null.
            var lista = new List<DadosFiscais>();

            // Null rows are tolerated, but a null sequence throws here when foreach asks it for an
            // enumerator.
            foreach (var dynDadosFiscais in listaDadosFiscais)
            {
                var dadosFiscais = CriarDadosFiscais(dynDadosFiscais);

                // Skipping null results keeps null entries out of the list.
                if (dadosFiscais != null)
                    lista.Add(dadosFiscais);
            }

            return lista;
        }
    }
}
