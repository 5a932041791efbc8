/*
 * Turns one order received as a dynamic JSON object from the commerce site into an ERP order made
 * of a header, stock-movement items, observations and, optionally, due-date installments. The main
 * flow reads the site totals, stops early when there is no commission, no customer entity or no
 * usable item, and skips creation for some marketplace orders. It also resolves the channel
 * settings, builds the items and installments, and then saves the order with its child records in
 * a fixed sequence. Local functions share the observation list, its sequence counter and the outer
 * `pedidoSite`. A result of 1 means the order was created or deliberately skipped. A result of 0
 * means it was rejected or failed, and the reason is logged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Portal.CommercePlus.Models;
using Portal.CommercePlus.Models.IXVINIA2003;
using Portal.CommercePlus.Repository.Ixvinia2003;
using Portal.CommercePlus.Repository;
using IntegracaoB2B.Common.Helpers;
using IntegracaoB2B.Common.Models.PortalCommercePlus;

namespace Portal.CommercePlus.Services
{
    public partial class PedidoService : IPedidoService
    {
        #region Funções Interface

        /// <summary>
        /// Returns 1 when the order was saved with a positive code or was marked on the site as not
        /// generating an order. Every rejection or caught exception logs through RegistrarLog and
        /// returns 0.
        /// </summary>
        private int CriarPedidoIxvinia(dynamic pedidoSite, string jsonPedido)
        {
            // Result flag. It is set to true only after every post-save step finishes, and it is
            // turned into the returned 1 or 0 at the end.
            bool integrarPoll = false;
            bool mlFull = false;

            // Observation rows collected by AdicionarObservacao and attached to the order just
            // before it is saved.
            List<ObsPedido> ListaObsPed = new List<ObsPedido>();

            // Running sequence for observation rows. It is incremented before each row is added,
            // so the first row gets 1.
            int seqObs = 0;

            // Adds one MovEstoque per usable product to pedidoIxvinia.ListaItens, expanding kits
            // into their components. It also remembers the index of the highest-priced item so
            // that a rounding difference against the site's product total can be absorbed there.
            // The recorded index i - 1 matches the item's position only while ListaItens starts
            // empty.
            void CriarMovEstoque(JArray itensPed, Pedido pedidoIxvinia, decimal totalpedido, decimal totalProdutos, Entidade entidade)
            {
                int i = 0;
                // Index of the item that will receive the rounding difference. -1 means no item
                // has been added yet.
                int seqProdutoKit = -1;
                foreach (dynamic item in itensPed)
                {
                    JArray kit = null;
                    bool haItemKit = false;
                    // Any failure while reading the dynamic kit member is swallowed, so the item
                    // is treated as an ordinary product.
                    try
                    {
                        kit = item.kit;
                        haItemKit = kit != null && kit.Count > 0;
                    }
                    catch { }
                    if (haItemKit)
                    {
                        // Each component quantity is scaled by the kit quantity. If the kit
                        // quantity is zero, the whole kit adds nothing.
                        decimal qtdKitPai = DynamicUtil.ToDecimal(item.qtd, true);

                        if (qtdKitPai != 0)
                        {
                            foreach (dynamic kitprodu in kit)
                            {
                                var codProdu = DynamicUtil.ToInt(kitprodu.sku, true);
                                // A sku that converts to 0 is skipped, and the counter is left
                                // unchanged so later indexes stay aligned with ListaItens.
                                if (codProdu == 0)
                                {
                                    continue;
                                }

                                decimal pqtd = DynamicUtil.ToDecimal(kitprodu.qtd, true);
                                // For example, 2 kits with 3 units of a component give a component
                                // line of 6.
                                decimal qtdprodukit = qtdKitPai * pqtd;

                                // The price list is chosen per component and quantity, because
                                // promotional lists can depend on the quantity sold.
                                var listaPrecoCustomizada = ObterCodigoListaPreco(entidade, codProdu, qtdprodukit);
                                var objItemPedido = _pedidoRepository.GetLayoutItemPedidoDto(codProdu, qtdprodukit, listaPrecoCustomizada);

                                // When the repository returns no layout for the product, the
                                // component is dropped without moving the counter.
                                if (objItemPedido != null)
                                {
                                    var precoUnit = DynamicUtil.ToDecimal(kitprodu.precounit, true);
                                    i++;
                                    var movEstoque = MontarMovEstoque(objItemPedido, qtdprodukit, precoUnit);
                                    // The first item becomes the candidate. A later item replaces
                                    // it only when its unit price is strictly higher, so on a tie
                                    // the earlier item is kept.
                                    if (seqProdutoKit == -1)
                                    {
                                        seqProdutoKit = i - 1;
                                    }
                                    else if (pedidoIxvinia.ListaItens[seqProdutoKit].ValorBruto < precoUnit)
                                    {
                                        seqProdutoKit = i - 1;
                                    }
                                    pedidoIxvinia.ListaItens.Add(movEstoque);
                                }
                            }
                        }
                    }
                    else
                    {
                        var codProdu = DynamicUtil.ToInt(item.sku, true);
                        if (codProdu == 0)
                        {
                            // Same skip rules as for kit components: a zero sku or a missing
                            // layout item leaves the counter untouched.
                            continue;
                        }
                        var qtd = DynamicUtil.ToDecimal(item.qtd);
                        var listaPrecoCustomizada = ObterCodigoListaPreco(entidade, codProdu, qtd);
                        var objItemPedido = _pedidoRepository.GetLayoutItemPedidoDto(codProdu, qtd, listaPrecoCustomizada);
                        if (objItemPedido == null)
                        {
                            continue;
                        }
                        var precoUnit = DynamicUtil.ToDecimal(item.precounit);
                        i++;
                        var movEstoque = MontarMovEstoque(objItemPedido, qtd, precoUnit);
                        if (seqProdutoKit == -1)
                        {
                            seqProdutoKit = i - 1;
                        }
                        else if (pedidoIxvinia.ListaItens[seqProdutoKit].ValorBruto < precoUnit)
                        {
                            seqProdutoKit = i - 1;
                        }
                        pedidoIxvinia.ListaItens.Add(movEstoque);
                    }
                }

                // Ajustar valor total total do pedido de site
                if (pedidoIxvinia.ListaItens.Count > 0)
                {
                    // Site total minus the rounded item sum. For example, totalProdutos 100.00
                    // against items summing to 99.97 leaves 0.03 to distribute.
                    var somaItens = Math.Round(pedidoIxvinia.ListaItens.Sum(x => x.ValorTotal), 2);
                    var diferenca = totalProdutos - somaItens;
                    if (diferenca != 0)
                    {
                        // The difference is spread over the chosen item's quantity to get a unit
                        // adjustment, while the line total takes the exact difference. With 0.03
                        // over a quantity of 3, the unit price rises by 0.01 and the line total by
                        // 0.03.
                        var novoValorBruto = Math.Round((diferenca/pedidoIxvinia.ListaItens[seqProdutoKit].QuantPedida), 2);
                        pedidoIxvinia.ListaItens[seqProdutoKit].ValorBruto += novoValorBruto;
                        pedidoIxvinia.ListaItens[seqProdutoKit].ValorTotal += diferenca;
                    }
                }
            }

            // Builds one stock-movement line with the order code set to 0. It writes the quantity
            // and price into the given DTO before copying them. The cost and IPI fields are
            // carried over from the DTO, and the line total is rounded to 2 places, so 3 × 10.333
            // gives 31.00.
            MovEstoque MontarMovEstoque(ItemPedidoDto itemPedido, decimal quantidade, decimal valorVenda)
            {
                itemPedido.Quantidade = quantidade;
                itemPedido.ValorVenda = valorVenda;

                List<MovEstoqueAux> EstoqueAux = null;

                return new MovEstoque()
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
                    ValorTotal = Math.Round(itemPedido.ValorVenda * itemPedido.Quantidade, 2),
                    NumSeqItem = string.Empty,
                    CodListaPreco = itemPedido.CodListaPreco,
                    ValorCustoFor = itemPedido.ValorCustoFor,
                    ValorCustoMed = itemPedido.ValorCustoMed,
                    ValorCustoUlt = itemPedido.ValorCustoUlt,
                    ValorCustoUltReal = itemPedido.ValorCustoUltReal,
                    AliqIPI = itemPedido.AliqIPI,
                    IpiSobreVenda = itemPedido.IpiSobreVenda,
                    EstoqueAux = EstoqueAux
                };
            }

            // Splits the text into chunks of at most 600 characters and adds one observation row
            // per chunk, each trimmed and flagged for printing on the invoice and the order. A
            // text of 1300 characters gives rows of 600, 600 and 100. An empty text still produces
            // one empty row.
            void AdicionarObservacao(string obs)
            {
                var listaObsFinal = new List<string>();
                while (obs.Length > 600)
                {
                    listaObsFinal.Add(obs.Substring(0, 600));
                    obs = obs.Remove(0, 600);
                }
                if (!string.IsNullOrEmpty(obs)) listaObsFinal.Add(obs);
                if (listaObsFinal.Count == 0) listaObsFinal.Add(obs); //Caso onde a string está vazia

                foreach (var texto in listaObsFinal)
                {
                    var obsPedido = new ObsPedido()
                    {
                        Sequencia = ++seqObs,
                        Observacoes = texto.Trim(),
                        Origem = 0,
                        FlagImpNota = 1,
                        FlagImpPedido = 1,
                    };
                    ListaObsPed.Add(obsPedido);
                }
            }

            // Picks the price list by priority. First comes the entity's promotional list, used
            // only if the product is on it and the promotion is valid for the quantity. Next are
            // the entity's normal list, the configured promotional list under the same validity
            // check, and the configured default list. A code of 0 or less counts as unset.
            int ObterCodigoListaPreco(Entidade entidade, int codProduto, decimal qtdVendida)
            {
                // 1 Lista promocional entidade
                if (entidade.CodListaPrecoPromocional > 0
                    && _produtoRepository.ProdutoExisteLista(codProduto, entidade.CodListaPrecoPromocional)
                    && _produtoRepository.ListaPromocaoValida(entidade.CodListaPrecoPromocional, codProduto, qtdVendida)
                    )
                    return entidade.CodListaPrecoPromocional;

                // 2 Lista entidade
                if (entidade.CodListaPreco > 0 && _produtoRepository.ProdutoExisteLista(codProduto, entidade.CodListaPreco))
                    return entidade.CodListaPreco;

                // 3 Lista promocional config site
                if (_configCommercePlus.CodListaPromocao > 0
                    && _produtoRepository.ProdutoExisteLista(codProduto, _configCommercePlus.CodListaPromocao)
                    && _produtoRepository.ListaPromocaoValida(_configCommercePlus.CodListaPromocao, codProduto, qtdVendida)
                    )
                    return _configCommercePlus.CodListaPromocao;

                // 4 Lista padrão config site
                if (_configCommercePlus.CodListaPreco > 0 && _produtoRepository.ProdutoExisteLista(codProduto, _configCommercePlus.CodListaPreco))
                    return _configCommercePlus.CodListaPreco;

                // 0 means that no list contains the product. The value is passed to the repository
                // unchanged.
                return 0;
            }

            try
            {
                // Each site amount has its dot replaced by a comma before conversion. The same
                // applies to the six amounts below.
                decimal totalpedido = DynamicUtil.ToDecimal(pedidoSite.precototal.ToString().Replace('.', ','), true);
                decimal totalprodutos = DynamicUtil.ToDecimal(pedidoSite.precoprodutos.ToString().Replace('.', ','), true);
                decimal desconto = DynamicUtil.ToDecimal(pedidoSite.precodesconto.ToString().Replace('.', ','), true);
                decimal despesas = DynamicUtil.ToDecimal(pedidoSite.precotaxas.ToString().Replace('.', ','), true);
                decimal totalfrete = DynamicUtil.ToDecimal(pedidoSite.precofrete.ToString().Replace('.', ','), true);
                decimal custofrete = DynamicUtil.ToDecimal(pedidoSite.custofrete.ToString().Replace('.', ','), true);
                decimal comissao = DynamicUtil.ToDecimal(pedidoSite.comissao.ToString().Replace('.', ','), true);
                // The carrier freight and the freight charged as commission start as the site's
                // freight price and freight cost. They are swapped into sums only for the
                // Mercadolivre channel further down.
                decimal totalFreteTransp = totalfrete;
                decimal totalFreteCom = custofrete;

                bool.TryParse(pedidoSite.mlfull.ToString(), out mlFull);

                // The order date is parsed after backslashes are removed. It becomes the header
                // date and the base for the 30-day due dates.
                var dataMovimento = DynamicUtil.ToDateTime(Utils.RemoverBarraInvertida(pedidoSite.dt.ToString()), true);
                DynamicUtil.ToDateTime(Utils.RemoverBarraInvertida(pedidoSite.dtentrega.ToString()), false);

                string tid = DynamicUtil.ToString(pedidoSite.tid);
                string idPedido = DynamicUtil.ToString(pedidoSite.idpedido);

                // Orders with zero commission are logged and rejected before any customer or item
                // work is done.
                if (comissao == 0)
                {
                    var logIntPol = new LogIntegracaoCommercePlus()
                    {
                        IdRegistroCommercePlus = ((object)pedidoSite.idpedido).ToString(),
                        IdRegistroIxvinia = string.Empty,
                        Mensagem = $"Pedido não foi importado por falta de valor de comissão. Nova tentativa ocorrerá em breve",
                    };
                    RegistrarLog(logIntPol, "Pedidos");
                    return 0;
                }
                var itensPed = (JArray)pedidoSite.itens;
                var strObservacao = string.Empty;
                // Looks up or creates the ERP customer from the site order. A null result rejects
                // the order.
                Entidade entidadeErp = ProcurarCliente(pedidoSite);

                if (entidadeErp == null)
                {
                    var logInt = new LogIntegracaoCommercePlus()
                    {
                        IdRegistroCommercePlus = pedidoSite.idpedido,
                        IdRegistroIxvinia = string.Empty,
                        Mensagem = "Pedido não será importado porque não conseguiu encontrar/cadastrar Entidade"
                    };
                    RegistrarLog(logInt, "Pedidos");
                    return 0;
                }
                else
                {
                    // Orders flagged mlfull "1", or coming from the mercadolivre channel with an
                    // account other than mercadolivre_681, are marked on the site with
                    // "NaoGeraPedido". They return 1 without creating any ERP order.
                    if (pedidoSite.mlfull.ToString() == "1" || (pedidoSite.canal.ToString().ToLower().Equals("mercadolivre") && !pedidoSite.conta.ToString().ToLower().Equals("mercadolivre_681")))
                    {
                        this.SetarIdPedidoIxviniaNoSite(pedidoSite, "NaoGeraPedido");
                        return 1;
                    }

                    strObservacao = DynamicUtil.ToString(pedidoSite.observacao, true);

                    var canalPedido = DynamicUtil.ToString(pedidoSite.canal, false);

                    // Looks up the channel settings case-insensitively by name. When none match,
                    // blank defaults are used, which leave carrier and payment condition empty and
                    // the sellers at 0, and make the bank fall back to the global configuration.
                    var canalConfig = _configCommercePlus.CanalOrigem?.FirstOrDefault(x => x.Nome?.ToUpper().Equals(canalPedido.ToUpper()));

                    if (canalConfig == null)
                    {
                        canalConfig = new IConfigCommercePlus.Canal()
                        {
                            Nome = string.Empty,
                            Transportadora = string.Empty,
                            CondicaoPagamento = string.Empty,
                            VendedorExterno = 0,
                            VendedorInterno = 0,
                            CodigoBanco = 0
                        };
                    }

                    // An XML copy of the site JSON under a "Root" element, used only for the
                    // integration record.
                    var pedidoJson = Newtonsoft.Json.JsonConvert.DeserializeXmlNode(pedidoSite.ToString(), "Root");

                    // The customer order number comes from tid when the configured tag is "tid"
                    // and from the site id for any other tag. It is empty when no tag is
                    // configured.
                    var numPedidoCliente = (_configCommercePlus.TagNumPedidoCliente != null) ? ((_configCommercePlus.TagNumPedidoCliente.Equals("tid")) ? tid : idPedido) : string.Empty;

                    numPedidoCliente = Utils.RemoverSeparadores(numPedidoCliente);

                    // A number longer than 15 characters is cut to its last 14. An 18-character
                    // value keeps characters 5 to 18, while exactly 15 characters stays unchanged.
                    if(numPedidoCliente.Length > 15)
                    {
                        numPedidoCliente = numPedidoCliente.Substring(numPedidoCliente.Length - 14);
                    }

                    // For the Mercadolivre channel, both freight figures become the sum of the
                    // freight price and the freight cost.
                    if (!string.IsNullOrEmpty(canalConfig.Nome) && canalConfig.Nome.Equals("Mercadolivre"))
                    {
                        totalFreteTransp += custofrete;
                        totalFreteCom += totalfrete;
                    }

                    var pedido = new Pedido()
                    {
                        Empresa = _configCommercePlus.IdEmpresa,
                        DataMovimento = dataMovimento,
                        CodEntidade = entidadeErp.Codigo,
                        CodOperacao = _configCommercePlus.CodOperacao,
                        CodTransp = (!string.IsNullOrEmpty(canalConfig.Transportadora)) ? canalConfig.Transportadora : string.Empty,
                        CodCondPagto = (!string.IsNullOrEmpty(canalConfig.CondicaoPagamento)) ? canalConfig.CondicaoPagamento : string.Empty,
                        CodVendedorInterno = canalConfig.VendedorInterno ?? 0,
                        CodVendedorExterno = canalConfig.VendedorExterno ?? 0,
                        CodStatusPed = _configCommercePlus.CodStatusPedido,
                        TipoModFrete = 0,
                        NumPedidoCliente = numPedidoCliente,
                        CodBanco = (canalConfig.CodigoBanco != null && canalConfig.CodigoBanco != 0) ? canalConfig.CodigoBanco.Value : _configCommercePlus.CodigoBanco,
                        Observacoes = strObservacao,
                        ValorFrete = totalfrete,
                        ValorDesconto = desconto,
                        ValorDespesas = despesas,
                        ValorFreteTransp = totalFreteTransp,

                        CodDepartamento = string.Empty,
                    };

                    // Customer type "PF" creates a regular order and anything else creates a
                    // quotation. Only regular orders later update the quantity sold on the price
                    // list.
                    if (pedidoSite.cliente.tipo.ToString().ToUpper().Equals("PF"))
                        pedido.SetTipoPedido(Pedido.TipoPedidoEnum.Pedido);
                    else
                        pedido.SetTipoPedido(Pedido.TipoPedidoEnum.Cotacao);

                    // Monta Lista de Itens do Pedido
                    if (itensPed != null)
                    {
                        CriarMovEstoque(itensPed, pedido, totalpedido, totalprodutos, entidadeErp);
                    }

                    // An order whose items were all skipped, or whose items array was missing, is
                    // logged and rejected.
                    if (pedido.ListaItens == null || pedido.ListaItens.Count == 0)
                    {
                        var logIntPol = new LogIntegracaoCommercePlus()
                        {
                            IdRegistroCommercePlus = ((object)pedidoSite.idpedido).ToString(),
                            IdRegistroIxvinia = string.Empty,
                            Mensagem = $"Pedido {pedidoSite.idpedido} não será criado porque não encontrou itens",
                        };
                        RegistrarLog(logIntPol, "Pedidos");
                        return 0;
                    }


                    // Gera Vencimentos Automáticos
                    if (_configCommercePlus.GerarVenctoPedido)
                    {
                        // The installments are built so that they add up to the site total. With a
                        // total of 200, a commission of 20 and freight commission of 15, the first
                        // installment is 165, the commission is installment 2 for 20 and the
                        // freight is installment 3 for 15. All three fall due 30 days after the
                        // order date.
                        int seqVenctoParcela = 1;
                        var movDefaultVencto = new VencPedido()
                        {
                            CodPedido = pedido.CodPedido,
                            CodBanco = pedido.CodBanco,
                            Parcela = seqVenctoParcela,
                            Vencimento = pedido.DataMovimento.AddDays(30),
                            Valor = (totalpedido - comissao - totalFreteCom)
                        };
                        pedido.ListaVenctos.Add(movDefaultVencto);

                        // The commission installment is added only when the amount is positive.
                        // The freight installment number then follows whichever installment came
                        // last.
                        if (comissao > 0)
                        {
                            seqVenctoParcela++;
                            var mov = new VencPedido()
                            {
                                CodPedido = pedido.CodPedido,
                                CodBanco = pedido.CodBanco,
                                Parcela = seqVenctoParcela,
                                Vencimento = pedido.DataMovimento.AddDays(30),
                                Valor = comissao
                            };
                            pedido.ListaVenctos.Add(mov);
                        }

                        // Adicionar frete
                        if(totalFreteCom > 0){
                            seqVenctoParcela++;
                            var mov = new VencPedido()
                            {
                                CodPedido = pedido.CodPedido,
                                CodBanco = pedido.CodBanco,
                                Parcela = seqVenctoParcela,
                                Vencimento = pedido.DataMovimento.AddDays(30),
                                Valor = totalFreteCom
                            };
                            pedido.ListaVenctos.Add(mov);
                        }
                    }

                    // Observation rows are added in this order: the channel name in upper case,
                    // then the tid, then the site's observation text. Each one is split into
                    // 600-character rows as needed.
                    if (!string.IsNullOrEmpty(canalPedido))
                    {
                        AdicionarObservacao(canalPedido.ToUpper());
                    }

                    if (!string.IsNullOrEmpty(tid))
                    {
                        AdicionarObservacao(tid ?? "");
                    }

                    if (!string.IsNullOrEmpty(pedido.Observacoes))
                    {
                        AdicionarObservacao(pedido.Observacoes);
                    }

                    pedido.ListaObservacoes = ListaObsPed;

                    // Saves the header and returns the new order code. A value of 0 or less means
                    // nothing else is saved and the result is 0.
                    pedido.CodPedido = _pedidoRepository.PostLayoutPedido(pedido, entidadeErp.CodListaPrecoPromocional);
                    if (pedido.CodPedido > 0)
                    {
                        // Integração pedido
                        var intPedido = CriarIntegracaoPedido(pedido, itensPed, totalprodutos, totalfrete, totalpedido, pedidoJson, desconto, idPedido, jsonPedido);
                        // A failure to save the integration record is ignored and the rest of the
                        // order still goes through.
                        try
                        {
                            intPedido.IdRegistro = _integracaoPedidoRepository.Salvar(intPedido);
                        }
                        catch
                        {

                        }

                        // The site is given the new ERP order code before the items are saved. A
                        // later exception therefore leaves the site pointing to an order that may
                        // be incomplete.
                        this.SetarIdPedidoIxviniaNoSite(pedidoSite, pedido.CodPedido.ToString());

                        // The item list is replaced with what the repository returns after saving
                        // the items.
                        pedido.ListaItens = _pedidoRepository.PostLayoutItensPedido(pedido);

                        if (pedido.ListaObservacoes != null && pedido.ListaObservacoes.Count > 0)
                        {
                            _pedidoRepository.PostIncluirObservacoes(pedido);
                        }

                        if (_configCommercePlus.GerarEmbalagens){
                            _pedidoRepository.PostLayoutEmbalagens(pedido);
                        }

                        if (_configCommercePlus.GerarVenctoPedido && pedido.ListaVenctos.Count > 0)
                        {
                            _pedidoRepository.PostLayoutVencPedido(pedido);
                        }

                        // Quantity sold is recorded on the price list only for regular orders, not
                        // for quotations.
                        if (pedido.TipoPedido == Pedido.TipoPedidoEnum.Pedido)
                        {
                            _pedidoRepository.PutQuantVendidaItemListaPreco(pedido, entidadeErp.CodListaPrecoPromocional);
                        }

                        // Adjusting and totalizing run last, after the items, observations,
                        // packaging and installments are all stored.
                        _pedidoRepository.AjustarPedido(pedido, intPedido);
                        _pedidoRepository.TotalizarPedido(pedido);

                        integrarPoll = true;

                    }
                    else integrarPoll = false;
                }
            }
            catch (Exception ex)
            {
                // Any exception in the flow is logged together with the raw JSON when one is
                // available, and the result becomes 0. An early return inside the try skips this
                // and returns its own value.
                string mensagem = string.Format("Erro ao gerar pedido site No: {0}: {1}", pedidoSite.idpedido, ex.Message);
                var logErro = new LogIntegracaoCommercePlus()
                {
                    Mensagem = mensagem,
                    IdRegistroCommercePlus = pedidoSite.idpedido,
                    IdRegistroIxvinia = string.Empty,
                    JsonRecebido = (!string.IsNullOrEmpty(jsonPedido)) ? jsonPedido : string.Empty
                };
                RegistrarLog(logErro, "Pedidos");
                integrarPoll = false;
            }
            // Reached after creation, after a failed save or after a caught exception. Only a
            // complete creation yields 1 here.
            return (integrarPoll) ? 1 : 0;
        }
        #endregion
    }
}
