/*
 * Reads products that are waiting to sync to a sales platform from SQL Server through Dapper, maps
 * them into Produto objects, asks a database function for their taxes, and writes sync and listing
 * status back. GetLayoutProdutos and GetLayoutProduto both get their SELECT from
 * ObterSelectProduto, bind @IdEmpresa from the injected config, and turn each dynamic row into a
 * Produto through ObterProdutoIxvinia. Every method uses the one injected IDbConnection, opens it
 * only when it is closed, and leaves it open afterwards. Failures are rethrown as plain Exception
 * objects with a Portuguese message that carries the original message.
 */
using Dapper;
using IntegracaoB2B.Common.Helpers;
using IntegracaoB2B.Common.Models.PortalVelmeNix;
using Portal.VelmeNix.Models.Ixvinia2003;
using System.Data;
using System.Text;


namespace Portal.VelmeNix.Repository.Ixvinia2003
{
    public class ProdutoRepository : IProdutoRepository
    {
        #region Construtores

        /// <summary>
        /// The shared connection used by every query. Its open state carries over from one call to
        /// the next.
        /// </summary>
        private readonly IDbConnection _dbConnection;
        /// <summary>
        /// Supplies IdEmpresa, CodigoPlataforma and PrecoVendaSelecionado. These choose the
        /// company, the platform joins and the price column used in the SQL.
        /// </summary>
        private readonly IConfigVelmeNix _configVelmeNix;
        public ProdutoRepository(IDbConnection dbConnection, IConfigVelmeNix configVelmeNix)
        {
            _dbConnection = dbConnection;
            _configVelmeNix = configVelmeNix;
        }

        #endregion

        #region Obter Produtos

        /// <summary>
        /// Batch read: there is no product id, so the query starts from the pending rows in
        /// SincProduto and SincEstoqueProduto (FlagAtualizado = 0) and returns at most 100 of them.
        /// </summary>
        public async Task<List<Produto>> GetLayoutProdutos()
        {
            try
            {
                StringBuilder strProdutos = ObterSelectProduto(qtdItens: 100);

                Dictionary<string, dynamic> keysParam = new Dictionary<string, dynamic>()
                {
                    { "@IdEmpresa", _configVelmeNix.IdEmpresa }
                };

                if (_dbConnection.State == ConnectionState.Closed)
                    _dbConnection.Open();

                var listaProdutos = await _dbConnection.QueryAsync(strProdutos.ToString(), keysParam);



                // The list is already built at this point, so awaiting Task.FromResult just hands
                // it back.
                return await Task.FromResult(ObterListaProdutosIxvinia(listaProdutos));
            }
            catch (Exception ex)
            {
                // The original exception is not attached as InnerException. Its message and stack
                // trace travel only in the text of the new message.
                throw new Exception("Exceção ao obter produtos pendentes de atualização: " + ex.Message + "\n" + ex.StackTrace);
            }
        }

        /// <summary>
        /// Single read: it passes the id and Top 1, so the query starts from Produtos and adds a
        /// filter on P.Codigo. A product with no SincProduto row is still returned, with a null
        /// DataCriacao.
        /// </summary>
        public Produto GetLayoutProduto(int idProduto)
        {
            var strProduto = ObterSelectProduto(idProduto, 1);

            try
            {
                var keysParam = new Dictionary<string, dynamic>()
                {
                    { "@IdEmpresa", _configVelmeNix.IdEmpresa }
                };

                if (_dbConnection.State == ConnectionState.Closed)
                    _dbConnection.Open();

                // .Result blocks until the query finishes. If no row matches, the value is null
                // and ObterProdutoIxvinia passes that null on to the caller.
                object dynProduto = _dbConnection.QueryFirstOrDefaultAsync<dynamic>(strProduto.ToString(), keysParam).Result;

                return ObterProdutoIxvinia(dynProduto);
            }
            catch (Exception ex)
            {
                throw new Exception("Exceção ao ObterProduto: " + ex.Message + " \n" + ex.StackTrace);
            }
        }

        /// <summary>
        /// Returns the Codigo of the first product whose NumFabricante matches after trimming. For
        /// example, " ABC " looks up 'ABC'. With no match, FirstOrDefault on int gives 0, so
        /// callers must treat 0 as not found.
        /// </summary>
        public int GetCodProdutoByNumFabricante(string numFabricante)
        {
            var strProduto = "Select Codigo from Produtos where NumFabricante = @NumFabricante";

            try
            {
                // If numFabricante is null, Trim throws inside the try and the error is rethrown
                // with the message below.
                var keysParam = new Dictionary<string, dynamic>()
                {
                    { "@NumFabricante", numFabricante.Trim() }
                };

                if (_dbConnection.State == ConnectionState.Closed)
                    _dbConnection.Open();
                return _dbConnection.Query<int>(strProduto.ToString(), keysParam)
                       .FirstOrDefault();

            }
            catch (Exception ex)
            {
                throw new Exception("Exceção ao obter produto pro número de fabricante: " + ex.Message);
            }
        }

        /// <summary>
        /// Calcular impostos de um produto a partir do id
        /// </summary>
        public dynamic CalcularImpostos(int idProduto, string codEntidade, decimal valorTotal, decimal acrescimoIcms)
        {
            try
            {
                // One batch in two steps: it first loads the product's tax code, fiscal
                // classification, price list and rates into variables, then passes them to
                // Calcular_ICM with operation 309.
                StringBuilder Str = new StringBuilder();
                var keysParam = new Dictionary<string, dynamic>();

                Str.AppendLine("Declare @CodTributacao char(5) ");
                Str.AppendLine("Declare @CodClassFiscal varchar(15) ");
                Str.AppendLine("Declare @CodListaPreco numeric(7) ");
                Str.AppendLine("Declare @AliqIPI decimal(4, 2) ");
                Str.AppendLine("Declare @AliqICMFixo decimal(4, 2) ");
                Str.AppendLine("");
                Str.AppendLine("Select @CodTributacao = P.CodTributacaoSai, @CodClassFiscal = P.CodClassFiscal,");
                Str.AppendLine("       @CodListaPreco = ILP.CodLista, @AliqICMFixo = Opr.AliqICMFixo,");
                // The IPI rate is used only when both the price-list item and the operation have
                // their IPI flag set to 1. Otherwise it is 0, and a missing list rate also becomes
                // 0.
                Str.AppendLine("       @AliqIPI = Case when ILP.FlagIPIVenda = 1 and Opr.FlagAliquotaIPI = 1");
                Str.AppendLine("                       then Coalesce(ILP.AliqIPI, 0) else 0 end ");
                Str.AppendLine("  from Produtos P ");
                // The left joins keep the product row even when there is no company, operation or
                // price-list match, so those variables stay null. If the product id does not
                // exist, the first SELECT assigns nothing and all the variables stay null.
                Str.AppendLine("left join Empresas Emp on Emp.Codigo = @Empresa ");
                Str.AppendLine("left join Operacoes Opr on Opr.Codigo = @CodOperacao ");
                Str.AppendLine("left join ViewItemListaPreco ILP on ILP.Codigo = P.Codigo");
                Str.AppendLine("                                and ILP.Empresa = Emp.EmpresaListaPreco ");
                Str.AppendLine("where P.Codigo = @CodProduto");
                Str.AppendLine("");
                // The literal zeros fill the function arguments that this method does not supply.
                Str.AppendLine("Select * from Calcular_ICM(@Empresa, @CodProduto, @CodTributacao, @CodEntidade,");
                Str.AppendLine("                           @CodOperacao, @ValorTotal, @AcrescimoIcms, 0, 0, @AliqIPI,");
                Str.AppendLine("                           @CodClassFiscal, 0, 0, @CodListaPreco, @AliqICMFixo,");
                Str.AppendLine("                           0, 0, 0)");

                keysParam.Add("@Empresa", _configVelmeNix.IdEmpresa);
                keysParam.Add("@CodProduto", idProduto);
                keysParam.Add("@CodEntidade", codEntidade);
                // The operation code is fixed here. The same value feeds both the Operacoes join
                // and the Calcular_ICM call.
                keysParam.Add("@CodOperacao", 309);
                keysParam.Add("@ValorTotal", valorTotal);
                keysParam.Add("@AcrescimoIcms", acrescimoIcms);

                if (_dbConnection.State == ConnectionState.Closed)
                    _dbConnection.Open();

                // Returns the first row of the function's result as a dynamic, or null when it
                // returns no rows.
                return _dbConnection.Query(Str.ToString(), keysParam).FirstOrDefault();
            }
            catch (Exception ex)
            {
                throw new Exception($"Erro ao calcular Impostos do produto {idProduto}: {ex.Message}");
            }
        }

        #endregion

        #region Atualizar

        /// <summary>
        /// Marks the product's SincProduto and SincEstoqueProduto rows for this platform as
        /// updated. This removes the product from the pending union that GetLayoutProdutos reads.
        /// </summary>
        public bool AtualizarSincProduto(Produto produtoIxvinia)
        {

            try
            {
                StringBuilder Str = new StringBuilder();
                var keysParam = new Dictionary<string, dynamic>();

                Str.AppendLine("Update SincProduto Set FlagAtualizado = 1 ");
                Str.AppendLine("Where CodProduto = @Produto ");
                Str.AppendLine("  and CodPlataforma = @Plataforma ");


                Str.AppendLine("Update SincEstoqueProduto Set FlagAtualizado = 1 ");
                Str.AppendLine("Where CodProduto = @Produto ");
                Str.AppendLine("  and CodPlataforma = @Plataforma ");

                keysParam.Add("@Produto", produtoIxvinia.IdProduto);
                keysParam.Add("@Plataforma", _configVelmeNix.CodigoPlataforma);
                keysParam.Add("DataCriacao", DateTime.Now);



                if (_dbConnection.State == ConnectionState.Closed)
                    _dbConnection.Open();


                // True when the batch reports at least one affected row, so a product present in
                // only one of the two sync tables still counts as updated.
                return _dbConnection.Execute(Str.ToString(), keysParam) > 0;
            }
            catch (Exception ex)
            {
                throw new Exception("Erro ao atualizar SincProduto: " + ex.Message);
            }
        }

        /// <summary>
        /// Writes the platform's ids back onto the listing row, clears RefTecnica and marks the
        /// listing active. RefProdutoSite and IdCategoriaSite are the columns that
        /// ObterSelectProduto reads back as IdSite and IdEstoque.
        /// </summary>
        public bool AtualizarAnuncio(Produto produtoIxvinia)
        {
            try
            {
                StringBuilder Str = new StringBuilder();
                var keysParam = new Dictionary<string, dynamic>();

                Str.AppendLine("Update ProdutosAnuncio ");
                Str.AppendLine("    Set RefProdutoSite = @IdSite");
                Str.AppendLine("       , IdCategoriaSite = @IdEstoque");
                Str.AppendLine("       , RefTecnica = null ");
                Str.AppendLine("       , StatusAtivoSite = 1 ");
                Str.AppendLine("Where CodProduto = @IdProduto ");
                Str.AppendLine("  and CodAnuncio = @IdAnuncio ");
                keysParam.Add("@IdProduto", produtoIxvinia.IdProduto);
                keysParam.Add("@IdAnuncio", produtoIxvinia.CodAnuncio);
                keysParam.Add("@IdSite", produtoIxvinia.IdSite);
                keysParam.Add("@IdEstoque", produtoIxvinia.IdEstoque);

                if (_dbConnection.State == ConnectionState.Closed)
                    _dbConnection.Open();

                return _dbConnection.Execute(Str.ToString(), keysParam) > 0;
            }
            catch (Exception ex)
            {
                throw new Exception("Erro ao atualizar Anúncio: " + ex.Message);
            }
        }

        /// <summary>
        /// Sets the listing inactive and stores a fixed note in RefTecnica. A later
        /// AtualizarAnuncio call on the same row sets the status back to 1 and clears the note.
        /// </summary>
        public bool InativarAnuncio(Produto produtoIxvinia)
        {
            try
            {
                StringBuilder Str = new StringBuilder();
                var keysParam = new Dictionary<string, dynamic>();

                Str.AppendLine("Update ProdutosAnuncio");
                Str.AppendLine("   Set RefTecnica = 'Match não encontrado'");
                Str.AppendLine("      ,StatusAtivoSite = 0 ");
                Str.AppendLine("Where CodProduto = @IdProduto ");
                Str.AppendLine("  and CodAnuncio = @IdAnuncio ");

                keysParam.Add("@IdProduto", produtoIxvinia.IdProduto);
                keysParam.Add("@IdAnuncio", produtoIxvinia.CodAnuncio);

                if (_dbConnection.State == ConnectionState.Closed)
                    _dbConnection.Open();

                return _dbConnection.Execute(Str.ToString(), keysParam) > 0;
            }
            catch (Exception ex)
            {
                throw new Exception("Erro ao inativar Anúncio: " + ex.Message);
            }
        }

        #endregion

        #region Metodos Auxiliares

        /// <summary>
        /// Maps one dynamic query row onto Produto through DynamicUtil. The property names must
        /// match the column aliases produced by ObterSelectProduto.
        /// </summary>
        private Produto ObterProdutoIxvinia(dynamic dynProduto)
        {
            // No row yields null. ObterListaProdutosIxvinia skips it, and GetLayoutProduto returns it
            // to the caller.
            if (dynProduto == null)
                return null;

            Produto produtoIxvinia = new Produto
            {
                IdProduto = DynamicUtil.ToInt(dynProduto.IdProduto),
                CodAnuncio = DynamicUtil.ToString(dynProduto.CodAnuncio),
                Descricao = DynamicUtil.ToString(dynProduto.Descricao),
                NumFabricante = DynamicUtil.ToString(dynProduto.NumFabricante),
                NomeMarca = DynamicUtil.ToString(dynProduto.NomeMarca),
                QuantEstoque = DynamicUtil.ToInt(dynProduto.QuantEstoque),
                DataCriacao = DynamicUtil.ToDateTime(dynProduto.DataCriacao),
                NumOriginal = DynamicUtil.ToString(dynProduto.NumOriginal),
                IdSite = DynamicUtil.ToString(dynProduto.IdSite),
                IdEstoque = DynamicUtil.ToString(dynProduto.IdEstoque),
                PrecoVenda = DynamicUtil.ToDecimal(dynProduto.PrecoVenda)
            };
            // Every freshly read product starts as not updated.
            produtoIxvinia.Atualizado = false;

            //Valida quantidade de estoque
            if (produtoIxvinia.QuantEstoque < 0)
                produtoIxvinia.QuantEstoque = 0;

            return produtoIxvinia;
        }

        private StringBuilder ObterSelectProduto(int? idProdutoEspecifico = null, int qtdItens = 100)
        {
            // Builds the price column name from the configured choice; for example, 2 gives
            // "PrecoVenda2". When the choice is null, the name is built but never used, because
            // the price branch below writes a literal 0.
            string precoVenda = $"PrecoVenda{_configVelmeNix.PrecoVendaSelecionado?.ToString()}";

            StringBuilder strProduto = new StringBuilder();

            // qtdItens becomes the TOP limit: 100 for the batch read and 1 for the single read.
            // The description goes through a database function before it is returned.
            strProduto.AppendLine($"Select Top {qtdItens} P.Codigo as IdProduto, dbo.RetiraCaracteresEspeciais(P.Descricao) as Descricao,");
            strProduto.AppendLine($"   IsNull(Anun.NumFabricante, '') as NumFabricante, Isnull(Anun.RefProdutoSite, '') as IdSite,");
            // Uses the brand's site description unless it is null or empty, in which case it falls
            // back to the brand name.
            strProduto.AppendLine($" Case when IsNull(M.DescricaoSite, '') = '' then M.Nome else M.DescricaoSite end as NomeMarca,");
            // Missing stock reads as 0. Negative stock is raised to 0 in ObterProdutoIxvinia.
            strProduto.AppendLine($" Cast(isnull(Est.QuantEstoque,0) as int) as QuantEstoque,");
            strProduto.AppendLine($" IsNull(Anun.IdCategoriaSite, '') as IdEstoque, Anun.CodAnuncio, ");
            // With no configured price column, every product gets PrecoVenda 0.
            if (_configVelmeNix.PrecoVendaSelecionado == null)
            {
                strProduto.Append("    0 ");
            }
            else
            {
                // A promotional price wins whenever it is not null. Otherwise the main list price
                // is used, and 0 when both are missing.
                strProduto.Append("    isnull(Case When Prom." + precoVenda + " is not null");
                strProduto.Append("                     Then Prom." + precoVenda);
                strProduto.Append("                     Else Pre." + precoVenda + " End, 0) ");
            }
            strProduto.AppendLine("    as PrecoVenda, ");
            strProduto.AppendLine("  Sinc.DataCriacao ");
             
            // Single-product mode starts from Produtos and joins SincProduto only to read
            // DataCriacao for this platform.
            if (idProdutoEspecifico != null)
            {
                strProduto.AppendLine("from Produtos P ");
                strProduto.AppendLine("left join SincProduto Sinc on Sinc.CodProduto = P.Codigo");
                strProduto.AppendLine($"                          and Sinc.CodPlataforma = {_configVelmeNix.CodigoPlataforma} ");
            }
            else
            {
                // Batch mode starts from the union of pending rows in both sync tables. UNION
                // merges identical CodProduto and DataCriacao pairs, so a product pending in both
                // tables with different dates yields two rows.
                strProduto.AppendLine("from (Select SincProd.CodProduto as  IdProduto, SincProd.DataCriacao");
                strProduto.AppendLine($"        from SincProduto SincProd ");
                strProduto.AppendLine($"       Where SincProd.CodPlataforma = {_configVelmeNix.CodigoPlataforma}");
                strProduto.AppendLine($"         and SincProd.FlagAtualizado = 0");
                strProduto.AppendLine($"      UNION");
                strProduto.AppendLine($"      Select SincEst.CodProduto as IdProduto, SincEst.DataCriacao");
                strProduto.AppendLine($"        from SincEstoqueProduto SincEst");
                strProduto.AppendLine($"       Where SincEst.CodPlataforma = {_configVelmeNix.CodigoPlataforma}");
                strProduto.AppendLine($"         and SincEst.FlagAtualizado = 0) Sinc");
                // A pending sync row with no matching product still comes through here, with the
                // Produtos columns null.
                strProduto.AppendLine($"      left join Produtos P on P.Codigo = Sinc.IdProduto ");
            }
            strProduto.AppendLine($"Left Join ProdutosAnuncio Anun on Anun.CodProduto = P.Codigo");
            strProduto.AppendLine($"                             and Anun.CodPlataforma = {_configVelmeNix.CodigoPlataforma}");
            strProduto.AppendLine("Left join empresas Emp on Emp.Codigo = @IdEmpresa ");
            strProduto.AppendLine("Left join EstoqueProduto Est on Est.CodProduto = P.Codigo");
            strProduto.AppendLine("                            and Est.Empresa = Emp.EmpresaEstoque ");
            strProduto.AppendLine("left join Marcas M on M.Codigo = P.CodMarca");
            strProduto.AppendLine("Left Join ViewItemListaPreco Pre on Pre.Codigo = p.Codigo");
            strProduto.AppendLine("                                and Pre.Empresa = Emp.EmpresaListaPreco");
            strProduto.AppendLine("                                and Pre.FlagPrincipal = 1");
            strProduto.AppendLine("Left Join ViewItemListaPreco Prom on Prom.Codigo = p.Codigo ");
            strProduto.AppendLine("                                 and Prom.Empresa = Emp.EmpresaListaPreco");
            strProduto.AppendLine("                                 and Prom.FlagPromocao = 1");
            // "1 = 1" lets every later condition be appended with a leading "and".
            strProduto.AppendLine("Where 1 = 1 ");
            // Requires a listing row for this platform, so products that have no listing are
            // dropped even though the join is written as a left join.
            strProduto.AppendLine("  and Anun.CodPlataforma is not null");

            if (idProdutoEspecifico != null)
            {
                // The id is appended as an integer literal; the method returns with no trailing
                // newline.
                strProduto.Append("and P.Codigo = " + idProdutoEspecifico.Value.ToString());
            }
            return strProduto;
        }

        /// <summary>
        /// Converts each row and skips any that map to null, so the list may be shorter than the
        /// row set but never contains null.
        /// </summary>
        private List<Produto> ObterListaProdutosIxvinia(IEnumerable<object> listaProdutos)
        {
            List<Produto> listProdutoIxvinia = new List<Produto>();

            foreach (var dynProduto in listaProdutos)
            {
                Produto produtoIxvinia = ObterProdutoIxvinia(dynProduto);

                if (produtoIxvinia != null)
                    listProdutoIxvinia.Add(produtoIxvinia);
            }

            return listProdutoIxvinia;
        }
        #endregion
    }
}
