/*
 * Reads and updates product rows for the CommercePlus integration, using Dapper over one shared
 * IDbConnection. Each method builds its SQL in a StringBuilder, binds values from a dictionary,
 * opens the connection only when it is closed, and runs the statement, leaving the connection open
 * for the next call. Single and bulk product reads get their SQL from ObterSelectProduto and map
 * the rows with ObterProdutoIxvinia or RetornarProdutosSimples. Failures are handled in three
 * ways: the anúncio update and the reads throw a new exception carrying the message and stack
 * trace, the Sinc updates write an integration log and return true, and the list checks return
 * false.
 */
using System.Data;
using Dapper;
using IntegracaoB2B.Common.Helpers;
using IntegracaoB2B.Common.Models.PortalCommercePlus;
using Portal.CommercePlus.Models.IXVINIA2003;

namespace Portal.CommercePlus.Repository.Ixvinia2003;

public partial class ProdutoRepository : IProdutoRepository
{
    #region:: DECLARAÇÕES ::
    /// <summary>
    /// Shared by every method here; it is opened on demand and never closed or disposed in this
    /// class.
    /// </summary>
    private readonly IDbConnection _dbConnection;
    /// <summary>
    /// Supplies the company, platform code, database type and price-list settings that are bound
    /// into the queries.
    /// </summary>
    private readonly IConfigCommercePlus _configCommercePlus;
    /// <summary>
    /// Used only by the two Sinc update methods, to record a failure instead of throwing it.
    /// </summary>
    private readonly ILogIntegracaoCommercePlusRepository _logintegracaoCommercePlusRepository;
    #endregion

    #region:: CONSTRUTOR ::
    public ProdutoRepository(IDbConnection dbConnection, IConfigCommercePlus configCommercePlus, ILogIntegracaoCommercePlusRepository logintegracaoCommercePlusRepository)
    {
        _dbConnection = dbConnection;
        _configCommercePlus = configCommercePlus;
        _logintegracaoCommercePlusRepository = logintegracaoCommercePlusRepository;
    }
    #endregion


    /// <summary>
    /// Returns true only when a row changed. The WHERE clause fills RefProdutoSite only while it is
    /// empty or null, so a second call for the same product and anúncio changes nothing and returns
    /// false.
    /// </summary>
    public bool AtualizarAnuncio(Produto produtoIxvinia)
    {
        try
        {
            var sql = new System.Text.StringBuilder();
            var dictionary = new Dictionary<string, object>
            {
                { "@CodProduto", produtoIxvinia.Codigo },
                { "@CodAnuncio", produtoIxvinia.CodAnuncio },
                { "@RefSite", produtoIxvinia.RefProdutoSite }
            };

            sql.AppendLine("Update ProdutosAnuncio");
            sql.AppendLine("   Set RefProdutoSite = @RefSite ");
            sql.AppendLine("Where CodProduto = @CodProduto");
            sql.AppendLine("  and CodAnuncio = @CodAnuncio");
            sql.AppendLine("  and (RefProdutoSite = '' or RefProdutoSite is null)");

            if (_dbConnection.State is ConnectionState.Closed)
                _dbConnection.Open();
                
            // Execute returns the affected row count, so "> 0" turns it into the bool result.
            return _dbConnection.Execute(sql.ToString(), dictionary) > 0;
        }
        catch (Exception ex)  
        { 
            // The original exception type is lost; callers only get a plain Exception whose
            // message holds the inner message and stack trace.
            throw  new Exception("Exceção ao atualizar Anúncio do Produto: " + ex.Message +"\n"+ ex.StackTrace);   
        }
    }

    /// <summary>
    /// Sets FlagAtualizado on the SincProduto rows for this product and the configured platform, up
    /// to the product's DataCriacao. Both sides are cast to Date, so times are ignored: a row
    /// created later on the same day still matches.
    /// </summary>
    public bool AtualizarSincProduto(Produto produtoIxvinia)
    {
        try
        {
            var sql = new System.Text.StringBuilder();
            var dictionary = new Dictionary<string, object>();

            sql.AppendLine("Update SincProduto");
            sql.AppendLine("   Set FlagAtualizado = 1 ");
            sql.AppendLine("Where CodProduto = @Produto ");
            sql.AppendLine("  and CodPlataforma = @Plataforma ");
            sql.AppendLine("  and Cast(DataCriacao as Date) <= Cast(@DataCriacao as Date)");
            sql.AppendLine(" ");

            dictionary.Add("@Produto", produtoIxvinia.Codigo);
            dictionary.Add("@Plataforma", _configCommercePlus.CodigoPlataforma);
            // This key has no "@" prefix. Dapper strips a leading "@" from parameter names, so
            // this key still binds to @DataCriacao the same way the prefixed keys do.
            dictionary.Add("DataCriacao", produtoIxvinia.DataCriacao);
                
            if (_dbConnection.State is ConnectionState.Closed)
                _dbConnection.Open();
            
            return _dbConnection.Execute(sql.ToString(), dictionary) > 0;
        }
        catch (Exception ex)
        {
            var log = new LogIntegracaoCommercePlus()
            {
                DataHora = DateTime.Now,
                TipoIntegracao = "SincProduto",
                IdRegistroCommercePlus = produtoIxvinia.RefProdutoSite,
                IdRegistroIxvinia = produtoIxvinia.Codigo.ToString(),
                Mensagem = $"Exceção ao atualizar SincProduto: {ex.Message}\n{ex.StackTrace}"
            };

            // After logging, the method returns true. A caller therefore gets true both when rows
            // were updated and when the update threw, and false only when no row matched.
            _logintegracaoCommercePlusRepository.Salvar(log);
            return true;
        }
    }

    /// <summary>
    /// Same flow as AtualizarSincProduto, applied to SincEstoqueProduto and logged under the
    /// "SincEstoqueProduto" integration type.
    /// </summary>
    public bool AtualizarSincEstoqueProduto(Produto produtoIxvinia)
    {
        try
        {
            var sql = new System.Text.StringBuilder();
            var dictionary = new Dictionary<string, object>();

            sql.AppendLine("Update SincEstoqueProduto");
            sql.AppendLine("      Set FlagAtualizado = 1 ");
            sql.AppendLine("Where CodProduto = @Produto ");
            sql.AppendLine("  and CodPlataforma = @Plataforma ");
            sql.AppendLine("  and Cast(DataCriacao as Date) <= Cast(@DataCriacao as Date)");

            dictionary.Add("@Produto", produtoIxvinia.Codigo);
            dictionary.Add("@Plataforma", _configCommercePlus.CodigoPlataforma);
            dictionary.Add("DataCriacao", produtoIxvinia.DataCriacao);

            if (_dbConnection.State is ConnectionState.Closed)
                _dbConnection.Open();

            return _dbConnection.Execute(sql.ToString(), dictionary) > 0;
        }
        catch (Exception ex)
        {
            var log = new LogIntegracaoCommercePlus()
            {
                DataHora = DateTime.Now,
                TipoIntegracao = "SincEstoqueProduto",
                IdRegistroCommercePlus = produtoIxvinia.RefProdutoSite,
                IdRegistroIxvinia = produtoIxvinia.Codigo.ToString(),
                Mensagem = $"Exceção ao atualizar SincEstoqueProduto: {ex.Message}\n{ex.StackTrace}"
            };

            _logintegracaoCommercePlusRepository.Salvar(log);
            return true;
        }
    }

    /// <summary>
    /// Loads one product by id. All config-driven flags and price lists are bound here because the
    /// shared select text references them. Only the first row is mapped. When no row is found,
    /// FirstOrDefault passes null to ObterProdutoIxvinia.
    /// </summary>
    public Produto GetLayoutProduto(int idProduto)
    {
        try
        {
            var sql = ObterSelectProduto(idProduto, null);
            var dictionary = new Dictionary<string, object>
            {
                { "@IdEmpresa", _configCommercePlus.IdEmpresa },
                { "@IdPlataforma", _configCommercePlus.CodigoPlataforma },
                { "@IgnorarCodBarrasPrincipal", _configCommercePlus.IgnorarCodigoBarrasPrincipal },
                { "@IdProduto", idProduto },
                { "@EnviarPrecoPromocional", _configCommercePlus.EnviarPrecoPromocional },
                { "@IgnorarFlagPreco", _configCommercePlus.IgnorarFlagPreco },
                { "@CodListaPreco", _configCommercePlus.CodListaPreco },
                { "@CodListaPromocao", _configCommercePlus.CodListaPromocao }
            };

            if (_dbConnection.State is ConnectionState.Closed)
                _dbConnection.Open();
                
            // Blocking on .Result wraps any query failure in an AggregateException. The message
            // rethrown below is therefore the aggregate's message, not the database error's.
            var query = _dbConnection.QueryAsync<dynamic>(
                sql.ToString(), dictionary).Result;

            return ObterProdutoIxvinia(query.FirstOrDefault());
        }
        catch (Exception ex)
        {
            throw new Exception("Exceção ao obter dados do produto: " + ex.Message + "\n" + ex.StackTrace);
        }
    }

    /// <summary>
    /// Lists the components of a composite product with their quantity and net cost. The cost comes
    /// from the principal price-list item of the company that Empresas.EmpresaListaPreco points to.
    /// It returns an empty list when the product has no components.
    /// </summary>
    public List<ComposicaoProduto> GetListaComponentes(int codProduto)
    {
        try
        {
            var sql = new System.Text.StringBuilder();
            // The with(nolock) hint is appended after each aliased table. It is left out for
            // Firebird, which does not accept that syntax.
            var lockTable = (_configCommercePlus.TipoBancoDados == IConfigCommercePlus.EnumTipoBancoDados.Firebird) ? "" : "with(nolock)";
            var dictionary = new Dictionary<string, object>
            {
                { "@IdEmpresa", _configCommercePlus.IdEmpresa },
                { "@CodProduto", codProduto }
            };

            sql.AppendLine("Select Comp.CodProdutoComp, Comp.Quantidade as QuantComposicao, ");
            sql.AppendLine("       ListaPreco.ValorCustoLiquido as ValorCustoComposicao ");
            sql.AppendLine($"from ComposicaoProduto Comp {lockTable} ");
            sql.AppendLine($"left join Produtos Prod {lockTable} on Prod.Codigo = Comp.CodProdutoComp ");
            // The join on the parameter gives every row the same company record. Its
            // EmpresaListaPreco then picks which company's prices the view returns.
            sql.AppendLine($"left join Empresas Emp {lockTable} on Emp.Codigo = @IdEmpresa ");
            // No hint is added to the view. Because every join is a left join, a component with no
            // price row still appears, with a null cost.
            sql.AppendLine("left join ViewItemListaPreco ListaPreco on ListaPreco.Codigo = Prod.Codigo");
            sql.AppendLine("                                       and ListaPreco.FlagPrincipal = 1");
            sql.AppendLine("                                       and ListaPreco.Empresa = Emp.EmpresaListaPreco ");
            sql.AppendLine("Where Comp.CodProdutoPrin = @CodProduto");

            List<ComposicaoProduto> list = new();

            if (_dbConnection.State is ConnectionState.Closed)
                _dbConnection.Open();

            var result = _dbConnection.QueryAsync<dynamic>(sql.ToString(), dictionary).Result;

            if (result is null) return list;

            foreach (var item in result)
            {
                var componente = new ComposicaoProduto
                {
                    CodProdutoComposicao = DynamicUtil.ToInt(item.CodProdutoComp, true),
                    QuantComposicao = DynamicUtil.ToDecimal(item.QuantComposicao, true),
                    ValorCustoComposicao = DynamicUtil.ToDecimal(item.ValorCustoComposicao, true)
                };
                list.Add(componente);

            }

            return list;
        }
        catch (Exception e)
        {
            // Unlike the other methods, this message drops the stack trace and adds the product
            // code.
            throw new Exception($"Erro ao obter composição do Produto: {codProduto}: {e.Message}");
        }
    }

    public async Task<List<Produto>> GetLayoutProdutos(short? tipoSelect)
    {
        try
        {
            var sql = ObterSelectProduto(null, tipoSelect);
            var dictionary = new Dictionary<string, object>
            {
                { "@IdEmpresa", _configCommercePlus.IdEmpresa },
                { "@IdPlataforma", _configCommercePlus.CodigoPlataforma },
                { "@IgnorarCodBarrasPrincipal", _configCommercePlus.IgnorarCodigoBarrasPrincipal },
                { "@EnviarPrecoPromocional", _configCommercePlus.EnviarPrecoPromocional },
                { "@IgnorarFlagPreco", _configCommercePlus.IgnorarFlagPreco },
                { "@CodListaPreco", _configCommercePlus.CodListaPreco },
                { "@CodListaPromocao", _configCommercePlus.CodListaPromocao }
            };

            if (_dbConnection.State is ConnectionState.Closed)
                _dbConnection.Open();
                
            var produtos = await _dbConnection.QueryAsync<dynamic>(
                sql.ToString(), dictionary);

            return await Task.FromResult(RetornarProdutosSimples(produtos));
        }
        catch (Exception ex)
        {
            throw new Exception("Exceção ao obter produtos pendentes de atualização: " + ex.Message + "\n" + ex.StackTrace);
        }
    }

    /// <summary>
    /// True when the product has at least one item in the given list for the company's price-list
    /// company. Any exception also returns false, so a failed query looks the same as "not in
    /// list".
    /// </summary>
    public bool ProdutoExisteLista(int codProduto, int codLista)
    {
        try
        {
            var sql = new System.Text.StringBuilder();
            var dictionary = new Dictionary<string, object>
            {
                { "@CodProduto", codProduto },
                { "@CodLista", codLista },
                { "@Empresa", _configCommercePlus.IdEmpresa },
            };

            sql.AppendLine("Select CodProduto");
            sql.AppendLine("From ItemListaPreco ");
            sql.AppendLine("Left Join Empresas Emp on Emp.Codigo = @Empresa ");
            // Because the WHERE clause filters on a column from the left-joined Empresas, an
            // unknown company code yields no rows and the result is false.
            sql.AppendLine("Where Empresa = Emp.EmpresaListaPreco");
            sql.AppendLine("  and CodLista = @CodLista");
            sql.AppendLine("  and CodProduto = @CodProduto");

            if (_dbConnection.State is ConnectionState.Closed)
                _dbConnection.Open();
            
            var query =  _dbConnection.QueryAsync<int>(sql.ToString(), dictionary).Result;
            return query.Any();
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// True when the promotional list item exists, has not expired, and still has room for
    /// qtdVendida. QuantPromocao 0 means no limit. Example: with QuantPromocao 100 and QuantVendida
    /// 90, a qtdVendida of 9 passes (99 &lt; 100), but 10 fails (100 is not &lt; 100).
    /// </summary>
    public bool ListaPromocaoValida(int codLista, int codProduto, decimal qtdVendida)
    {
        try
        {
            var sql = new System.Text.StringBuilder();
            var dictionary = new Dictionary<string, object>
            {
                { "@CodProduto", codProduto },
                { "@CodLista", codLista },
                { "@Empresa", _configCommercePlus.IdEmpresa },
                { "@QtdVendida", qtdVendida}
            };

            // Builds today's date with the time removed. Firebird casts 'Now' to Date. SQL Server
            // converts GetDate() to text in style 103 and back to datetime, which yields midnight.
            // An item whose DataValidade is today therefore still passes.
            var dataAtual = (_configCommercePlus.TipoBancoDados == IConfigCommercePlus.EnumTipoBancoDados.Firebird) ? "Cast('Now' as Date)" : "Convert(datetime, (Convert(Char(10), GetDate(), 103)), 103)";

            sql.AppendLine("Select CodLista ");
            sql.AppendLine("From ItemListaPreco Ilp ");
            sql.AppendLine("left join Empresas Emp on Emp.Codigo = @Empresa ");
            sql.AppendLine("Where Empresa = Emp.EmpresaListaPreco");
            sql.AppendLine("  and CodProduto = @CodProduto");
            sql.AppendLine("  and CodLista = @CodLista");
            sql.AppendLine($"  and (Ilp.DataValidade Is Null or Ilp.DataValidade >= {dataAtual}) ");
            sql.AppendLine("  and (Ilp.QuantPromocao = 0 or (Ilp.QuantVendida + @QtdVendida) < Ilp.QuantPromocao)");

            if (_dbConnection.State is ConnectionState.Closed)
                _dbConnection.Open();
            
            var query =
                _dbConnection.QueryAsync<int>(sql.ToString(), dictionary).Result;
            
            return query.Any();
        }
        catch (Exception)
        {
            // Errors are reported as false, the same as an invalid or missing promotion.
            return false;
        }
    }

}
