/*
 * Reads and writes order data for the Commerce Plus integration with Dapper over one injected
 * IDbConnection. Each method builds its SQL in a StringBuilder, fills a dictionary of named
 * parameters, opens the shared connection only when it is closed, and runs the statement. Any
 * failure is rethrown as a plain Exception whose message is a Portuguese prefix followed by the
 * inner message. Company, platform and operation codes come from the injected configuration unless
 * the caller passes them. Saving an order first takes a new order number from GetProximaSequencia,
 * and reading an item hands the first result row to TratarProduto.
 */
using Dapper;
using Portal.CommercePlus.Models.IXVINIA2003;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using IntegracaoB2B.Common.Models.PortalCommercePlus;

namespace Portal.CommercePlus.Repository.Ixvinia2003
{
    public partial class PedidoRepository : IPedidoRepository
    {
        /// <summary>
        /// Shared by every method; they open it when it is closed but never close it, so it stays
        /// open between calls.
        /// </summary>
        private readonly IDbConnection _dbConnection;
        /// <summary>
        /// Supplies IdEmpresa, CodigoPlataforma, CodOperacao and TipoBancoDados, which decide the
        /// default filters and the SQL dialect below.
        /// </summary>
        private readonly IConfigCommercePlus _configCommercePlus;
        private readonly ILogIntegracaoCommercePlusRepository _logintegracaoCommercePlusRepository;
        public PedidoRepository(IDbConnection dbConnection, IConfigCommercePlus configCommercePlus, ILogIntegracaoCommercePlusRepository logintegracaoCommercePlusRepository)
        {
            _dbConnection = dbConnection;
            _configCommercePlus = configCommercePlus;
            _logintegracaoCommercePlusRepository = logintegracaoCommercePlusRepository;
        }

        /// <summary>
        /// Sets FlagAtualizado on the SincPedidos rows for this order, company and platform, and
        /// returns true when at least one row was changed.
        /// </summary>
        public bool AtualizarSincPedido(int codPedido, DateTime dataCriacao, bool atualizado, int? empresa = null)
        {
            try
            {
                var query = new StringBuilder();
                var parameters = new Dictionary<string, object>();

                query.AppendLine("Update SincPedidos Set FlagAtualizado = @Flag ");
                query.AppendLine("where CodPedido = @CodPedido");
                query.AppendLine("  and Empresa = @Empresa");
                query.AppendLine("  and CodPlataforma = @CodPlataforma");
                // Both sides are cast to Date, so times are ignored: a row created late on the
                // same day as dataCriacao still matches, as do rows from earlier days.
                query.AppendLine("  and Cast(DataCriacao as Date) <= Cast(@DataCriacao as Date)");

                parameters.Add("@CodPedido", codPedido);
                // A null empresa falls back to the configured company.
                parameters.Add("@Empresa", empresa ?? _configCommercePlus.IdEmpresa);
                parameters.Add("@CodPlataforma", _configCommercePlus.CodigoPlataforma);
                parameters.Add("@DataCriacao", dataCriacao);
                parameters.Add("@Flag", atualizado);

                if (_dbConnection.State == ConnectionState.Closed)
                {
                    _dbConnection.Open();
                }

                var retorno = _dbConnection.Execute(query.ToString(), parameters);
                return retorno > 0;
            }
            catch (Exception e)
            {
                // Only the message survives; the original exception type and stack trace are not
                // kept.
                throw new Exception("Não foi possível atualizar SincPedido: " + e.Message);
            }
        }
        /// <summary>
        /// Loads cost, IPI and lot data for one product, priced from the price list codLista, and
        /// returns null when the product code has no row.
        /// </summary>
        public ItemPedidoDto GetLayoutItemPedidoDto(int idProduto, decimal quantVendida, int codLista)
        {
            try
            {
                var query = new StringBuilder();
                var parameters = new Dictionary<string, object>();
                // with(nolock) is a SQL Server table hint that Firebird does not accept, so on
                // Firebird an empty string is inserted instead.
                var strNoLock = _configCommercePlus.TipoBancoDados == IConfigCommercePlus.EnumTipoBancoDados.Firebird
                        ? ""
                        : "with(nolock)";

                query.AppendLine("Select Prod.Codigo, Prod.FlagMostrarEstoqueComposicao as EhKit,");
                query.AppendLine("       V.ValorCustoLiquido as ValorCustoFor, Custos.ValorCustoMedio,");
                query.AppendLine("       Custos.ValorUltimaCompra, Custos.ValorUltimaCompraReal,");
                // AliqIPI is non-zero only when the operation has TipoIPI 0 and FlagAliquotaIPI 1
                // and the price-list item has FlagIpiVenda 1; if any one fails, for example
                // TipoIPI 1, the column is 0.
                query.AppendLine("       case when O.TipoIPI = 0 and O.FlagAliquotaIPI = 1 and V.FlagIpiVenda = 1");
                query.AppendLine("                 then V.AliqIPI else 0 end as AliqIPI,");
                query.AppendLine("       Prod.TipoLote, Prod.FlagValidadeLote, V.FlagIpiVenda as IpiSobreVenda, V.CodLista ");
                query.AppendLine($"from Produtos Prod {strNoLock} ");
                // All joins are left joins, so a missing company, operation, cost row or
                // price-list row leaves those columns null while the product row is still
                // returned.
                query.AppendLine($"left join Empresas Emp {strNoLock} on Emp.Codigo = @Empresa ");
                query.AppendLine($"left join Operacoes O {strNoLock} on O.Codigo = @CodOperacao ");
                query.AppendLine($"left join ViewCustosProduto Custos {strNoLock} on Custos.Codigo = Prod.Codigo");
                // Costs are read for the company's stock company (EmpresaEstoque), not for the
                // configured company itself.
                query.AppendLine("                                              and Custos.Empresa = Emp.EmpresaEstoque ");
                // Prices are taken from the company's EmpresaListaPreco, which may differ from the
                // stock company used for costs.
                query.AppendLine($"left join ViewItemListaPreco V {strNoLock} on V.Empresa = Emp.EmpresaListaPreco");
                query.AppendLine("                                          and V.Codigo = Prod.Codigo");
                query.AppendLine("                                          and V.CodLista = @CodLista"); // Atenção: Tabela de Preços cadastrada por produto será ignorada
                query.AppendLine("where Prod.Codigo = @Produto");

                parameters.Add("@Empresa", _configCommercePlus.IdEmpresa);
                parameters.Add("@Produto", idProduto);
                parameters.Add("@CodOperacao", _configCommercePlus.CodOperacao);
                parameters.Add("@QuantVendida", quantVendida);
                parameters.Add("@CodLista", codLista);

                if (_dbConnection.State == ConnectionState.Closed)
                {
                    _dbConnection.Open();
                }

                // .Result blocks the calling thread until the asynchronous query has finished.
                dynamic resultAux = _dbConnection.QueryAsync<dynamic>(query.ToString(), parameters).Result;

                if (resultAux == null || resultAux?.Count == 0)
                    return null;

                // Only the first row is used; it is passed, with codLista, to TratarProduto, which
                // builds the returned DTO.
                return TratarProduto(resultAux[0], codLista);
            }
            catch(Exception e)
            {
                // The inner message is appended, so errors raised by TratarProduto also surface
                // under this prefix.
                throw new Exception("Erro ao obter dados do produto! " + e.Message);
            }
        }

        /// <summary>
        /// Inserts the order header and returns its new CodPedido, or 0 when no row was inserted.
        /// </summary>
        public int PostLayoutPedido(Pedido pedidoIxvinia, int codListaPromocaoEntidade)
        {
            try
            {
                var query = new StringBuilder();
                var parameters = new Dictionary<string, object>();

                // The number is written into the caller's object before the insert and stays there
                // even if the insert fails.
                pedidoIxvinia.CodPedido = GetProximaSequencia();

                query.AppendLine(" Insert into Pedidos(Empresa, CodPedido, TipoPedido, DataMovimento,");
                query.AppendLine("                     CodEntidade, CodBanco, CodOperacao, CodCondPagto,");
                query.AppendLine("                     CodVendInterno, CodStatusPed, TipoModFrete,");
                query.AppendLine("                     NumPedidoCliente, ValorFrete, CodVendExterno,");
                query.AppendLine("                     CodDepartamento, ValorDesconto, FlagBloMargem,");
                query.AppendLine("                     IndDestinoOperacao, IndPresenca, ValorDespesas,");
                query.AppendLine("                     CodTransp, NomeTransp, EnderecoTransp, DDDTransp, ");
                query.AppendLine("                     TelefoneTransp, CidadeTransp, EstadoTransp, ValorFreteTransp)");
                // INSERT ... SELECT from Empresas filtered by @Empresa: if that company code does
                // not exist, the SELECT yields no row, nothing is inserted, and the method returns
                // 0.
                query.AppendLine("              Select @Empresa, @CodPedido, @TipoPedido, @DataMovimento,");
                query.AppendLine("                     @CodEntidade, @CodBanco, @CodOperacao, @CodCondPagto,");
                query.AppendLine("                     @CodVendInterno, @CodStatusPed, @TipoModFrete,");
                query.AppendLine("                     @NumPedidoCliente, @ValorFrete, @CodVendExterno,");
                query.AppendLine("                     @CodDepartamento, @ValorDesconto, @FlagBloMargem,");
                query.AppendLine("                     @IndDestinoOperacao, @IndPresenca, @ValorDespesas,");
                // Carrier name, address, phone and city fields are copied from Entidades and
                // Cidades at insert time; when CodTransp matches nothing, the Coalesce calls store
                // empty strings instead of nulls.
                query.AppendLine("                     @CodTransp, Coalesce(Transp.RazaoSocial, ''),");
                query.AppendLine("                     Coalesce(Transp.Endereco, ''), Coalesce(CidTransp.DDD, ''),");
                query.AppendLine("                     Coalesce(Transp.Telefone1,''), Coalesce(CidTransp.Nome, ''),");
                query.AppendLine("                     Coalesce(CidTransp.CodEstado, ''), @FreteTransp");
                query.AppendLine("                from Empresas Emp");
                query.AppendLine("              Left join Entidades Transp on Transp.Codigo = @CodTransp");
                query.AppendLine("              Left join Cidades CidTransp on CidTransp.Codigo = Transp.CodCidade");
                query.AppendLine("               Where Emp.Codigo = @Empresa");

                parameters.Add("@Empresa", pedidoIxvinia.Empresa);
                parameters.Add("@CodPedido", pedidoIxvinia.CodPedido);
                parameters.Add("@TipoPedido", (int)pedidoIxvinia.TipoPedido);
                // Sent as a yyyy-MM-dd string, so any time part of DataMovimento is dropped.
                parameters.Add("@DataMovimento", pedidoIxvinia.DataMovimento.ToString("yyyy-MM-dd"));
                parameters.Add("@CodEntidade", pedidoIxvinia.CodEntidade);
                parameters.Add("@CodBanco", pedidoIxvinia.CodBanco);
                parameters.Add("@CodOperacao", pedidoIxvinia.CodOperacao);
                // Trim on a null CodCondPagto, NumPedidoCliente or CodDepartamento throws, and the
                // error is rethrown by the catch below.
                parameters.Add("@CodCondPagto", pedidoIxvinia.CodCondPagto.Trim());
                parameters.Add("@CodVendInterno", pedidoIxvinia.CodVendedorInterno);
                parameters.Add("@CodStatusPed", pedidoIxvinia.CodStatusPed);
                parameters.Add("@TipoModFrete", pedidoIxvinia.TipoModFrete);
                parameters.Add("@NumPedidoCliente", pedidoIxvinia.NumPedidoCliente.Trim());
                parameters.Add("@ValorFrete", pedidoIxvinia.ValorFrete);
                parameters.Add("@CodVendExterno", pedidoIxvinia.CodVendedorExterno);
                parameters.Add("@CodDepartamento", pedidoIxvinia.CodDepartamento.Trim());
                parameters.Add("@ValorDesconto", pedidoIxvinia.ValorDesconto);
                parameters.Add("@FlagBloMargem", pedidoIxvinia.FlagBloMargem);
                parameters.Add("@IndDestinoOperacao", pedidoIxvinia.IndDestinoOperacao);
                parameters.Add("@IndPresenca", pedidoIxvinia.IndPresenca);
                parameters.Add("@ValorDespesas", pedidoIxvinia.ValorDespesas);
                parameters.Add("@CodTransp", pedidoIxvinia.CodTransp);
                parameters.Add("@FreteTransp", pedidoIxvinia.ValorFreteTransp);

                if (_dbConnection.State == ConnectionState.Closed)
                {
                    _dbConnection.Open();
                }

                var retorno = _dbConnection.Execute(query.ToString(), parameters);
                // Execute returns the number of affected rows; with the single-company filter this
                // is 1 on success.
                return retorno <= 0 ? 0 : pedidoIxvinia.CodPedido;

            }
            catch (Exception e)
            {
                // The order number already assigned is not reported in this message.
                throw new Exception("Erro ao gravar Pedido no IXVINIA: " + e.Message);
            }
        }               
    }
}
