/*
 * Builds, by string concatenation, the JSON-shaped texts for an invoice and for an order, and
 * creates the integration log entry for a created order. The two builders are static and share no
 * state. The order text carries a bare "[cliente]" placeholder, so it only becomes valid JSON
 * after a caller substitutes it.
 */
using Dapper;
using IntegracaoB2B.Common;
using Newtonsoft.Json;
using Portal.LanriZo.Models;
using Portal.LanriZo.Models.ErpWeb;
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace Portal.LanriZo.Services
{
    public partial class PedidoService : IPedidoService
    {
        /// <summary>
        /// Pairs an integration id with an order id, which is kept as a string.
        /// </summary>
        private class PedidosPendentesPorIntegracao
        {
            public int IntegracaoId { get; set; }
            public string PedidoId { get; set; }
        }

        /// <summary>
        /// Builds the invoice text by hand; the trimmed fields are quoted and escaped as JSON strings.
        /// Every string field except NumeroDocumento and Status is trimmed, so each of those must be
        /// non-null or Trim throws.
        /// </summary>
        private static string MontarDadosNota(NotaFiscalDTO notaFiscal)
        {
            StringBuilder dadosNota = new StringBuilder();
            dadosNota.Append("{ ");
            dadosNota.Append("\"rastreio\": " + JsonConvert.ToString(notaFiscal.CodRastreio.Trim()) + ", ");
            dadosNota.Append("\"serie\": " + JsonConvert.ToString(notaFiscal.Serie.Trim()) + ", ");
            // NumeroDocumento is placed inside literal quotes without trimming or JsonConvert
            // escaping, so its text goes into the output exactly as ToString yields it.
            dadosNota.Append("\"nf\": " + "\"" + notaFiscal.NumeroDocumento + "\"" + ", ");
            dadosNota.Append("\"especie\": " + JsonConvert.ToString(notaFiscal.Especie.Trim()) + ", ");
            // ToShortDateString follows the current thread culture, so the date layout changes
            // with the server culture, unlike the invariant numbers in the order text.
            dadosNota.Append("\"data\": " + "\"" + notaFiscal.DataEmissao.ToShortDateString() + "\"" + ", ");
            dadosNota.Append("\"chaveNFE\": " + JsonConvert.ToString(notaFiscal.ChaveDeAcesso.Trim()) + ", ");
            // produtoCFOP is always sent as an empty string.
            dadosNota.Append("\"produtoCFOP\": " + "\"\"" + ", ");
            dadosNota.Append("\"ie\": " + JsonConvert.ToString(notaFiscal.NumInscricao.Trim()) + ", ");
            dadosNota.Append("\"xmlNFE\": " + JsonConvert.ToString(notaFiscal.NFeXml.Trim()) + ", ");
            dadosNota.Append("\"transportadora\": " + JsonConvert.ToString(notaFiscal.NomeTransportadora.Trim()) + ", ");
            dadosNota.Append("\"formaEnvio\": " + JsonConvert.ToString(notaFiscal.FormaEnvio.Trim()) + ", ");
            dadosNota.Append("\"rastreioURL\": " + JsonConvert.ToString(notaFiscal.UrlRastreio.Trim()) + ", ");
            dadosNota.Append("\"status\": " + "\"" + notaFiscal.Status + "\"" + " ");
            dadosNota.Append("}");
            return dadosNota.ToString();
        }

        /// <summary>
        /// Builds the order text by hand, as the invoice above. "[cliente]" is left bare for the
        /// caller to replace with the id (or ids) of the customer registered on the platform.
        /// </summary>
        private static string MontarDadosPedido(PedidosPendentesDTO pedido)
        {
            // The invariant culture keeps a dot as the decimal separator, so a quantity of 2.5 is
            // written "2.50" even under a culture that uses commas.
            var cultura = System.Globalization.CultureInfo.InvariantCulture;
            StringBuilder dadosPedido = new StringBuilder();
            dadosPedido.Append("{ ");
            dadosPedido.Append("\"cliente\": [cliente], ");
            // CodOrigem, like each IdProduto below, is quoted but not escaped.
            dadosPedido.Append("\"codigo\": " + "\"" + pedido.CodOrigem + "\"" + ", ");
            dadosPedido.Append("\"produtos\": [");
            // Each item becomes one object, and the objects are joined with ", ". An empty Itens
            // list gives "produtos": [].
            dadosPedido.Append(string.Join(", ", pedido.Itens.Select(item =>
                "{ \"sku_erp\": \"" + item.IdProduto + "\", " +
                "\"qtde\": \"" + item.QuantPedida.ToString("0.00", cultura) + "\", " +
                "\"valor_unitario\": \"" + item.ValorBruto.ToString("0.00", cultura) + "\" }")));
            dadosPedido.Append("] ");
            dadosPedido.Append("}");
            return dadosPedido.ToString();
        }

        private static LogIntegracao CriarLogIntegracaoPedido(string postString, PedidoDTO pedidoIxvinia, dynamic pedidoCriado)
        {
            // If the text does not parse as an int, TryParse leaves idPedido at 0, so
            // IdRegistroGerado becomes 0.
            int.TryParse(pedidoCriado.IdPedido.ToString(), out int idPedido);
            int.TryParse(pedidoCriado.IdEmpresa.ToString(), out int idEmpresa);

            var logIntegracao = new LogIntegracao();

            logIntegracao.IdLogIntegracao = 0;
            logIntegracao.IdUsuario = 0;
            logIntegracao.DataIntegracao = DateTime.Now;
            logIntegracao.TipoIntegracao = TipoLogIntegracaoEnum.Pedido;
            // The entry is always marked successful with an empty error message.
            logIntegracao.FlagSucesso = true;
            logIntegracao.MensagemErro = string.Empty;
            logIntegracao.DadosEntrada = postString;
            logIntegracao.IdRegistroGerado = idPedido;
            logIntegracao.CodOrigem = pedidoIxvinia.CodOrigem;

            return logIntegracao;
        }
    }
}
