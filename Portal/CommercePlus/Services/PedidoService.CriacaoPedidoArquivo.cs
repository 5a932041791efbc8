/*
 * Converts one site order, read as dynamic JSON, into an ERP sales order with stock-movement items
 * and optional instalments, and saves it through the order repository. The entry method checks the
 * order, parses its amounts, finds the customer and sales channel, and builds the header. The
 * local CriarMovEstoque then turns plain items and kit components into items, pricing each through
 * ObterCodigoListaPreco and MontarMovEstoque, and moves any rounding gap onto the item with the
 * highest unit price. The header is saved first, and only a positive code from that save lets
 * items, instalments and the final totalling follow.
 */
using IntegracaoB2B.Common.Helpers;
using IntegracaoB2B.Common.Models.PortalCommercePlus;
using Portal.CommercePlus.Models;
using Portal.CommercePlus.Models.IXVINIA2003;
using Portal.CommercePlus.Repository.Ixvinia2003;
using Dapper;
using FirebirdSql.Data.FirebirdClient;
using IntegracaoB2B.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Web;

namespace Portal.CommercePlus.Services
{
    public partial class PedidoService : IPedidoService
    {
        /// <summary>
        /// Builds and saves an ERP sales order from one site order. Returns 1 when the order is
        /// saved or when it is a "mlfull" order, which builds nothing. Returns 0 on missing data,
        /// zero commission, unknown customer, no convertible item, an unsaved header, or any
        /// exception.
        /// </summary>
        private int CriarPedidoIxviniaArquivo(dynamic pedidoSite, string jsonPedido)
        {
            // Adds one item for each plain line, and for each kit component, that has a nonzero
            // sku and a layout row, in input order. The highest-price index is set to
            // itensConvertidos - 1 just before Add, so it matches the list position only because
            // ListaItens starts empty for a new order.
            void CriarMovEstoque(JArray itensPed, Pedido pedidoIxvinia, decimal totalpedido, decimal totalProdutos, Entidade entidade)
            {
                var itensConvertidos = 0;
                // -1 means no item yet. After the loop it points at the first item with the
                // highest unit price, because only a strictly greater price replaces it.
                int indiceItemMaiorValor = -1;

                foreach (dynamic itemPedido in itensPed)
                {
                    JArray kit = null;
                    bool ehPacote = false;
                    // Reading kit from a line that lacks it, or holds a non-array value, can
                    // throw. The empty catch leaves ehPacote false, so the line is handled as a
                    // plain item.
                    try
                    {
                        kit = itemPedido.kit;
                        ehPacote = kit != null && kit.Count > 0;
                    }
                    catch { }

                    if (ehPacote)
                    {
                        decimal quantidadePacote = DynamicUtil.ToDecimal(itemPedido.qtd, true);
                        if (quantidadePacote == 0)
                            continue;

                        foreach (dynamic produtoPacote in kit)
                        {
                            var skuPacote = DynamicUtil.ToInt(produtoPacote.sku, true);
                            if (skuPacote == 0)
                                continue;

                            decimal qtdProdutoPacote = DynamicUtil.ToDecimal(produtoPacote.qtd, true);
                            // Each component's quantity is the kit quantity times its own, e.g. 2
                            // kits holding 3 units each give 6. A kit quantity of 0 skips every
                            // component of that kit.
                            decimal quantidadeTotal = quantidadePacote * qtdProdutoPacote;

                            // The price list is chosen per component with the total quantity,
                            // because promotional lists are checked against the quantity sold.
                            var codListaPreco = ObterCodigoListaPreco(entidade, skuPacote, quantidadeTotal);
                            var itemPedidoDto = _pedidoRepository.GetLayoutItemPedidoDto(skuPacote, quantidadeTotal, codListaPreco);
                            if (itemPedidoDto == null)
                                continue;

                            // A component is priced at its own precounit, not at the kit line's
                            // price.
                            var precoUnitPacote = DynamicUtil.ToDecimal(produtoPacote.precounit, true);
                            itensConvertidos++;
                            var itemPedidoValor = MontarMovEstoque(itemPedidoDto, quantidadeTotal, precoUnitPacote);

                            if (indiceItemMaiorValor == -1)
                                indiceItemMaiorValor = itensConvertidos - 1;
                            else if (precoUnitPacote > pedidoIxvinia.ListaItens[indiceItemMaiorValor].ValorBruto)
                                indiceItemMaiorValor = itensConvertidos - 1;

                            pedidoIxvinia.ListaItens.Add(itemPedidoValor);
                        }
                    }
                    else
                    {
                        var skuItem = DynamicUtil.ToInt(itemPedido.sku, true);
                        // A plain item with sku 0 or no layout row is skipped; the other items are
                        // still added.
                        if (skuItem == 0)
                            continue;

                        var qtdItem = DynamicUtil.ToDecimal(itemPedido.qtd);

                        // The plain quantity feeds both the price-list choice and the layout
                        // lookup, as in the kit branch.
                        var codListaPreco = ObterCodigoListaPreco(entidade, skuItem, qtdItem);
                        var itemPedidoDto = _pedidoRepository.GetLayoutItemPedidoDto(skuItem, qtdItem, codListaPreco);
                        if (itemPedidoDto == null)
                            continue;

                        var precoUnit = DynamicUtil.ToDecimal(itemPedido.precounit);
                        itensConvertidos++;
                        var itemPedidoValor = MontarMovEstoque(itemPedidoDto, qtdItem, precoUnit);

                        if (indiceItemMaiorValor == -1)
                            indiceItemMaiorValor = itensConvertidos - 1;
                        else if (precoUnit > pedidoIxvinia.ListaItens[indiceItemMaiorValor].ValorBruto)
                            indiceItemMaiorValor = itensConvertidos - 1;

                        pedidoIxvinia.ListaItens.Add(itemPedidoValor);
                    }
                }

                // Makes the item totals add up to the site's product subtotal. E.g. subtotal
                // 100.00 and items summing 99.99 give 0.01; if the top item has QuantPedida 3,
                // ValorBruto gains Round(0.01 / 3, 2) = 0.00 while ValorTotal gains the full 0.01,
                // so the sum matches even when the unit price cannot absorb the gap.
                if(pedidoIxvinia.ListaItens.Count > 0)
                {
                    var valorTotalProdutosIxvinia = pedidoIxvinia.ListaItens.Sum(x => x.ValorTotal);
                    decimal valorDiferencaCalculoTotal = totalProdutos - System.Math.Round(valorTotalProdutosIxvinia, 2);

                    if (valorDiferencaCalculoTotal != 0)
                    {
                        // A QuantPedida of 0 on that item makes the decimal division throw, and
                        // the outer catch then returns 0.
                        decimal valorDiferencaDividida = System.Math.Round(valorDiferencaCalculoTotal / pedidoIxvinia.ListaItens[indiceItemMaiorValor].QuantPedida, 2);
                        pedidoIxvinia.ListaItens[indiceItemMaiorValor].ValorBruto += valorDiferencaDividida;
                        pedidoIxvinia.ListaItens[indiceItemMaiorValor].ValorTotal += valorDiferencaCalculoTotal;
                    }
                }
            }

            // Writes quantity and price into the dto before copying, so every item field comes
            // from the dto. NumLancamento and CodPedido stay 0 here. ValorTotal uses Math.Round's
            // default midpoint-to-even rounding to two places, e.g. 3 × 9.999 = 29.997 gives
            // 30.00. NumPedidoCliente takes the raw idpedido, not the trimmed header number.
            MovEstoque MontarMovEstoque(ItemPedidoDto itemPedido, decimal quantidade, decimal valorVenda)
            {
                itemPedido.Quantidade = quantidade;
                itemPedido.ValorVenda = valorVenda;

                return new MovEstoque
                {
                    NumLancamento = 0,
                    EmpresaEstoque = _configCommercePlus.IdEmpresa,
                    CodProduto = itemPedido.CodProduto,
                    DataMovimento = DateTime.Now,
                    DataMovimentoEstoque = DateTime.Now,
                    CodPedido = 0,
                    NumPedidoCliente = pedidoSite.idpedido.ToString(),
                    QuantPedida = itemPedido.Quantidade,
                    ValorBruto = itemPedido.ValorVenda,
                    ValorTotal = System.Math.Round(itemPedido.ValorVenda * itemPedido.Quantidade, 2),
                    NumSeqItem = string.Empty,
                    CodListaPreco = itemPedido.CodListaPreco,
                    ValorCustoFor = itemPedido.ValorCustoFor,
                    ValorCustoMed = itemPedido.ValorCustoMed,
                    ValorCustoUlt = itemPedido.ValorCustoUlt,
                    ValorCustoUltReal = itemPedido.ValorCustoUltReal,
                    AliqIPI = itemPedido.AliqIPI,
                    IpiSobreVenda = itemPedido.IpiSobreVenda,
                    EstoqueAux = null
                };
            }

            // Returns the first list that holds the product, in this order: the customer's
            // promotional list valid for the quantity, the customer's list, the configured
            // promotional list valid for the quantity, then the configured list. A code of 0 means
            // not set. If nothing matches, 0 is returned and passed on to the layout lookup.
            int ObterCodigoListaPreco(Entidade entidade, int codProduto, decimal qtdVendida)
            {
                if (entidade.CodListaPrecoPromocional > 0 &&
                    _produtoRepository.ProdutoExisteLista(codProduto, entidade.CodListaPrecoPromocional) &&
                    _produtoRepository.ListaPromocaoValida(entidade.CodListaPrecoPromocional, codProduto, qtdVendida))
                    return entidade.CodListaPrecoPromocional;

                if (entidade.CodListaPreco > 0 && _produtoRepository.ProdutoExisteLista(codProduto, entidade.CodListaPreco))
                    return entidade.CodListaPreco;

                if (_configCommercePlus.CodListaPromocao > 0 &&
                    _produtoRepository.ProdutoExisteLista(codProduto, _configCommercePlus.CodListaPromocao) &&
                    _produtoRepository.ListaPromocaoValida(_configCommercePlus.CodListaPromocao, codProduto, qtdVendida))
                    return _configCommercePlus.CodListaPromocao;

                if (_configCommercePlus.CodListaPreco > 0 && _produtoRepository.ProdutoExisteLista(codProduto, _configCommercePlus.CodListaPreco))
                    return _configCommercePlus.CodListaPreco;

                return 0;
            }


            if (string.IsNullOrEmpty(pedidoSite.idpedido.ToString()))
                return 0;

            var idPedidoSite = pedidoSite.idpedido.ToString();
            if (string.IsNullOrEmpty(idPedidoSite))
                return 0;

            // Orders whose customer address has no id or no state are rejected before any amount
            // is parsed.
            if (pedidoSite.cliente.endereco.idendereco == null || pedidoSite.cliente.endereco.uf == null)
                return 0;

            try
            {
                // Dots are swapped for commas before conversion, so "12.50" reaches the converter
                // as "12,50".
                decimal totalpedido = DynamicUtil.ToDecimal(pedidoSite.precototal.ToString().Replace('.', ','), true);
                decimal subtotal = DynamicUtil.ToDecimal(pedidoSite.precoprodutos.ToString().Replace('.', ','), true);
                decimal desconto = DynamicUtil.ToDecimal(pedidoSite.precodesconto.ToString().Replace('.', ','), true);
                decimal taxas = DynamicUtil.ToDecimal(pedidoSite.precotaxas.ToString().Replace('.', ','), true);
                decimal frete = DynamicUtil.ToDecimal(pedidoSite.precofrete.ToString().Replace('.', ','), true);
                decimal envio = DynamicUtil.ToDecimal(pedidoSite.custofrete.ToString().Replace('.', ','), true);
                decimal comissao = DynamicUtil.ToDecimal(pedidoSite.comissao.ToString().Replace('.', ','), true);
                // These start as the charged freight and the shipping cost. For Mercadolivre they
                // are merged below.
                decimal freteTransp = frete;
                decimal freteCom = envio;
                var data = DynamicUtil.ToDateTime(Utils.RemoverBarraInvertida(pedidoSite.dt.ToString()), true);
                var dataEntrega = DynamicUtil.ToDateTime(Utils.RemoverBarraInvertida(pedidoSite.dtentrega.ToString()), false);

                string tid = DynamicUtil.ToString(pedidoSite.tid);
                string idPedido = DynamicUtil.ToString(pedidoSite.idpedido);
                // This check runs before the mlfull test, so an mlfull order with zero commission
                // returns 0, not 1.
                if (comissao == 0)
                    return 0;
                JArray itensPed;
                itensPed = pedidoSite.itens;
                string observacoes = string.Empty;
                // An mlfull value of "1" reports success before the customer lookup, and no order
                // is created.
                if (pedidoSite.mlfull != null && pedidoSite.mlfull.ToString() == "1")
                    return 1;

                Entidade entidade = ProcurarCliente(pedidoSite, false);
                if (entidade == null)
                    return 0;

                observacoes = DynamicUtil.ToString(pedidoSite.observacao, false);
                var canalPedido = DynamicUtil.ToString(pedidoSite.canal, false);
                // The channel is matched by name, ignoring case. No match, or no configured list,
                // yields a blank channel with zero sellers and bank. The header then falls back on
                // the configured bank and gets empty carrier and payment codes.
                var canal = _configCommercePlus.CanalOrigem?.FirstOrDefault(x => x.Nome != null && x.Nome.ToUpper().Equals(canalPedido.ToUpper()))
                    ?? new IConfigCommercePlus.Canal { Nome = string.Empty, Transportadora = string.Empty, CondicaoPagamento = string.Empty, VendedorExterno = 0, VendedorInterno = 0, CodigoBanco = 0 };

                JsonConvert.DeserializeXmlNode(pedidoSite.ToString(), "Root");

                // A TagNumPedidoCliente of "tid" uses tid, any other set value uses idpedido, and
                // null gives an empty string. After separators are removed, a number longer than
                // 15 keeps its last 14 characters (a 20-character number keeps characters 7 to
                // 20). A number of exactly 15 characters is kept whole.
                var numPedidoCliente = _configCommercePlus.TagNumPedidoCliente != null
                    ? (_configCommercePlus.TagNumPedidoCliente.Equals("tid") ? tid : idPedido) : string.Empty;
                numPedidoCliente = Utils.RemoverSeparadores(numPedidoCliente);
                if (numPedidoCliente.Length > 15)
                    numPedidoCliente = numPedidoCliente.Substring(numPedidoCliente.Length - 14, numPedidoCliente.Length - (numPedidoCliente.Length - 14));

                // For Mercadolivre both become frete + envio, e.g. 10 and 15 give 25 each. The
                // header's ValorFreteTransp and the freight instalment are then 25.
                if (!string.IsNullOrEmpty(canal.Nome) && canal.Nome.Equals("Mercadolivre"))
                {
                    freteTransp += envio;
                    freteCom += frete;
                }

                var pedidoIxvinia = new Pedido
                {
                    Empresa = _configCommercePlus.IdEmpresa,
                    DataMovimento = data,
                    CodEntidade = entidade.Codigo,
                    CodOperacao = _configCommercePlus.CodOperacao,
                    CodTransp = !string.IsNullOrEmpty(canal.Transportadora) ? canal.Transportadora : string.Empty,
                    CodCondPagto = !string.IsNullOrEmpty(canal.CondicaoPagamento) ? canal.CondicaoPagamento : string.Empty,
                    CodVendedorInterno = canal.VendedorInterno ?? 0,
                    CodVendedorExterno = canal.VendedorExterno ?? 0,
                    CodStatusPed = _configCommercePlus.CodStatusPedido,
                    TipoModFrete = 0,
                    NumPedidoCliente = numPedidoCliente,
                    CodBanco = canal.CodigoBanco == null || canal.CodigoBanco == 0 ? _configCommercePlus.CodigoBanco : canal.CodigoBanco.Value,
                    Observacoes = observacoes,
                    ValorFrete = frete,
                    ValorDesconto = desconto,
                    ValorDespesas = taxas,
                    ValorFreteTransp = freteTransp,
                    CodDepartamento = string.Empty
                };
                // A type of "PF", in any case, makes a Pedido, and any other type makes a Cotacao.
                if (pedidoSite.cliente.tipo.ToString().ToUpper().Equals("PF"))
                    pedidoIxvinia.SetTipoPedido(Pedido.TipoPedidoEnum.Pedido);
                else
                    pedidoIxvinia.SetTipoPedido(Pedido.TipoPedidoEnum.Cotacao);


                // With no item array nothing is added, and the check below returns 0.
                if (itensPed != null)
                    CriarMovEstoque(itensPed, pedidoIxvinia, totalpedido, subtotal, entidade);

                if (pedidoIxvinia.ListaItens == null || pedidoIxvinia.ListaItens.Count == 0)
                    return 0;

                //Criar venctopedido
                if (_configCommercePlus.GerarVenctoPedido)
                {
                    // Instalments all fall due 30 days after the order date. The first is the
                    // total minus commission and freteCom, and the commission and freight
                    // follow as their own instalments. E.g. 200 − 20 − 25 gives 155, 20, 25 as
                    // parcels 1 to 3.
                    int parcela = 1;

                    var vencto = new VencPedido
                    {
                        CodPedido = pedidoIxvinia.CodPedido,
                        CodBanco = pedidoIxvinia.CodBanco,
                        Parcela = parcela,
                        Vencimento = pedidoIxvinia.DataMovimento.AddDays(30),
                        Valor = totalpedido - comissao - freteCom
                    };
                    pedidoIxvinia.ListaVenctos.Add(vencto);

                    if (comissao > 0)
                    {
                        parcela++;

                        var vencto1 = new VencPedido
                        {
                            CodPedido = pedidoIxvinia.CodPedido,
                            CodBanco = pedidoIxvinia.CodBanco,
                            Parcela = parcela,
                            Vencimento = pedidoIxvinia.DataMovimento.AddDays(30),
                            Valor = comissao
                        };
                        pedidoIxvinia.ListaVenctos.Add(vencto1);
                    }
                    // A freteCom of 0 adds no freight instalment, so the parcel numbers stay
                    // contiguous.
                    if (freteCom > 0)
                    {
                        parcela++;

                        var vencto2 = new VencPedido
                        {
                            CodPedido = pedidoIxvinia.CodPedido,
                            CodBanco = pedidoIxvinia.CodBanco,
                            Parcela = parcela,
                            Vencimento = pedidoIxvinia.DataMovimento.AddDays(30),
                            Valor = freteCom
                        };
                        pedidoIxvinia.ListaVenctos.Add(vencto2);
                    }
                }

                // The order is saved with its items and instalments; a header that is not saved
                // (code 0) counts as not created.
                pedidoIxvinia.CodPedido = _pedidoRepository.PostLayoutPedido(pedidoIxvinia, entidade.CodListaPrecoPromocional);
                if (pedidoIxvinia.CodPedido <= 0)
                    return 0;
                // Items are saved after the header has its code. ListaItens is replaced by the
                // list the repository returns, and that list is what the totalling sees.
                pedidoIxvinia.ListaItens = _pedidoRepository.PostLayoutItensPedido(pedidoIxvinia);
                if (_configCommercePlus.GerarVenctoPedido && pedidoIxvinia.ListaVenctos.Count > 0)
                    _pedidoRepository.PostLayoutVencPedido(pedidoIxvinia);
                // Totalling runs last, after the items and any instalments are stored.
                _pedidoRepository.TotalizarPedido(pedidoIxvinia);

                return 1;
            }
            catch (Exception ex)
            {
                // Any exception, including one from dynamic member access or from the repository,
                // ends with 0. The message is kept only in this local.
                var m = ex.Message;
                return 0;
            }
        }
    }
}
