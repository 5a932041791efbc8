/*
 * Turns a dynamic order payload into a persisted order and answers with a dynamic result carrying
 * Status, Mensagem and NumeroPedido. GerarPedidoIxvinia reads header totals and codes, fills
 * carrier data from the entity repository and builds the items. Item building has two
 * GerarItensPedido overloads: the list overload looks up each product and keeps a rounding
 * difference on the highest-priced item, and the single-item overload assigns stock lots.
 * Observations are split into numbered records, and the order is saved through the order
 * repository, which supplies the final order number. Errors become a 400 answer, and an empty item
 * list becomes a logged 204 answer without saving.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using IntegracaoB2B.Common.Helpers;
using Newtonsoft.Json;
using IntegracaoB2B.Common.Models.PortalObdador;
using Portal.Obdador.Models.IXVINIA2003;
using Portal.Obdador.Repository.IXVINIA2003;
using System.Dynamic;
using Newtonsoft.Json.Linq;

namespace Portal.Obdador.Services
{
    /// <summary>
    /// Holds only the injected dependencies set in the constructor, so nothing is kept between
    /// calls.
    /// </summary>
    public class PedidoService : IPedidoService
    {

        private readonly IConfigObdador _configObdador;
        private readonly IPedidoRepository _pedidoRepository;
        private readonly IEntidadeRepository _entidadeRepository;
        private readonly IProdutoRepository _produtoRepository;
        private readonly ILogIntegracaoRepository _logIntegracaoRepository;
        private readonly IUtilService _utilService;

        public PedidoService
        (
            IConfigObdador configObdador,
            IPedidoRepository pedidoRepository,
            IEntidadeRepository entidadeRepository,
            IProdutoRepository produtoRepository,
            ILogIntegracaoRepository logIntegracaoRepository,
            IUtilService utilService
        )
        {
            _configObdador = configObdador;
            _pedidoRepository = pedidoRepository;
            _entidadeRepository = entidadeRepository;
            _produtoRepository = produtoRepository;
            _logIntegracaoRepository = logIntegracaoRepository;
            _utilService = utilService;
        }

        /// <summary>
        /// Runs synchronously and wraps its result in a completed task. The answer is 200 with the
        /// saved number, 204 when no item could be built, or 400 with the exception message for any
        /// failure inside the try block.
        /// </summary>
        public Task<dynamic> GerarPedidoIxvinia(dynamic jsonPedido)
        {
            // An ExpandoObject lets the three result properties be added at run time; they start
            // at the success values and are overwritten on the 204 and 400 paths.
            dynamic retorno = new ExpandoObject();

            try
            {



                retorno.Status = 200;
                retorno.Mensagem = "Pedido gerado com sucesso";
                retorno.NumeroPedido = 0;



                // valorProdutos is not stored on the header; it is the target total that
                // GerarItensPedido matches the item totals against.
                decimal valorProdutos = DynamicUtil.ToDecimal(jsonPedido.ValorProdutos, true);
                decimal valorDesconto = DynamicUtil.ToDecimal(jsonPedido.ValorDesconto, true);
                decimal valorFrete = DynamicUtil.ToDecimal(jsonPedido.ValorFrete, true);
                decimal valorSeguro = DynamicUtil.ToDecimal(jsonPedido.ValorSeguro, true);
                decimal valorOutrasDespesas = DynamicUtil.ToDecimal(jsonPedido.ValorDespesas, true);
                decimal valorSubTrib = DynamicUtil.ToDecimal(jsonPedido.ValorSubTrib, true);
                decimal valorIpi = DynamicUtil.ToDecimal(jsonPedido.ValorIpi, true);
                string observacoes = DynamicUtil.ToString(jsonPedido.Observacao);

                // Either array may be null; a null Itens skips item building, and the order then
                // takes the 204 path below.
                JArray itensPedido = jsonPedido.Itens;
                JArray parcelasPedido = jsonPedido.Parcelas;


                Pedido pedidoIxvinia = new Pedido();
                pedidoIxvinia.Empresa = _configObdador.IdEmpresa;
                // Zero is only a placeholder; the real number is the value GravarPedido returns
                // before the answer is built.
                pedidoIxvinia.CodPedido = 0;
                pedidoIxvinia.DataMovimento = DateTime.Now;

                pedidoIxvinia.CodEntidade = DynamicUtil.ToString(jsonPedido.CodEntidade);


                pedidoIxvinia.CodOperacao = DynamicUtil.ToInt(jsonPedido.CodOperacao);
                pedidoIxvinia.CodCondPagto = DynamicUtil.ToString(jsonPedido.CodCondPagto);
                pedidoIxvinia.CodVendedorInterno = DynamicUtil.ToInt(jsonPedido.CodVendInterno);
                pedidoIxvinia.CodVendedorExterno = 0;
                pedidoIxvinia.CodStatusPed = DynamicUtil.ToInt(jsonPedido.CodStatusPed, true);
                pedidoIxvinia.CodTransp = DynamicUtil.ToString(jsonPedido.CodTransp);
                pedidoIxvinia.CodTranspRedespacho = DynamicUtil.ToString(jsonPedido.CodTranspRedespacho);
                pedidoIxvinia.TipoModFrete = 0;
                pedidoIxvinia.NumPedidoCliente = DynamicUtil.ToString(jsonPedido.NumPedidoCliente);
                pedidoIxvinia.CodBanco = 0;
                pedidoIxvinia.Observacoes = observacoes.Trim();

                pedidoIxvinia.ValorDesconto = valorDesconto;
                pedidoIxvinia.ValorFrete = valorFrete;
                pedidoIxvinia.ValorSeguro = valorSeguro;
                pedidoIxvinia.ValorDespesas = valorOutrasDespesas;
                pedidoIxvinia.FlagBloMargem = false;
                pedidoIxvinia.IndDestinoOperacao = 0; //Fixo
                pedidoIxvinia.IndPresenca = 0; //Fixo
                pedidoIxvinia.CodDepartamento = string.Empty;
                pedidoIxvinia.NomeTransp = string.Empty;
                pedidoIxvinia.EnderecoTransp = string.Empty;
                pedidoIxvinia.DDDTransp = string.Empty;
                pedidoIxvinia.TelefoneTransp = string.Empty;
                pedidoIxvinia.CidadeTransp = string.Empty;
                pedidoIxvinia.EstadoTransp = string.Empty;


                // The carrier fields stay empty strings unless a carrier code was sent and
                // GetTransportadora finds a record for it.
                if (!string.IsNullOrEmpty(pedidoIxvinia.CodTransp))
                {
                    dynamic transp = _entidadeRepository.GetTransportadora(pedidoIxvinia.CodTransp);
                    if (transp != null)
                    {
                        pedidoIxvinia.NomeTransp = DynamicUtil.ToString(transp.NomeTransp);
                        pedidoIxvinia.EnderecoTransp = DynamicUtil.ToString(transp.EnderecoTransp);
                        pedidoIxvinia.DDDTransp = DynamicUtil.ToString(transp.DDDTransp);
                        pedidoIxvinia.TelefoneTransp = DynamicUtil.ToString(transp.TelefoneTransp);
                        pedidoIxvinia.CidadeTransp = DynamicUtil.ToString(transp.CidadeTransp);
                        pedidoIxvinia.EstadoTransp = DynamicUtil.ToString(transp.EstadoTransp);
                    }
                }

                // Every order created here is marked as the Cotacao order type.
                pedidoIxvinia.SetTipoPedido(Pedido.TipoPedidoEnum.Cotacao);


                if (itensPedido != null)
                {
                    // The items are built before the observations and before saving, so an order
                    // with no usable items never reaches the repository.
                    pedidoIxvinia.ListaItens = GerarItensPedido(itensPedido, valorProdutos, pedidoIxvinia, jsonPedido);
                }

                // With no items the order is not created, and the 204 answer returns here.
                if (pedidoIxvinia.ListaItens == null || pedidoIxvinia.ListaItens.Count == 0)
                {
                    LogIntegracao log = new LogIntegracao();
                    log.Operacao = 1;
                    log.Observacoes = "Pedido não será criado porque não encontrou itens";
                    log.Chave = string.Empty;

                    // RegistraLog swallows its own errors, so a failed log write still returns the
                    // 204 answer.
                    RegistraLog(log);


                    retorno.Status = 204;
                    retorno.Mensagem = log.Observacoes;
                    retorno.NumeroPedido = 0;

                    return Task.FromResult<dynamic>(retorno);
                }

                // Observations are cut into chunks of at most 600 characters, and each chunk is
                // trimmed. For example, 1300 characters give chunks of 600, 600 and 100 with
                // sequences 1, 2 and 3.
                if (!string.IsNullOrEmpty(observacoes))
                {
                    List<string> listaObs = new List<string>();
                    while (observacoes.Length > 600)
                    {
                        listaObs.Add(observacoes.Substring(0, 600).Trim());
                        observacoes = observacoes.Remove(0, 600);
                    }
                    if (!string.IsNullOrEmpty(observacoes))
                    {
                        listaObs.Add(observacoes.Trim());
                    }
                    if (listaObs.Count == 0)
                    {
                        listaObs.Add(observacoes.Trim());
                    }
                    // The sequence starts at 1 and follows the chunk order, so the text can be
                    // rebuilt in order.
                    int iObs = 0;
                    foreach (string obs in listaObs)
                    {
                        iObs++;
                        ObsPedido obsPedido = new ObsPedido();
                        obsPedido.Sequencia = iObs;
                        obsPedido.Observacoes = obs.Trim();
                        obsPedido.Origem = 0; //Fixo Cliente
                        obsPedido.FlagImpNota = 0; //Fixo NÃo Imprime
                        obsPedido.FlagImpPedido = 1; //Fixo Imprime
                        if (pedidoIxvinia.ListaObservacoes == null)
                        {
                            pedidoIxvinia.ListaObservacoes = new List<ObsPedido>();
                        }
                        pedidoIxvinia.ListaObservacoes.Add(obsPedido);
                    }
                }

                // The repository returns the generated order number, which is copied into both the
                // order and the answer. If saving throws, the catch block answers 400 with
                // NumeroPedido 0.
                pedidoIxvinia.CodPedido = _pedidoRepository.GravarPedido(pedidoIxvinia);
                retorno.NumeroPedido = pedidoIxvinia.CodPedido;

            }
            catch (Exception ex)
            {
                // Exceptions from payload conversion, repository lookups or saving all end here,
                // so callers always receive a result object instead of a faulted task.
                retorno.Status = 400;
                retorno.Mensagem = "Erro ao criar Pedido: " + ex.Message;
                retorno.NumeroPedido = 0;
            }


            return Task.FromResult<dynamic>(retorno);
        }

        /// <summary>
        /// Completes the entry with the time, the table name and the platform code from
        /// configuration. The caller fills Operacao, Observacoes and Chave.
        /// </summary>
        private void RegistraLog(LogIntegracao log)
        {
            log.DataLog = DateTime.Now;
            log.Tabela = "Pedidos";
            log.CodPlataforma = _configObdador.CodigoPlataforma;
            try
            {
                _logIntegracaoRepository.Salvar(log);
            }
            catch
            {
                //ignorar mesmo
            }

        }

        /// <summary>
        /// Builds the stock movement items in payload order and reconciles their total with the
        /// header product value.
        /// </summary>
        private List<MovEstoque> GerarItensPedido(
                                                    JArray itensPedidoOrigem,
                                                    decimal valorProdutosOrigem,
                                                    Pedido pedidoIxvinia,
                                                    dynamic jsonPedido
                                                    )
        {

            // seqItem counts products found in the repository; indMaior holds the list index of
            // the item with the highest unit price.
            int seqItem = 0;
            int indMaior = -1;
            List<MovEstoque> itensPedido = new List<MovEstoque>();
            foreach (dynamic item in itensPedidoOrigem)
            {
                dynamic codProduto = DynamicUtil.ToInt(item.CodProduto);
                var numSeqItemOri = DynamicUtil.ToInt(item.NumSeqItem, true);

                // Items without a product code are skipped and get no sequence.
                if (codProduto == null || codProduto == 0)
                {
                    continue;
                }

                // The product is looked up by code and by the order's operation code; an unknown
                // product is dropped without any log entry.
                dynamic produtoIxvinia = _produtoRepository.GetProduto(codProduto, pedidoIxvinia.CodOperacao);
                if (produtoIxvinia != null)
                {
                    seqItem++;

                    var quantPed = DynamicUtil.ToDecimal(item.Quantidade, true);
                    var valor = DynamicUtil.ToDecimal(item.Valor, true);

                    MovEstoque iten = GerarItensPedido((ItemPedidoDto)produtoIxvinia, (decimal)quantPed, (decimal)valor, jsonPedido);
                    if (iten != null)
                    {
                        // The payload item's own sequence replaces the value the single-item
                        // overload set.
                        iten.NumSeqItem = numSeqItemOri.ToString();
                        if (indMaior == -1)
                        {
                            indMaior = seqItem - 1;
                        }
                        else
                        {
                            // The comparison is strict, so on a tie the first item with the top
                            // unit price keeps the adjustment.
                            if (iten.ValorBruto > itensPedido[indMaior].ValorBruto)
                            {
                                indMaior = seqItem - 1;
                            }

                        }
                        itensPedido.Add(iten);
                    }



                }

            }

            if (itensPedido != null && itensPedido.Count > 0)
            {
                //Seta a priferença de diferença para o item de maior valor
                decimal ajuste = valorProdutosOrigem - Math.Round(itensPedido.Sum(x => x.ValorTotal), 2);
                if (ajuste != 0)
                {
                    // With a quantity of 3 on the chosen item, the unit price rises by 0.01 and
                    // its total by the full 0.03, so the item totals add up to exactly 100.00.
                    decimal valUnitAjus = Math.Round(ajuste / itensPedido[indMaior].QuantPedida, 2);
                    itensPedido[indMaior].ValorBruto += valUnitAjus;
                    itensPedido[indMaior].ValorTotal += ajuste;

                }

            }

            return itensPedido;

        }

        /// <summary>
        /// Returns null only for a null DTO. It writes the quantity and price onto the DTO, which
        /// it changes in place, and spreads the quantity over the product's lots when the product
        /// uses lots.
        /// </summary>
        private MovEstoque GerarItensPedido(ItemPedidoDto itemDto, decimal quant, decimal valorUnit, dynamic jsonPedido)
        {
            if (itemDto == null)
                return null;

            itemDto.Quantidade = quant;
            itemDto.ValorVenda = valorUnit;

            decimal quantTemp = quant;
            List<MovEstoqueAux> estoqueAux = null;

            //Gerar Lotes, caso existam
            if (itemDto.TipoLote > 0)
            {
                // Lots are used in the order the repository returns them. For example, a quantity
                // of 10 with available lots of 4, 0 and 8 gives entries of 4 (sequence 1) and 6
                // (sequence 2); the zero lot is skipped.
                List<LoteProduto> lotes = _pedidoRepository.GetLotesProduto(itemDto);
                if (lotes != null)
                {
                    estoqueAux = new List<MovEstoqueAux>();
                    int seq = 0;
                    decimal quantProcessada;
                    foreach (LoteProduto l in lotes)
                    {
                        if (l.QuantDisponivel != 0)
                        {
                            if (l.QuantDisponivel >= quantTemp)
                            {
                                quantProcessada = quantTemp;
                            }
                            else
                            {
                                quantProcessada = l.QuantDisponivel;
                            }

                            // quantTemp holds what is still unassigned; if the lots run out first,
                            // the loop ends with it above zero and no further entry is added.
                            quantTemp -= quantProcessada;

                            seq++;
                            MovEstoqueAux aux = new MovEstoqueAux();
                            aux.Sequencia = seq;
                            aux.CodLote = l.CodLote;
                            aux.Localizacao = l.Localizacao;
                            aux.QuantAtendida = quantProcessada;

                            estoqueAux.Add(aux);
                            // The loop stops once the full quantity is covered, so later lots get
                            // no entries.
                            if (quantTemp <= 0)
                            {
                                break;
                            }
                        }
                    }
                }
            }




            MovEstoque itemPedido = new MovEstoque();

            // The stock company and the order company both come from the same configured
            // IdEmpresa.
            itemPedido.EmpresaEstoque = _configObdador.IdEmpresa;

            itemPedido.CodProduto = itemDto.CodProduto;
            itemPedido.DataMovimento = DateTime.Now;
            itemPedido.DataMovimentoEstoque = DateTime.Now;
            itemPedido.CodPedido = 0;

            itemPedido.NumPedidoCliente = DynamicUtil.ToString(jsonPedido.NumPedidoCliente);

            itemPedido.QuantPedida = itemDto.Quantidade;
            itemPedido.ValorBruto = itemDto.ValorVenda;
            // The total is rounded to 2 decimals, so 3 × 33.333 gives 100.00; the list overload
            // later sums these rounded totals.
            itemPedido.ValorTotal = Math.Round(itemDto.ValorVenda * itemDto.Quantidade, 2);

            // This reads the order-level payload, not the item. The list overload then replaces it
            // with the item's own sequence.
            itemPedido.NumSeqItem = DynamicUtil.ToString(jsonPedido.NumSeqItem, true);

            itemPedido.CodListaPreco = itemDto.CodListaPreco;

            itemPedido.ValorCustoFor = itemDto.ValorCustoFor;
            itemPedido.ValorCustoMed = itemDto.ValorCustoMed;
            itemPedido.ValorCustoUlt = itemDto.ValorCustoUlt;
            itemPedido.ValorCustoUltReal = itemDto.ValorCustoUltReal;
            itemPedido.AliqIPI = itemDto.AliqIPI;
            itemPedido.IpiSobreVenda = itemDto.IpiSobreVenda;

            // EstoqueAux stays null when the product has no lot type or GetLotesProduto returns
            // null.
            itemPedido.EstoqueAux = estoqueAux;

            return itemPedido;

        }


    }
}
