/*
 * Turns one incoming order, held as a dynamic object parsed from the received JSON, into a
 * PedidoDTO and posts it to the IXVINIA order API. GerarPedido resolves the buyer entity, parses
 * the header totals, builds the notes text and the item list, serializes the order, and sends it
 * through utilService. Each outcome writes a LogIntegracao entry keyed by
 * "pedido_id|integracao_id". Success updates a log passed in by the caller, or adds a new one when
 * none was passed. Every failure path calls AddLogIntegracao, even when a log was passed in.
 */
using IntegracaoB2B.Common.Helpers;
using IntegracaoB2B.Common.Models;
using IntegracaoB2B.Common.Services;
using System;
using System.Collections.Generic;
using System.Net.Http.Headers;
using Microsoft.Extensions.DependencyInjection;
using System.Net.Http;
using Newtonsoft.Json;
using System.Net.Http.Json;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json.Linq;
using Microsoft.Extensions.Http;
using System.Dynamic;
using System.Net.Mail;
using Dapper;
using Portal.LanriZo.Models.ErpWeb;

namespace Portal.LanriZo.Services
{
    public partial class PedidoService : IPedidoService
    {
        /// <summary>
        /// Returns a RetornoApiLanriZo that starts as a failure with Status 0. Only a fully
        /// processed API success sets Sucesso to true and Status to 201. Any messages collected
        /// along the way, including per-item errors, are carried in Mensagens.
        /// </summary>
        private RetornoApiLanriZo GerarPedido(dynamic dadosPedido, string jsonRecebido, Models.ErpWeb.LogIntegracao? logIntegracao = null)
        {
            decimal totalFrete = 0;
            decimal totalSemFrete = 0;
            decimal totalDesconto = 0;
            decimal totalCupom = 0;
            decimal totalAcrescimo = 0;
            decimal totalPedido = 0;
            RetornoApiLanriZo retorno = new RetornoApiLanriZo();
            retorno.JsonRetorno = jsonRecebido;
            retorno.Status = 0;
            retorno.Sucesso = false;
            retorno.Mensagens = new List<string>();
            // The endpoint is built from configuration on every call, so a change to
            // UrlApiIntegracaoIxvinia takes effect on the next order.
            string url = configLanriZo.UrlApiIntegracaoIxvinia + "/v1/faturamento/pedido/add";

            try
            {
                // Origin key stored on both the order and every log entry, e.g. pedido_id 123 and
                // integracao_id 7 give "123|7".
                string codOrigemDadosIntegracao = $"{dadosPedido.pedido_id}|{dadosPedido.integracao_id}";

                // An order without products is rejected before any entity lookup or API call. A
                // failure log is stored and the result keeps Status 0.
                if (dadosPedido.produtos.Count == 0)
                {
                    if (logIntegracao is null)
                        logIntegracao = new Models.ErpWeb.LogIntegracao();

                    logIntegracao.FlagSucesso = false;
                    logIntegracao.DataIntegracao = DateTime.Now;
                    logIntegracao.DadosEntrada = jsonRecebido;
                    logIntegracao.MensagemErro = $"Pedido {dadosPedido.pedido_id} não será gerado por não possuir itens";
                    logIntegracao.IdRegistroGerado = 0;
                    logIntegracao.CodOrigem = codOrigemDadosIntegracao;
                    logIntegracaoRepository.AddLogIntegracao(logIntegracao);

                    retorno.Mensagens.Add(logIntegracao.MensagemErro);
                    return retorno;
                }

                dynamic? comprador = dadosPedido.comprador;
                dynamic? entrega = dadosPedido.entrega;
                dynamic? pagamentos = dadosPedido.pagamentos;
                dynamic? plataforma = dadosPedido.plataforma;

                // An empty result means no existing entity matched the buyer. In that case the
                // full entity data must travel with the order so the API can create it.
                var entidade = ProcurarEntidade(comprador);

                EntidadeDto entidadeDto = null;

                // With ForcarAtualizacaoEntidade set, the entity data is sent even when an id was
                // found. A null setting counts as false.
                if (string.IsNullOrEmpty(entidade) || (configLanriZo.ForcarAtualizacaoEntidade ?? false))
                {
                    entidadeDto = MontarDadosEntidade(comprador, entidade);
                }

                // The JSON value is turned into text and its dot becomes a comma, e.g. 12.50
                // becomes "12,50". That text parses as 12.50 under a culture whose decimal
                // separator is the comma. If parsing fails, TryParse leaves the total at 0 and
                // does not throw.
                var str_total_frete = dadosPedido.total_frete.ToString().Replace('.', ',');
                decimal.TryParse(str_total_frete, out totalFrete);

                var str_total_sem_frete = dadosPedido.total_sem_frete.ToString().Replace('.', ',');
                decimal.TryParse(str_total_sem_frete, out totalSemFrete);

                var str_total_desconto = dadosPedido.total_desconto.ToString().Replace('.', ',');
                decimal.TryParse(str_total_desconto, out totalDesconto);

                var str_total_cupom = dadosPedido.total_cupom.ToString().Replace('.', ',');
                decimal.TryParse(str_total_cupom, out totalCupom);

                var str_total_acrescimo = dadosPedido.total_acrescimo.ToString().Replace('.', ',');
                decimal.TryParse(str_total_acrescimo, out totalAcrescimo);

                var str_total_pedido = dadosPedido.total_pedido.ToString().Replace('.', ',');
                decimal.TryParse(str_total_pedido, out totalPedido);

                // The coupon value is added into the product discount, so the API sees one
                // combined discount. E.g. a discount of 5 plus a coupon of 10 gives
                // ValorDescProdutos 15.
                totalDesconto += totalCupom;

                // The notes are built up in a fixed order: origin platform, first payment method,
                // then coupon value. Each part is joined with ", " when text already exists, e.g.
                // "Origem: Loja, Forma Pagto: Pix".
                var observacoes = Utils.RemoverCaracteresEspeciais(dadosPedido.observacoes, true);

                if (plataforma != null)
                {
                    if (string.IsNullOrEmpty(observacoes))
                        observacoes = $"Origem: {plataforma.nome}";
                    else
                        observacoes += $", Origem: {plataforma.nome}";
                }

                // Only the first payment's method is recorded, whatever the number of payments.
                if (pagamentos.Count > 0)
                {
                    if (string.IsNullOrEmpty(observacoes))
                        observacoes = $"Forma Pagto: {pagamentos[0].forma}";
                    else
                        observacoes += $", Forma Pagto: {pagamentos[0].forma}";
                }

                if (totalCupom > 0)
                {
                    if (string.IsNullOrEmpty(observacoes))
                        observacoes = $"Valor Desconto Cupom: {totalCupom:0.00}";
                    else
                        observacoes += $", Valor Desconto Cupom: {totalCupom:0.00}";
                }

                PedidoDTO pedido = new PedidoDTO();

                pedido.IdEmpresa = configLanriZo.IdEmpresa;
                pedido.IdEntidade = entidade;
                pedido.Entidade = entidadeDto;
                pedido.IdCondPagto = configLanriZo.CodCondPagtoPadrao;
                pedido.IdOperacao = configLanriZo.CodOperacao;
                pedido.TipoPedido = 0;
                pedido.ValorDescProdutos = totalDesconto;
                pedido.ValorDescServicos = 0;
                // Freight goes either to ValorFrete or to ValorDespesas, depending on
                // LancarFreteEmDespesas, and never to both. The other field stays 0.
                pedido.ValorFrete = (configLanriZo.LancarFreteEmDespesas ? 0 : totalFrete);
                pedido.ValorSeguro = 0;
                pedido.ValorDespesas = (configLanriZo.LancarFreteEmDespesas ? totalFrete : 0);
                pedido.ValorOutrasDespesas = 0;
                pedido.NumPedCliente = dadosPedido.pedido_id;
                pedido.CodOrigem = codOrigemDadosIntegracao;
                pedido.Observacoes = observacoes;
                pedido.Itens = new List<PedidoItemDto>();

                // Each product is converted in its own try block. A product with a non-numeric
                // sku_erp or an unparsable quantity or price is skipped, and its error is added to
                // Mensagens while the other items continue.
                foreach (var produto in dadosPedido.produtos)
                {
                    try
                    {
                        PedidoItemDto pedidoItemDto = new PedidoItemDto();

                        pedidoItemDto.IdProduto = Convert.ToInt32(produto.sku_erp);
                        // Quantity and unit price use the same dot-to-comma conversion as the
                        // totals. Unlike the totals, Convert.ToDecimal throws on bad text, and
                        // that lands in the per-item catch.
                        pedidoItemDto.QuantPedida = Convert.ToDecimal(produto.qtde.ToString().Replace('.', ','));
                        pedidoItemDto.ValorBruto = Convert.ToDecimal(produto.valor_unitario.ToString().Replace('.', ','));
                        pedidoItemDto.PercDesconto = 0;

                        pedido.Itens.Add(pedidoItemDto);
                    }
                    catch (Exception ex)
                    {
                        retorno.Mensagens.Add($"Erro ao montar item {produto.sequencia} - {produto.descricao}: {ex.Message}");
                    }
                }

                // This is reached when products existed but none converted. It is logged the same
                // way as an order with no products, and the per-item error messages stay in the
                // result.
                if (pedido.Itens.Count == 0)
                {
                    if (logIntegracao is null)
                        logIntegracao = new Models.ErpWeb.LogIntegracao();

                    logIntegracao.FlagSucesso = false;
                    logIntegracao.DataIntegracao = DateTime.Now;
                    logIntegracao.DadosEntrada = jsonRecebido;
                    logIntegracao.MensagemErro = $"Pedido {dadosPedido.pedido_id} não será gerado por não possuir itens";
                    logIntegracao.IdRegistroGerado = 0;
                    logIntegracao.CodOrigem = codOrigemDadosIntegracao;
                    logIntegracaoRepository.AddLogIntegracao(logIntegracao);

                    retorno.Mensagens.Add(logIntegracao.MensagemErro);
                    return retorno;
                }

                // Null properties are left out of the JSON, so an order whose entity was found is
                // sent without an Entidade object.
                var settings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };
                string json = JsonConvert.SerializeObject(pedido, settings);
               

                // The asynchronous post is waited on synchronously through .Result. An exception
                // raised by the call reaches the outer catch.
                var result = utilService.PostPedidoNovo(url, json, "Pedido", _accessTokenApiIxvinia).Result;
                if (result.Sucesso)
                {
                    try
                    {
                        // On success, IdSite holds the response body as JSON, and the created
                        // order number is read from its IdPedido property.
                        dynamic? pedidoCriado = JsonConvert.DeserializeObject<System.Dynamic.ExpandoObject>(result.IdSite);

                        // A log that was passed in is updated to success. When none was passed, a
                        // new success entry is stored, so later runs skip the order.
                        if (logIntegracao is not null)
                        {
                            logIntegracao.FlagSucesso = true;
                            logIntegracao.DataIntegracao = DateTime.Now;
                            logIntegracao.DadosEntrada = json;
                            logIntegracao.MensagemErro = string.Empty;
                            // IdPedido goes through ToString before Convert.ToInt32. A missing or
                            // non-integer value throws and moves to the catch below.
                            logIntegracao.IdRegistroGerado = Convert.ToInt32(pedidoCriado.IdPedido.ToString());
                            logIntegracao.CodOrigem = codOrigemDadosIntegracao;
                            logIntegracaoRepository.UpdateLogIntegracao(logIntegracao);
                        }
                        else
                        {
                            logIntegracaoRepository.AddLogIntegracao(CriarLogIntegracaoPedido(json, pedido, pedidoCriado));
                        }

                        retorno.Sucesso = true;
                        retorno.Mensagens.Add($"Pedido {pedido.NumPedCliente} gerado com sucesso com número IXVINIA: {pedidoCriado.IdPedido}!");
                        // 201 is set only here. Every other return leaves Status at its initial 0.
                        retorno.Status = 201;
                    }
                    catch (Exception ex)
                    {
                        // This catch runs after the API has already reported success, when the
                        // response could not be read or the log could not be written. It stores a
                        // failure entry that contains the received JSON, not the JSON that was
                        // sent.
                        if (logIntegracao is null)
                            logIntegracao = new Models.ErpWeb.LogIntegracao();

                        logIntegracao.DataIntegracao = DateTime.Now;
                        logIntegracao.FlagSucesso = false;
                        logIntegracao.DadosEntrada = jsonRecebido;
                        logIntegracao.MensagemErro = ex.Message;
                        logIntegracao.IdRegistroGerado = 0;
                        logIntegracao.TipoIntegracao = TipoLogIntegracaoEnum.Pedido;
                        logIntegracao.CodOrigem = codOrigemDadosIntegracao;
                        logIntegracaoRepository.AddLogIntegracao(logIntegracao);

                        retorno.Sucesso = false;
                        retorno.Mensagens.Add(logIntegracao.MensagemErro);
                        return retorno;
                    }
                }
                else
                {
                    // The API rejected the order. The log stores the serialized order that was
                    // sent, together with the first message returned by the API.
                    if (logIntegracao is null)
                        logIntegracao = new Models.ErpWeb.LogIntegracao();

                    logIntegracao.DataIntegracao = DateTime.Now;
                    logIntegracao.TipoIntegracao = TipoLogIntegracaoEnum.Pedido;
                    logIntegracao.FlagSucesso = false;
                    logIntegracao.DadosEntrada = json;
                    logIntegracao.IdRegistroGerado = 0;
                    logIntegracao.CodOrigem = codOrigemDadosIntegracao;
                    // An empty Mensagens list would throw here, and the outer catch would then
                    // handle it.
                    logIntegracao.MensagemErro = result.Mensagens[0];
                    logIntegracaoRepository.AddLogIntegracao(logIntegracao);


                    retorno.Sucesso = false;
                    retorno.Mensagens.Add(logIntegracao.MensagemErro);
                    return retorno;
                }
            }
            catch (Exception ex)
            {
                //Salvar log
                if (logIntegracao is null)
                    logIntegracao = new Models.ErpWeb.LogIntegracao();

                // The origin key is rebuilt from dadosPedido because the local key belongs to the
                // try block and may not have been assigned. If reading pedido_id or integracao_id
                // is what failed, this line throws again.
                logIntegracao.DataIntegracao = DateTime.Now;
                logIntegracao.TipoIntegracao = TipoLogIntegracaoEnum.Pedido;
                logIntegracao.FlagSucesso = false;
                logIntegracao.DadosEntrada = jsonRecebido;
                logIntegracao.IdRegistroGerado = 0;
                logIntegracao.CodOrigem = $"{dadosPedido.pedido_id}|{dadosPedido.integracao_id}";
                logIntegracao.MensagemErro = ex.Message;
                logIntegracaoRepository.AddLogIntegracao(logIntegracao);

                retorno.Sucesso = false;
                retorno.Mensagens.Add(logIntegracao.MensagemErro);
            }

            // Only the paths that ran to the end arrive here: the success path, and the outer
            // catch after its failure log.
            return retorno;
        }
    }
}
