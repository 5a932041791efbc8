/*
 * Handles the finishing steps for an order already written to the database: inserting its payment
 * installments, adding sold quantities to matching price-list items, calling two optional stored
 * procedures that adjust and total the order, reading fiscal-note data for synchronized orders,
 * and picking the order type from configuration. Every method uses the shared connection held by
 * the class and opens it only when it is closed. The stored-procedure calls first look the
 * procedure up in the catalog, either Firebird or SQL Server syntax by configuration, and skip the
 * call when it is not found.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Dapper;
using IntegracaoB2B.Common.Models.PortalCommercePlus;
using Portal.CommercePlus.Models.IXVINIA2003;

namespace Portal.CommercePlus.Repository.Ixvinia2003
{
    public partial class PedidoRepository : IPedidoRepository
    {
        /// <summary>
        /// Inserts one VencPedido row for each installment in pedido.ListaVenctos. Each row gets
        /// the order's company and code plus the installment's number, due date, value and bank.
        /// Every other column gets a fixed zero or empty literal written in the SQL text.
        /// </summary>
        public void PostLayoutVencPedido(Pedido pedido)
        {

            var textSql = new StringBuilder();
            var parametros = new Dictionary<string, object>();

            try
            {
                textSql.AppendLine("Insert into VencPedido(Empresa, CodPedido, Parcela, Vencimento, Valor, CodBanco");
                textSql.AppendLine("                      , StatusTransacao, CodBancoCheque, NumContaCheque");
                textSql.AppendLine("                      , NumAgenciaCheque, NumCheque, EmitenteCheque, NumCNPJ");
                textSql.AppendLine("                      , TipoPessoa, DigitoContaCheque, CodFormaPagamento");
                textSql.AppendLine("                      , TransacaoEmpresas, ValorComplementar, FlagBaixada) ");
                textSql.AppendLine("                values(@Empresa, @CodPedido, @Parcela, @Vencimento, @Valor, @CodBanco");
                // The literals line up in order with StatusTransacao through FlagBaixada in the
                // column list, so adding or removing a column means editing both lists.
                textSql.AppendLine("                      , 0, 0, 0, 0, '', '', 0, 0, '', 0, '', 0, 0)");

                if (_dbConnection.State == ConnectionState.Closed)
                    _dbConnection.Open();

                foreach (var venc in pedido.ListaVenctos)
                {
                    // The dictionary is reused across installments, so it is cleared so that each
                    // row starts with only its own six parameters.
                    parametros.Clear();
                    parametros.Add("@Empresa", pedido.Empresa);
                    parametros.Add("@CodPedido", pedido.CodPedido);
                    parametros.Add("@Parcela", venc.Parcela);
                    // The due date is sent as "yyyy-MM-dd" text, so 5 March 2024 goes as
                    // "2024-03-05", not as a DateTime.
                    parametros.Add("@Vencimento", venc.Vencimento.ToString("yyyy-MM-dd"));
                    parametros.Add("@Valor", venc.Valor);
                    parametros.Add("@CodBanco", venc.CodBanco);

                    _dbConnection.Execute(textSql.ToString(), parametros);
                }
            }
            catch (Exception ex)
            {
                // Only the original message text is kept, with a Portuguese prefix, in a new plain
                // Exception. With an empty ListaVenctos nothing runs and nothing is thrown.
                throw new Exception("Erro ao incluir Vencimentos do Pedido: " + ex.Message);
            }
        }


        /// <summary>
        /// Adds each item's QuantPedida to QuantVendida in ItemListaPreco for the item's product,
        /// list and the configured company. A row is only changed if it is a promotion row or its
        /// list is one of the allowed lists built below.
        /// </summary>
        public void PutQuantVendidaItemListaPreco(Pedido pedidoIxvinia, int codListaPromocaoEntidade)
        {
            var textSql = new StringBuilder();
            var parametros = new Dictionary<string, object>();
            var listaPreco = string.Empty;

            // Builds the allowed-list text from the configured price list, configured promotion
            // list and the entity's promotion list, skipping any that are zero or negative. For
            // example, CodListaPreco 0 and CodListaPromocao 7 give "7".
            if (_configCommercePlus.CodListaPreco > 0)
            {
                listaPreco = _configCommercePlus.CodListaPreco.ToString();
            }

            if (_configCommercePlus.CodListaPromocao > 0)
            {
                if (string.IsNullOrEmpty(listaPreco))
                {
                    listaPreco = _configCommercePlus.CodListaPromocao.ToString();
                }
                else
                {
                    listaPreco += $", {_configCommercePlus.CodListaPromocao}";
                }
            }

            // The entity list is left out when it equals the configured promotion list, so that
            // list code does not appear twice.
            if (codListaPromocaoEntidade > 0 && codListaPromocaoEntidade != _configCommercePlus.CodListaPromocao)
            {
                if (string.IsNullOrEmpty(listaPreco))
                {
                    listaPreco = codListaPromocaoEntidade.ToString();
                }
                else
                {
                    listaPreco += $", {codListaPromocaoEntidade}";
                }
            }

            textSql.AppendLine($"Update ItemListaPreco Set QuantVendida = QuantVendida + @QuantVendida ");
            textSql.AppendLine($" Where CodProduto = @CodProduto");
            textSql.AppendLine($"   and CodLista = @CodLista");
            textSql.AppendLine($"   and Empresa = @Empresa");
            // A row is updated when it is flagged as a promotion or its list code is in the
            // comma-separated set built above. For example, price list 3, promotion list 7 and
            // entity list 9 give "in (3, 7, 9)". With no list code, only the promotion flag counts.
            textSql.AppendLine(string.IsNullOrEmpty(listaPreco) ? "   and FlagPromocao = 1" : $"   and (FlagPromocao = 1 or @CodLista in ({listaPreco}))");

            if (_dbConnection.State == ConnectionState.Closed)
                _dbConnection.Open();

            parametros.Add("@CodListaPromocaoEntidade", codListaPromocaoEntidade);
            var CodProduto = 0;
            try
            {
                foreach (var item in pedidoIxvinia.ListaItens)
                {
                    // Items with NumLancamento 0 are skipped and never update any row.
                    if (item.NumLancamento == 0)
                        continue;

                    // Keeps the current product code outside the loop so the catch block can name
                    // the item that failed.
                    CodProduto = item.CodProduto;

                    if (parametros.ContainsKey("@CodProduto"))
                    {
                        parametros["CodProduto"] = item.CodProduto;
                    }
                    else
                    {
                        parametros.Add("@CodProduto", item.CodProduto);
                    }

                    if (parametros.ContainsKey("@CodLista"))
                    {
                        parametros["CodLista"] = item.CodListaPreco;
                    }
                    else
                    {
                        parametros.Add("@CodLista", item.CodListaPreco);
                    }

                    if (parametros.ContainsKey("@Empresa"))
                    {
                        // The company value comes from configuration, not from the order, so every
                        // item uses the same company.
                        parametros["@Empresa"] = _configCommercePlus.IdEmpresa;
                    }
                    else
                    {
                        parametros.Add("@Empresa", _configCommercePlus.IdEmpresa);
                    }

                    if (parametros.ContainsKey("@QuantVendida"))
                    {
                        parametros["QuantVendida"] = item.QuantPedida;
                    }
                    else
                    {
                        parametros.Add("@QuantVendida", item.QuantPedida);
                    }

                    // Each item runs as its own statement. This method opens no transaction, so if
                    // one item fails, items already updated are not undone here.
                    _dbConnection.Execute(textSql.ToString(), parametros);
                }
            }
            catch (Exception ex)
            {
                var msg = $"Erro ao atualizar quantidade vendida na lista de promoção Item: {CodProduto}: {ex.Message}";

                // A failure is first saved to the integration log, tagged "ItemListaPreco" with
                // the customer order number and the local order code. Then it is thrown again with
                // the same message.
                var integracao = new LogIntegracaoCommercePlus()
                {
                    IdRegistroCommercePlus = !string.IsNullOrEmpty(pedidoIxvinia.NumPedidoCliente) ? pedidoIxvinia.NumPedidoCliente.Trim() : string.Empty,
                    IdRegistroIxvinia = pedidoIxvinia.CodPedido.ToString(),
                    Mensagem = msg,
                    DataHora = DateTime.Now,
                    TipoIntegracao = "ItemListaPreco"
                };

                _logintegracaoCommercePlusRepository.Salvar(integracao);

                throw new Exception(msg);
            }
        }

        /// <summary>
        /// Runs Cli_IntegracaoPedGarsaVio for the order only if that procedure exists in the
        /// database. Any exception, in the lookup or in the call, is caught and dropped, so the
        /// caller gets no sign of failure.
        /// </summary>
        public void AjustarPedido(Pedido pedidoIxvinia, IntegracaoPedido integracaoPedido)
        {
            try
            {
                var textSql = new StringBuilder();
                // Firebird lists procedures in rdb$procedures by upper-case name. SQL Server finds
                // them in sys.objects with Type 'P' under the dbo schema.
                var schemaName = _configCommercePlus.TipoBancoDados == IConfigCommercePlus.EnumTipoBancoDados.Firebird ? "rdb$procedures" : "sys.objects";
                var columnSpName = _configCommercePlus.TipoBancoDados == IConfigCommercePlus.EnumTipoBancoDados.Firebird ? "where upper(rdb$procedure_name) = 'CLI_INTEGRACAOPEDGARSAVIO'" : "where Type = 'P' and Object_Id = Object_Id('dbo.Cli_IntegracaoPedGarsaVio')";
                var execStaText = _configCommercePlus.TipoBancoDados == IConfigCommercePlus.EnumTipoBancoDados.Firebird ? "execute procedure" : "exec";

                textSql.AppendLine($"Select * ");
                textSql.AppendLine($"from {schemaName} ");
                textSql.AppendLine($"{columnSpName}");

                if (_dbConnection.State == ConnectionState.Closed)
                    _dbConnection.Open();

                var result = _dbConnection.Query<dynamic>(textSql.ToString())?.FirstOrDefault();

                // The row is dynamic, so Count is its number of columns. A missing row or an empty
                // one means the procedure was not found, and nothing is run.
                if (result == null || result.Count == 0)
                    return;

                textSql.Clear();
                // The procedure gets the integration record id plus the company and code of the
                // order created from it.
                textSql.AppendLine($"{execStaText} Cli_IntegracaoPedGarsaVio @IdRegistro, @EmpresaPedidoGerado, @CodPedidoGerado");

                var parametros = new Dictionary<string, object>();
                parametros.Add("@IdRegistro", integracaoPedido.IdRegistro);
                parametros.Add("@EmpresaPedidoGerado", pedidoIxvinia.Empresa);
                parametros.Add("@CodPedidoGerado", pedidoIxvinia.CodPedido);

                _dbConnection.Execute(textSql.ToString(), parametros);
            }
            catch { }
        }
        /// <summary>
        /// Runs StoredTotalizaPedido with the order's company and code, using the same catalog
        /// check and error handling as AjustarPedido. Nothing happens if the procedure is absent,
        /// and errors are dropped.
        /// </summary>
        public void TotalizarPedido(Pedido pedidoIxvinia)
        {
            try
            {
                var textSql = new StringBuilder();
                var parametros = new Dictionary<string, object>();
                var schemaName = _configCommercePlus.TipoBancoDados == IConfigCommercePlus.EnumTipoBancoDados.Firebird ? "rdb$procedures" : "sys.objects";
                var columnSpName = _configCommercePlus.TipoBancoDados == IConfigCommercePlus.EnumTipoBancoDados.Firebird ? "where upper(rdb$procedure_name) = 'STOREDTOTALIZAPEDIDO'" : "where Type = 'P' and Object_Id = Object_Id('dbo.StoredTotalizaPedido')";
                var execStaText = _configCommercePlus.TipoBancoDados == IConfigCommercePlus.EnumTipoBancoDados.Firebird ? "execute procedure" : "exec";

                textSql.AppendLine($"Select * ");
                textSql.AppendLine($"from {schemaName} ");
                textSql.AppendLine($"{columnSpName}");

                if (_dbConnection.State == ConnectionState.Closed)
                    _dbConnection.Open();

                var result = _dbConnection.Query<dynamic>(textSql.ToString())?.FirstOrDefault();

                if (result == null || result.Count == 0)
                    return;

                textSql.Clear();
                textSql.Append($"{execStaText} StoredTotalizaPedido @Empresa, @CodPedido");

                parametros = new Dictionary<string, object>()
                {
                    { "@Empresa", pedidoIxvinia.Empresa },
                    { "@CodPedido", pedidoIxvinia.CodPedido }
                };

                _dbConnection.Execute(textSql.ToString(), parametros);
            }
            catch { }
        }

        /// <summary>
        /// Reads up to 50 orders for the configured platform that are not yet flagged as updated in
        /// SincPedidos, along with their fiscal note, electronic-note XML and origin order number.
        /// The rows are then passed to ObterDadosFiscais to build the list.
        /// </summary>
        public async Task<List<DadosFiscais>> GetListDadosFiscais()
        {
            try
            {
                var textSql = new StringBuilder();
                var parametros = new Dictionary<string, object>();
                // Firebird limits rows with "First" and replaces nulls with Coalesce. SQL Server
                // uses "Top" and IsNull. The rest of the query text is the same for both.
                var top = _configCommercePlus.TipoBancoDados == IConfigCommercePlus.EnumTipoBancoDados.Firebird ? "First" : "Top";
                var fn = _configCommercePlus.TipoBancoDados == IConfigCommercePlus.EnumTipoBancoDados.Firebird ? "Coalesce" : "IsNull";

                textSql.AppendLine($"Select {top} 50 Sinc.Empresa, Sinc.CodPedido, Sinc.DataCriacao, P.CodStatusPed");
                textSql.AppendLine($"     , {fn}(NF.TipoControle, 0) as TipoControle, {fn}(NF.CodControle, 0) as CodControle");
                textSql.AppendLine($"     , {fn}(NF.NumDocumento, 0) as NumDocumento, {fn}(NF.Serie, '') as Serie");
                textSql.AppendLine($"     , {fn}(NF.ChaveAcessoNFe, '') as ChaveAcessoNFe");
                textSql.AppendLine($"     , {fn}(NFe.ArquivoXMLNFe, '') as ArquivoXMLNFe");
                textSql.AppendLine($"     , {fn}(Integracao.NumeroPedidoOrigem, '') as NumeroPedidoOrigem ");
                // NotaAutorizada is the note's StatusNFe value, or 0 when there is none.
                textSql.AppendLine($"     , {fn}(NF.StatusNFe, 0) as NotaAutorizada ");
                textSql.AppendLine($"from SincPedidos Sinc ");
                textSql.AppendLine($"left join Pedidos P on P.CodPedido = Sinc.CodPedido");
                textSql.AppendLine($"                   and P.Empresa = Sinc.Empresa ");
                textSql.AppendLine($"left join NotasFiscais NF on NF.TipoControle = P.TipoControle");
                textSql.AppendLine($"                         and NF.CodControle = P.CodControle");
                textSql.AppendLine($"                         and NF.Empresa = P.Empresa ");
                textSql.AppendLine($"left join NotaFiscalEletronica NFe on NFe.TipoControle = NF.TipoControle");
                textSql.AppendLine($"                                  and NFe.CodControle = NF.CodControle");
                textSql.AppendLine($"                                  and NFe.Empresa = NF.Empresa ");
                textSql.AppendLine($"left join IntegracaoPedido Integracao on Integracao.CodPedidoGerado = P.CodPedido");
                textSql.AppendLine($"                                     and Integracao.CodPlataforma = @CodPlataforma ");
                textSql.AppendLine($"where Sinc.CodPlataforma = @CodPlataforma");
                textSql.AppendLine($"  and Sinc.FlagAtualizado = 0");
                // This filter drops rows where the NotasFiscais join found nothing, so only orders
                // that already have an invoice with a non-zero control code are returned.
                textSql.AppendLine($"  and NF.CodControle <> 0");

                parametros.Add("@CodPlataforma", _configCommercePlus.CodigoPlataforma);
                parametros.Add("@Empresa", _configCommercePlus.IdEmpresa);

                if (_dbConnection.State == ConnectionState.Closed)
                    _dbConnection.Open();

                var listaDadosFiscais = await _dbConnection.QueryAsync<dynamic>(textSql.ToString(), parametros);

                // ObterDadosFiscais runs synchronously, and Task.FromResult wraps its list so the
                // method still returns a completed task.
                return await Task.FromResult(ObterDadosFiscais(listaDadosFiscais));
            }
            catch(Exception ex)
            {
                // As in the installment insert, only the original message is kept in the new
                // exception.
                throw new Exception("Erro ao obter Dados Fiscais dos Pedidos: " + ex.Message);
            }
        }

        /// <summary>
        /// Parses the configured TipoPedido text into the enum. When the text does not parse, it
        /// falls back to TipoPedidoEnum.Pedido before setting it on the order.
        /// </summary>
        private void SetTipoPedido(Pedido pedidoIxvinia)
        {
            if (!Enum.TryParse(_configCommercePlus.TipoPedido, out Pedido.TipoPedidoEnum tipoPedido))
            {
                tipoPedido = Pedido.TipoPedidoEnum.Pedido;
            }

            pedidoIxvinia.SetTipoPedido(tipoPedido);
        }
    }
}
