/*
 * Reads product listings that have pending product or stock changes from the ERP database with
 * Dapper, turns each row into a Produto, and writes sync results back. On the read path,
 * GetLayoutProdutos and GetLayoutProduto build SQL text with ObterSelectProdutoNovo and bind
 * company and platform from the configuration. They run it on the shared connection and pass the
 * dynamic rows through ObterProdutoIxvinia, which normalises weights, stock and barcode. On the
 * write path, AtualizarProduto and AtualizarProdutoAnuncio store the site reference, and
 * AtualizarSincProduto flags the pending sync rows up to the DataCriacao the read returned. That
 * means it expects a Produto obtained from that read. Each public method opens the connection when
 * it is closed and rethrows failures as a plain Exception.
 */
using Dapper;
using IntegracaoB2B.Common.Models.PortalTrayEcommerce;
using Portal.TrayEcommerce.Helpers;
using Portal.TrayEcommerce.Models.ErpWeb;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Portal.TrayEcommerce.Repository.ErpWeb
{
    /// <summary>
    /// Holds no state of its own besides the injected connection and configuration, so every query
    /// reads company, platform, price column and mode from the configuration at the moment it is
    /// built.
    /// </summary>
    public class ProdutoRepository : IProdutoRepository
    {
        #region Construtor

        /// <summary>
        /// Shared by all methods. Each one opens it only when its state is Closed and leaves it
        /// open afterwards; this class never closes or disposes it.
        /// </summary>
        private readonly IDbConnection _dbConnection;
        /// <summary>
        /// Supplies IdEmpresa and CodigoPlataforma as query parameters, plus PrecoVendaSelecionado
        /// and ModoFuncionamento, which change the SQL text itself rather than its parameters.
        /// </summary>
        private readonly IConfigTrayEcommerce _configTrayEcommerce;

        /// <summary>
        /// Both dependencies are stored as given; nothing here checks them for null, so a missing
        /// one fails on first use inside a method.
        /// </summary>
        public ProdutoRepository(IDbConnection dbConnection, IConfigTrayEcommerce configTrayEcommerce)
        {
            _dbConnection = dbConnection;
            _configTrayEcommerce = configTrayEcommerce;
        }
        #endregion

        #region Métodos
        /// <summary>
        /// Returns up to 100 active listings with pending product or stock changes.
        /// </summary>
        public async Task<List<Produto>> GetLayoutProdutos()
        {
            try
            {               
                // Called with no product id, so the query reads from the union of pending
                // plSincProduto and plSincEstoque rows rather than from prProduto directly.
                var sbProduto = ObterSelectProdutoNovo();

                var dicParametros = new Dictionary<string, object>()
                {
                    { "@IdEmpresa", _configTrayEcommerce.IdEmpresa },
                    { "@IdPlataforma", _configTrayEcommerce.CodigoPlataforma }
                };

                // Opening only a Closed connection avoids an InvalidOperationException when
                // another call on this instance already opened it.
                if (_dbConnection.State == System.Data.ConnectionState.Closed)
                    _dbConnection.Open();

                // Rows come back as dynamic objects whose property names are the SQL column
                // aliases; ObterProdutoIxvinia reads them by those names, so renaming an alias in
                // the SQL breaks the mapping silently.
                var listaProdutos = await _dbConnection.QueryAsync(
                    sbProduto.ToString(),
                    dicParametros);

                // The mapping is synchronous, so Task.FromResult only wraps the finished list; an
                // empty result set yields an empty list, not null.
                return await Task.FromResult(ObterListaProdutoIxvinia(listaProdutos));

            }
            catch (Exception e)
            {

                // Callers receive a plain Exception whose text carries the original message and
                // stack trace; the original exception type is not kept.
                throw new Exception("Exceção ao obter produtos pendentes de atualização: " + e.Message + "\n" + e.StackTrace);
            }
        }

        public Produto GetLayoutProduto(int idProduto)
        {
            // Passing the id makes the query read that one product from prProduto and stamp
            // DataCriacao with GetDate() instead of a sync timestamp.
            var sbProduto = ObterSelectProdutoNovo(idProdutoEspecifico: idProduto);
            
            try
            {
                var dicParametros = new Dictionary<string, object>()
                {
                    { "@IdEmpresa", _configTrayEcommerce.IdEmpresa },
                    { "@IdPlataforma", _configTrayEcommerce.CodigoPlataforma }
                };

                if (_dbConnection.State == System.Data.ConnectionState.Closed)
                    _dbConnection.Open();

                // The async query is waited on with .Result, so this method blocks, and a database
                // failure reaches the catch wrapped in an AggregateException.
                var dynProduto = _dbConnection.QueryFirstOrDefaultAsync(
                    sbProduto.ToString(),
                    dicParametros).Result;
            
                // With no row, for example a product that has no active listing on the configured
                // platform, QueryFirstOrDefault yields null and the method returns null.
                return ObterProdutoIxvinia(dynProduto);

            }
            catch (Exception e)
            {
                throw new Exception("Exceção ao ObterProduto: " + e.Message + " \n" + e.StackTrace);
            }
        }

        /// <summary>
        /// Looks up the ERP product behind a platform-side reference by matching
        /// prProdutoAnuncio.RefProdutoSite on the configured platform.
        /// </summary>
        public int? GetIdProdutoByIdTray(string idTray)
        {
            try
            {
                var query = new StringBuilder();
                var dicParametros = new Dictionary<string, object>();

                query.AppendLine("Select IdProduto ");
                query.AppendLine("from prProdutoAnuncio ");
                query.AppendLine("Where RefProdutoSite = @IdTray");
                query.AppendLine("  and IdPlataforma = @IdPlataforma");

                // Surrounding spaces in the reference are trimmed before matching; a null idTray
                // throws inside the try and is rethrown with the message prefix.
                dicParametros.Add("@IdTray", idTray.Trim());
                dicParametros.Add("@IdPlataforma", _configTrayEcommerce.CodigoPlataforma);

                if (_dbConnection.State == ConnectionState.Closed)
                    _dbConnection.Open();

                // Query<int> yields plain ints, so with no match FirstOrDefault gives 0 rather
                // than null. When several listings share the reference, the first row returned is
                // used.
                return _dbConnection.Query<int>(query.ToString(), dicParametros).FirstOrDefault();

            }
            catch (Exception e)
            {
                throw new Exception("Erro ao obter Id Produto pelo Id Tray: " + e.Message);
            }
            
        }

        /// <summary>
        /// Writes the platform reference onto the product row itself; it succeeds only if a
        /// prProduto row with that IdProduto exists.
        /// </summary>
        public bool AtualizarProduto(Produto produtoIxvinia)
        {
            try
            {
                var query = new StringBuilder();
                var dicParametros = new Dictionary<string, object>();

                query.AppendLine("Update prProduto Set RefSiteIntegracao = @IdSite ");
                query.AppendLine("where IdProduto = @IdProduto");

                dicParametros.Add("@IdSite", produtoIxvinia.RefSiteIntegracao);
                dicParametros.Add("@IdProduto", produtoIxvinia.IdProduto);

                if (_dbConnection.State == ConnectionState.Closed)
                    _dbConnection.Open();

                var registrosAfetados = _dbConnection.Execute(query.ToString(), dicParametros);

                // An id with no matching row gives 0 affected rows and returns false instead of
                // throwing.
                return registrosAfetados > 0;

            }
            catch (Exception ex)
            {
                // Only the message survives the rethrow; the stack trace and exception type of the
                // database error are dropped.
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Writes the platform reference onto a single listing, keyed by IdProdutoAnuncio, so other
        /// listings of the same product keep their own reference.
        /// </summary>
        public bool AtualizarProdutoAnuncio(Produto produtoIxvinia)
        {
            try
            {
                var query = new StringBuilder();
                var dicParametros = new Dictionary<string, object>();

                query.AppendLine("Update prProdutoAnuncio Set RefProdutoSite = @IdSite ");
                // The platform filter stops a listing id that belongs to another platform from
                // being changed.
                query.AppendLine(" where IdProdutoAnuncio = @IdAnuncio");
                query.AppendLine("   and IdPlataforma = @IdPlataforma");

                dicParametros.Add("@IdSite", produtoIxvinia.RefSiteIntegracao);
                dicParametros.Add("@IdAnuncio", produtoIxvinia.IdProdutoAnuncio);
                dicParametros.Add("@IdPlataforma", _configTrayEcommerce.CodigoPlataforma);

                if (_dbConnection.State == ConnectionState.Closed)
                    _dbConnection.Open();

                // Returns false when the listing does not exist on the configured platform.
                var registroAfetados = _dbConnection.Execute(query.ToString(), dicParametros);

                return registroAfetados > 0;

            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Marks the pending sync rows covered by a previous read as done, in both the product
        /// table and the stock table, in one batch of two UPDATE statements.
        /// </summary>
        public bool AtualizarSincProduto(Produto produtoIxvinia)
        {
            try
            {
                var query = new StringBuilder();
                var dicParametros = new Dictionary<string, object>();

                query.AppendLine("Update plSincProduto Set FlagAtualizado = 1 ");
                query.AppendLine("Where IdProduto = @IdProduto ");
                query.AppendLine("  and IdPlataforma = @IdPlataforma ");
                // DataCriacao is compared with the timestamp read during export, milliseconds
                // included. Rows created after the read stay at FlagAtualizado = 0 and are picked
                // up on the next run.
                query.AppendLine("  and DataCriacao <= @DataCriacao");

                // Stock sync rows are flagged only for the stock company linked to the configured
                // company in tbEmpresa, matching the filter the read applied to plSincEstoque.
                query.AppendLine("Update plSincEstoque Set FlagAtualizado = 1 ");
                query.AppendLine("Where IdProduto = @IdProduto ");
                query.AppendLine("  and IdPlataforma = @IdPlataforma ");
                query.AppendLine("  and DataCriacao <= @DataCriacao");
                query.AppendLine("  and IdEmpresaEstoque = (Select IdEmpresaEstoque from tbEmpresa");
                query.AppendLine("                           where IdEmpresa = @IdEmpresa)");

                dicParametros.Add("@IdProduto", produtoIxvinia.IdProduto);
                dicParametros.Add("@IdPlataforma", _configTrayEcommerce.CodigoPlataforma);
                dicParametros.Add("@IdEmpresa", _configTrayEcommerce.IdEmpresa);
                // produtoIxvinia.DataCriacao is the Max(Sinc.DataCriacao) the read returned. For
                // example, with pending rows at 10:00 and 10:05 the read returns 10:05, and both
                // rows are flagged here.
                dicParametros.Add("DataCriacao", produtoIxvinia.DataCriacao);

                if (_dbConnection.State == ConnectionState.Closed)
                    _dbConnection.Open();

                // For the two-statement batch, the affected count covers both UPDATEs, so true
                // means at least one row in either table was flagged.
                var registrosAfetados = _dbConnection.Execute(query.ToString(), dicParametros);

                return registrosAfetados > 0;

            }
            catch (Exception ex)
            {
                throw new Exception("Erro ao atualizar SincProduto: " + ex.Message);
            }
        }
        #endregion

        #region Métodos Privados
        /// <summary>
        /// Converts one dynamic query row into a Produto, applying defaults so the result always
        /// has positive weights, non-negative stock and a 13-character barcode.
        /// </summary>
        private Produto ObterProdutoIxvinia(dynamic dynProduto)
        {
            // A null row, as QueryFirstOrDefault gives when nothing matches, maps to null;
            // ObterListaProdutoIxvinia skips such entries.
            if (dynProduto == null)
                return null;

            var codBarras = DynamicUtil.ToString(dynProduto.CodigoBarras);
            // Weights are scaled by 1000 and rounded to an int by Convert.ToInt32, which rounds
            // halves to even. For example, 0.35 becomes 350 and 1.2345 becomes 1234.
            var pesoBruto = Convert.ToInt32(DynamicUtil.ToDecimal(dynProduto.PesoBruto) * 1000);
            var pesoLiquido = Convert.ToInt32(DynamicUtil.ToDecimal(dynProduto.PesoLiquido) * 1000);
            // Dimensions are scaled by 100 but stay decimal. For example, 0.25 becomes 25 and
            // 0.125 becomes 12.5.
            var altura = DynamicUtil.ToDecimal(dynProduto.Altura) * 100;
            var largura = DynamicUtil.ToDecimal(dynProduto.Largura) * 100;
            var comprimento = DynamicUtil.ToDecimal(dynProduto.Comprimento) * 100;
            // QuantEstoque arrives from the query already net of open orders, which is stock minus
            // QuantPedidoAberto.
            var quantEstoque = DynamicUtil.ToInt(dynProduto.QuantEstoque);

            // A zero weight, including a NULL that the SQL turned into 0, is replaced by 1000. A
            // negative weight is kept as it is.
            if (pesoBruto == 0)
            {
                pesoBruto = 1000;
            }

            if (pesoLiquido == 0)
            {
                pesoLiquido = 1000;
            }

            // Open orders can exceed stock and make the net quantity negative; it is clamped to 0.
            if (quantEstoque < 0)
            {
                quantEstoque = 0;
            }

            // With no barcode, the query returns '' when only 'SEM GTIN' entries or none exist,
            // and the product id is used instead.
            if (string.IsNullOrEmpty(codBarras))
            {
                codBarras = DynamicUtil.ToString(dynProduto.IdProduto);
            }

            // Padding makes short codes 13 characters long. For example, id 4521 becomes
            // "0000000004521". Longer codes are not shortened by PadLeft.
            codBarras = codBarras.PadLeft(13, '0');

            return new Produto
            {
                IdProduto = DynamicUtil.ToInt(dynProduto.IdProduto),
                IdProdutoAnuncio = DynamicUtil.ToInt(dynProduto.IdProdutoAnuncio),
                Descricao = DynamicUtil.ToString(dynProduto.Descricao),
                NumFabricante = DynamicUtil.ToString(dynProduto.NumFabricante),
                NomeMarca = DynamicUtil.ToString(dynProduto.NomeMarca),
                CodigoNCM = DynamicUtil.ToFixedString(DynamicUtil.ToString(dynProduto.CodigoNCM), 8),
                IdUnidadeVenda = DynamicUtil.ToFixedString(DynamicUtil.ToString(dynProduto.IdUnidadeVenda), 2),
                PesoLiquido = pesoLiquido,
                PesoBruto = pesoBruto,
                CodigoBarras = DynamicUtil.ToFixedString(codBarras, 13),
                QuantEstoque = quantEstoque,
                PrecoVendaAtualizado = DynamicUtil.ToDecimal(dynProduto.PrecoVendaAtualizado),
                FlagPromocao = DynamicUtil.ToBool(dynProduto.FlagPromocao),
                CustoLiquido = DynamicUtil.ToDecimal(dynProduto.CustoLiquido),
                CustoMedio = DynamicUtil.ToDecimal(dynProduto.CustoMedio),
                RefSiteIntegracao = DynamicUtil.ToString(dynProduto.RefSiteIntegracao, true),
                DataCriacao = DynamicUtil.ToDateTime(dynProduto.DataCriacao),
                Aplicacao = DynamicUtil.ToString(dynProduto.Aplicacao),
                NumOriginal = DynamicUtil.ToString(dynProduto.NumOriginal),
                Complemento = DynamicUtil.ToString(dynProduto.Complemento),
                DescricaoDetalhada = DynamicUtil.ToString(dynProduto.DescricaoDetalhada),
                UrlImagem = DynamicUtil.ToString(dynProduto.UrlImagem),
                UrlImagem2 = DynamicUtil.ToString(dynProduto.UrlImagem2),
                Altura = altura,
                Largura = largura,
                Comprimento = comprimento
            };
        }

        /// <summary>
        /// Builds a single-table variant of the product query driven by ModoFuncionamento. Without
        /// Acelerado, it lists up to 100 products with pending sync rows and status 1. With
        /// Acelerado, it reads one product straight from prProduto.
        /// </summary>
        private StringBuilder ObterSelectProduto(int? idProdutoEspecifico)
        {
            var sbProduto = new StringBuilder();
            // Top 100 with no ORDER BY, so which 100 pending products come back is up to the
            // database.
            sbProduto.AppendLine("Select Top 100 P.IdProduto, dbo.RetiraCaracteresEspeciais(P.Descricao) as Descricao,");
            sbProduto.AppendLine("     IsNull(P.NumFabricante, '') as NumFabricante, M.Descricao as NomeMarca,");
            sbProduto.AppendLine("     Cla.CodigoNCM, P.IdUnidadeVenda, IsNull(P.PesoLiquido, 0) as PesoLiquido,");
            sbProduto.AppendLine("     IsNull(P.PesoBruto, 0) as PesoBruto,");
            sbProduto.AppendLine("     isnull((Select Top 1 Barra.CodigoBarras");
            sbProduto.AppendLine("               from prCodigoBarras Barra");
            sbProduto.AppendLine("              Where Barra.Idproduto = P.IdProduto");
            sbProduto.AppendLine("                and Barra.CodigoBarras <> 'SEM GTIN'),'') as CodigoBarras,");
            sbProduto.AppendLine("    Cast(isnull(ViewEst.QuantEstoque,0) - isnull(ViewEst.QuantPedidoAberto,0) as int) as QuantEstoque, ");
            // With no price column configured, the price is a literal 0. Otherwise a promotional
            // price wins and falls back to the configured column. For example,
            // PrecoVendaSelecionado 2 selects Pre.PrecoVenda2.
            if (_configTrayEcommerce.PrecoVendaSelecionado == null)
                sbProduto.Append("    0 ");
            else
            {
                sbProduto.Append("    isnull(Case When Prom.PrecoPromocao is not null");
                sbProduto.Append("                     Then Prom.PrecoPromocao ");
                sbProduto.Append($"                     Else Pre.PrecoVenda{_configTrayEcommerce.PrecoVendaSelecionado.ToString()} End,0) ");
            }
            sbProduto.AppendLine("    as PrecoVendaAtualizacao,");
            sbProduto.AppendLine("    Case When Prom.PrecoPromocao is not null Then 1 Else 0 End as FlagPromocao,");
            sbProduto.AppendLine("    IsNull(Est.ValorCustoMed, 0) as CustoMedio, IsNull(Est.ValorCustoUlt, 0) as CustoUltCompra,");
            sbProduto.AppendLine("    IsNull(Pre.ValorCustoLiquido, 0) as CustoLiquido, P.RefSiteIntegracao, ");
            // Acelerado mode has no sync rows to read from, so the current server time stands in
            // as DataCriacao.
            if (_configTrayEcommerce.ModoFuncionamento == IConfigTrayEcommerce.EnumModoFuncionamento.Acelerado)
                sbProduto.AppendLine("  Getdate() as DataCriacao,");
            else
                sbProduto.AppendLine("  Sinc.DataCriacao,");
            // Builds an HTML description from the non-empty fields only. For example, Aplicacao
            // "Motor X" with NumOriginal "123" gives "Aplicação: Motor X<br>Num. Original: 123".
            sbProduto.AppendLine("    case when IsNull(P.Aplicacao, '') <> '' then 'Aplicação: ' + P.Aplicacao else '' end + ");
            sbProduto.AppendLine("    case when IsNUll(P.NumOriginal, '') <> '' then '<br>Num. Original: ' + P.NumOriginal else '' end +");
            sbProduto.AppendLine("    case when ISNULL(P.NumFabricante, '') <> '' then '<br>Num. Fabricante: ' + P.NumFabricante else '' end +");
            sbProduto.AppendLine("    case when IsNull(P.Complemento, '') <> '' then '<br>Complemento: ' + P.Complemento else '' end +");
            sbProduto.AppendLine("    case when IsNull(P.Medida, '') <> '' then  '<br>Medida: ' + P.Medida else '' end");
            sbProduto.AppendLine("    as DescricaoDetalhada, ");
            sbProduto.AppendLine("    IsNull(P.Aplicacao, '') as Aplicacao, IsNull(P.NumOriginal, '') as NumOriginal, ");
            sbProduto.AppendLine("    IsNull(P.Complemento, '') as Complemento, ");
            // The main image is the first flagged principal entry whose file name starts with
            // http. The second image is the lowest IdImagem among the non-principal entries.
            sbProduto.AppendLine("   (Select Top 1 Img.NomeArquivo ");
            sbProduto.AppendLine("      from tbImagem Img");
            sbProduto.AppendLine("      Where Img.RefTipoOrigem = 1");
            sbProduto.AppendLine("        and Img.RefIdOrigem = P.IdProduto");
            sbProduto.AppendLine("        and Img.FlagPrincipal = 1");
            sbProduto.AppendLine("        and Img.NomeArquivo Like 'http%') as UrlImagem,");
            sbProduto.AppendLine("   (Select Top 1 Img.NomeArquivo ");
            sbProduto.AppendLine("      from tbImagem Img");
            sbProduto.AppendLine("      Where Img.RefTipoOrigem = 1");
            sbProduto.AppendLine("        and Img.RefIdOrigem = P.IdProduto");
            sbProduto.AppendLine("        and Img.FlagPrincipal = 0");
            sbProduto.AppendLine("        and Img.NomeArquivo Like 'http%'");
            sbProduto.AppendLine("     order by Img.IdImagem) as UrlImagem2");

            if (_configTrayEcommerce.ModoFuncionamento == IConfigTrayEcommerce.EnumModoFuncionamento.Acelerado)
                sbProduto.AppendLine(" from prProduto P");
            else
            {
                // UNION removes exact duplicates only. A product pending in both sync tables with
                // different DataCriacao values appears twice, since this query has no GROUP BY.
                sbProduto.AppendLine("from (Select SincProd.IdProduto, SincProd.DataCriacao");
                sbProduto.AppendLine("        from plSincProduto SincProd ");
                // Both branches of the union filter on the fixed platform value 1 rather than on a
                // parameter.
                sbProduto.AppendLine("       Where SincProd.IdPlataforma = 1");
                sbProduto.AppendLine("         and SincProd.FlagAtualizado = 0");
                sbProduto.AppendLine("      UNION");
                sbProduto.AppendLine("      Select SincEst.IdProduto, SincEst.DataCriacao");
                sbProduto.AppendLine("        from plSincEstoque SincEst");
                sbProduto.AppendLine("       left join tbEmpresa Emp on Emp.IdEmpresa = @IdEmpresa ");
                sbProduto.AppendLine("       Where SincEst.IdPlataforma = 1");
                sbProduto.AppendLine("         and SincEst.IdEmpresaEstoque = Emp.IdEmpresaEstoque");
                sbProduto.AppendLine($"         and SincEst.FlagAtualizado = 0) Sinc");
                sbProduto.AppendLine($"left join prProduto P on P.IdProduto = Sinc.IdProduto ");

            }

            // Company, stock view, NCM, brand, price, promotion and cost are all left joins, so a
            // missing related row yields NULLs that the ISNULLs above turn into 0 or ''.
            sbProduto.AppendLine("Left join tbEmpresa Emp on Emp.IdEmpresa = @IdEmpresa ");
            sbProduto.AppendLine("Left join ViewEstoqueProduto ViewEst on ViewEst.IdProduto = P.IdProduto");
            sbProduto.AppendLine("                                    and ViewEst.IdEmpresaEstoque = Emp.IdEmpresaEstoque ");

            sbProduto.AppendLine("Left Join prClassificacaoNCM Cla on Cla.IdClassificacao = P.IdClassificacao ");
            sbProduto.AppendLine("left join prMarca M on M.IdMarca = P.IdMarca ");
            sbProduto.AppendLine("Left Join prPrecoProduto Pre on Pre.IdProduto = p.Idproduto ");
            sbProduto.AppendLine("                            and Pre.IdGrupoPreco = Emp.IdGrupoPreco");
            sbProduto.AppendLine("                            and Pre.FlagPrincipal = 1");

            sbProduto.AppendLine("Left Join prPromocaoProduto Prom on Prom.IdProduto = p.Idproduto ");
            sbProduto.AppendLine("                                and Prom.IdGrupoPreco = Emp.IdGrupoPreco");
            sbProduto.AppendLine("                                and Prom.FlagAtiva = 1 ");

            sbProduto.AppendLine("Left join ceEstoqueProduto Est on Est.IdProduto = p.IdProduto");
            sbProduto.AppendLine("                              and Est.IdEmpresaEstoque = emp.IdEmpresaEstoque");

            // In Acelerado mode the id must be supplied: idProdutoEspecifico.Value throws when it
            // is null. The id is an int, so it is concatenated as digits.
            if (_configTrayEcommerce.ModoFuncionamento == IConfigTrayEcommerce.EnumModoFuncionamento.Acelerado)
                sbProduto.Append("Where P.Idproduto = " + idProdutoEspecifico.Value.ToString());
            else
            {
                // Outside Acelerado mode, only products with a prProdutoStatus row whose IdStatus
                // is 1 are returned.
                sbProduto.AppendLine("Where exists(Select * from prProdutoStatus St");
                sbProduto.AppendLine("               Where st.IdProduto = P.IdProduto");
                sbProduto.AppendLine("                  and st.IdStatus = 1)");
            }

            return sbProduto;
        }

        /// <summary>
        /// Builds the listing-level query used by both read methods: one row per product and active
        /// listing on the configured platform, at most 100, ordered by product id.
        /// </summary>
        private StringBuilder ObterSelectProdutoNovo(int? idProdutoEspecifico = null)
        {
            var sbProduto = new StringBuilder();

            // Because of the GROUP BY on IdProduto and IdProdutoAnuncio, every other column is
            // wrapped in Max. A product with two active listings on the platform yields two rows.
            sbProduto.AppendLine("Select Top 100 Anuncio.IdProduto, Anuncio.IdProdutoAnuncio,");
            // The listing title, not the product description, becomes Descricao, after
            // dbo.RetiraCaracteresEspeciais is applied to it.
            sbProduto.AppendLine("  dbo.RetiraCaracteresEspeciais(Max(Anuncio.Titulo)) as Descricao,");
            sbProduto.AppendLine("  IsNull(Max(P.NumFabricante), '') as NumFabricante, Max(M.Descricao) as NomeMarca,");
            sbProduto.AppendLine("  Max(Cla.CodigoNCM) as CodigoNCM, Max(P.IdUnidadeVenda) as IdUnidadeVenda,");
            sbProduto.AppendLine("  IsNull(Max(P.PesoLiquido), 0) as PesoLiquido,");
            sbProduto.AppendLine("  IsNull(Max(P.PesoBruto), 0) as PesoBruto, ");
            sbProduto.AppendLine("  IsNull((Select Top 1 Barra.CodigoBarras");
            sbProduto.AppendLine("            from prCodigoBarras Barra");
            sbProduto.AppendLine("           where Barra.IdProduto = Anuncio.IdProduto");
            sbProduto.AppendLine("             and Barra.CodigoBarras <> 'SEM GTIN'), '') as CodigoBarras,");
            // Net stock for the configured company's stock location is stock minus open orders,
            // cast to int; NULLs count as 0.
            sbProduto.AppendLine("  Cast(IsNull(Max(ViewEst.QuantEstoque), 0) - IsNull(Max(ViewEst.QuantPedidoAberto), 0) as int) as QuantEstoque,");
            if (_configTrayEcommerce.PrecoVendaSelecionado == null)
                sbProduto.Append("  0 ");
            else
            {
                sbProduto.Append("  IsNull(Case When Max(Prom.PrecoPromocao) is not null ");
                sbProduto.Append("                   Then Max(Prom.PrecoPromocao)");
                // The configured value is spliced into the column name, so it must name an
                // existing PrecoVenda column or the query fails at the server.
                sbProduto.Append($"                   else Max(Pre.PrecoVenda{_configTrayEcommerce.PrecoVendaSelecionado}) End, 0) ");
            }
            sbProduto.AppendLine("  as PrecoVendaAtualizado,");
            sbProduto.AppendLine("  Case When Max(Prom.PrecoPromocao) is not null Then 1 else 0 End as FlagPromocao,");
            sbProduto.AppendLine("  Max(IsNull(Est.ValorCustomed, 0)) as CustoMedio, Max(IsNull(Est.ValorCustoUlt, 0)) as CustoUltCompra,");
            sbProduto.AppendLine("  Max(IsNull(Pre.ValorCustoLiquido, 0)) as CustoLiquido, Max(Anuncio.RefProdutoSite) as RefSiteIntegracao,");
            // With a specific id there are no sync rows joined, so GetDate() is used. Otherwise
            // the latest pending timestamp is returned for AtualizarSincProduto to flag up to.
            if (_configTrayEcommerce.ModoFuncionamento == IConfigTrayEcommerce.EnumModoFuncionamento.Acelerado || idProdutoEspecifico.HasValue)
                sbProduto.AppendLine("  GetDate() as DataCriacao,");
            else
                sbProduto.AppendLine("  Max(Sinc.DataCriacao) as DataCriacao,");
            // Listing fields are reused under product-style aliases: Observacao as
            // DescricaoDetalhada, Descricao as Aplicacao and PalavrasChave as Complemento.
            sbProduto.AppendLine("  Max(Anuncio.Observacao) as DescricaoDetalhada, Max(IsNull(Anuncio.Descricao, '')) as Aplicacao,");
            sbProduto.AppendLine("  Max(IsNull(P.NumOriginal, '')) as NumOriginal,");
            sbProduto.AppendLine("  Max(IsNull(Anuncio.PalavrasChave, '')) as Complemento,");
            sbProduto.AppendLine("  (Select Top 1 Img.NomeArquivo");
            sbProduto.AppendLine("     from tbImagem Img");
            sbProduto.AppendLine("    where Img.RefTipoOrigem = 1");
            sbProduto.AppendLine("      and Img.RefIdOrigem = Anuncio.IdProduto");
            sbProduto.AppendLine("      and Img.FlagPrincipal = 1 ");
            sbProduto.AppendLine("      and Img.NomeArquivo like 'http%') as UrlImagem,");
            sbProduto.AppendLine("  (Select Top 1 Img.NomeArquivo");
            sbProduto.AppendLine("     from tbImagem Img");
            sbProduto.AppendLine("    where Img.RefTipoOrigem = 1");
            sbProduto.AppendLine("      and Img.RefIdOrigem = Anuncio.IdProduto");
            sbProduto.AppendLine("      and Img.FlagPrincipal = 0 ");
            sbProduto.AppendLine("      and Img.NomeArquivo like 'http%') as UrlImagem2, ");
            sbProduto.AppendLine("  IsNull(Max(P.Altura), 0) as Altura, IsNull(Max(P.Largura), 0) as Largura, ");
            sbProduto.AppendLine("  IsNull(Max(P.Comprimento), 0) as Comprimento ");

            if (idProdutoEspecifico.HasValue)
                sbProduto.AppendLine("from prProduto P ");
            else
            {
                // Pending rows are the union of unflagged product and stock sync rows for the
                // platform. The stock rows are limited to the company's stock location. Several
                // rows per product collapse in the GROUP BY.
                sbProduto.AppendLine("from (Select SincProd.IdPlataforma, SincProd.IdProduto, SincProd.DataCriacao");
                sbProduto.AppendLine("        from plSincProduto SincProd ");
                sbProduto.AppendLine("       where SincProd.IdPlataforma = @IdPlataforma");
                sbProduto.AppendLine("         and SincProd.FlagAtualizado = 0");
                sbProduto.AppendLine("      UNION");
                sbProduto.AppendLine("      Select SincEst.IdPlataforma, SincEst.IdProduto, SincEst.DataCriacao");
                sbProduto.AppendLine("        from plSincEstoque SincEst");
                sbProduto.AppendLine("      left join tbEmpresa EmpEst on EmpEst.IdEmpresa = @IdEmpresa");
                sbProduto.AppendLine("       where SincEst.IdPlataforma = @IdPlataforma");
                sbProduto.AppendLine("         and SincEst.IdEmpresaEstoque = EmpEst.IdEmpresaEstoque");
                sbProduto.AppendLine("         and SincEst.FlagAtualizado = 0");
                sbProduto.AppendLine(" ) Sinc ");
                // A sync row whose product no longer exists in prProduto leaves P null, so no
                // listing joins and the Where below drops it.
                sbProduto.AppendLine("left join prProduto P on P.IdProduto = Sinc.IdProduto ");

            }

            // Although written as a left join, the Where clauses below require a listing row, so
            // products without an active listing on the platform are excluded.
            sbProduto.AppendLine("Left join prProdutoAnuncio Anuncio on Anuncio.IdProduto = P.IdProduto");
            sbProduto.AppendLine("                                  and Anuncio.IdPlataforma = @IdPlataforma ");
            sbProduto.AppendLine("Left Join tbEmpresa Emp on Emp.IdEmpresa = @IdEmpresa ");
            sbProduto.AppendLine("Left join ViewEstoqueProduto ViewEst on ViewEst.IdProduto = P.IdProduto");
            sbProduto.AppendLine("                                    and ViewEst.IdEmpresaEstoque = Emp.IdEmpresaEstoque ");

            sbProduto.AppendLine("Left Join prClassificacaoNCM Cla on Cla.IdClassificacao = P.IdClassificacao ");
            sbProduto.AppendLine("left join prMarca M on M.IdMarca = P.IdMarca ");
            sbProduto.AppendLine("Left Join prPrecoProduto Pre on Pre.IdProduto = p.Idproduto ");
            sbProduto.AppendLine("                            and Pre.IdGrupoPreco = Emp.IdGrupoPreco");
            sbProduto.AppendLine("                            and Pre.FlagPrincipal = 1");

            sbProduto.AppendLine("Left Join prPromocaoProduto Prom on Prom.IdProduto = p.Idproduto ");
            sbProduto.AppendLine("                                and Prom.IdGrupoPreco = Emp.IdGrupoPreco");
            sbProduto.AppendLine("                                and Prom.FlagAtiva = 1 ");

            sbProduto.AppendLine("Left join ceEstoqueProduto Est on Est.IdProduto = p.IdProduto");
            sbProduto.AppendLine("                              and Est.IdEmpresaEstoque = emp.IdEmpresaEstoque ");
            // A given product narrows the query to that product read straight from prProduto;
            // without one, in any mode, the pending products are listed.
            if (idProdutoEspecifico.HasValue)
                sbProduto.AppendLine("Where P.IdProduto = " + idProdutoEspecifico.Value.ToString());
            else
            {
                // Needed because the listing join is a left join; products that have pending
                // changes but no listing on this platform are dropped here.
                sbProduto.AppendLine("Where Anuncio.IdProdutoAnuncio is not null");
            }

            // Both Where branches end without a trailing condition, so this line continues
            // whichever was chosen; only active listings are ever returned.
            sbProduto.AppendLine("  and Anuncio.FlagAtivo = 1 ");
            sbProduto.AppendLine("Group by Anuncio.IdProduto, Anuncio.IdProdutoAnuncio ");
            // The ORDER BY gives a stable choice among pending listings, so Top 100 takes the
            // lowest product ids first and the rest wait for later runs.
            sbProduto.AppendLine("order by Anuncio.IdProduto");

            return sbProduto;

        }

        /// <summary>
        /// Maps each row in query order and leaves out rows that map to null, so the list can be
        /// shorter than the result set but never holds nulls.
        /// </summary>
        private List<Produto> ObterListaProdutoIxvinia(IEnumerable<dynamic> listaProdutos)
        {
            var listaProdutoIxvinia = new List<Produto>();

            foreach (var dynProduto in listaProdutos)
            {
                var produtoIxvinia = ObterProdutoIxvinia(dynProduto);
                if (produtoIxvinia != null)
                    listaProdutoIxvinia.Add(produtoIxvinia);
            }

            return listaProdutoIxvinia;
        }
        #endregion
    }
}
