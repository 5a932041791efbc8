/*
 * Reads products that are waiting to be synchronized with a sales platform from a SQL Server
 * database, turns each row into a Produto, and writes a site reference back onto a product ad.
 * Both read methods take the same SELECT from GetSelectPadrao, which switches the driving queue
 * table between stock sync and product sync. They bind the company, platform and barcode flag from
 * IConfigLanriZo, open the shared connection if it is closed, and pass the dynamic rows through
 * GerarLayout into GetDadosProduto. GetDadosProduto sends one extra image query per row on the
 * same connection. The three public data methods rethrow any failure as a plain Exception whose
 * message joins the outer and inner messages.
 */
using Dapper;
using Portal.LanriZo.Models.ErpWeb;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using IntegracaoB2B.Common.Helpers;
using IntegracaoB2B.Common.Models.PortalLanriZo;
using System.Reflection.Metadata;

namespace Portal.LanriZo.Repository
{
    /// <summary>
    /// Every method shares one injected connection and opens it on demand; nothing in this class
    /// closes or disposes it.
    /// </summary>
    public class ProdutoRepository : IProdutoRepository
    {
        /// <summary>
        /// Opened lazily by each method when State is Closed. Its lifetime belongs to whoever
        /// injected it.
        /// </summary>
        private readonly IDbConnection _dbConnection;
        /// <summary>
        /// Supplies the company id, the platform id, the barcode flag and the suffixes used to
        /// choose the price columns.
        /// </summary>
        private readonly IConfigLanriZo _configLanriZo;

        public ProdutoRepository(IDbConnection dbConnection, IConfigLanriZo configLanriZo)
        {
            _dbConnection = dbConnection;
            _configLanriZo = configLanriZo;
        }

        #region Produtos

        public async Task<List<Produto>> GetProdutosEstoquePendentesSincronizacao()
        {
            try
            {
                // Passing true drives the query from the plSincEstoque queue, filtered by the
                // company's stock location. No ORDER BY is appended here, so which 50 pending rows
                // Top 50 returns is not fixed.
                var sqlBuilder = GetSelectPadrao(true);

                // Parâmetros
                var parametros = new Dictionary<string, object>
                {
                    { "@IdEmpresa", _configLanriZo.IdEmpresa },
                    { "@IdPlataforma", _configLanriZo.IdPlataforma },
                    { "@IgnorarCodBarrasPrincipal", _configLanriZo.IgnorarCodBarrasPrincipal }
                };

                //Open Connection
                if (_dbConnection.State == ConnectionState.Closed)
                {
                    _dbConnection.Open();
                }

                // Non-generic QueryAsync gives dynamic rows that GetDadosProduto reads by column
                // alias. Dapper buffers them by default, so the reader is finished before the
                // per-row image queries reuse the connection.
                var produtos = await _dbConnection.QueryAsync(sqlBuilder.ToString(), parametros);

                // GerarLayout runs synchronously, image lookups included; Task.FromResult only
                // wraps the finished list.
                return await Task.FromResult(GerarLayout(produtos));
            }
            catch (Exception ex)
            {
                var ret = "Erro ao obter produtos com estoque pendentes de sincronização:";
                if (ex.InnerException != null)
                {
                    ret += $" {ex.Message} - {ex.InnerException.Message}";
                }
                else
                {
                    ret += $" {ex.Message}";
                }

                // Only the messages survive: the original exception type and stack trace are not
                // kept as InnerException.
                throw new Exception(ret);
            }
        }

        public async Task<List<Produto>> GetProdutosPendentesSincronizacao()
        {
            try
            {
                var sqlBuilder = GetSelectPadrao();

                // Parâmetros
                var parametros = new Dictionary<string, object>
                {
                    { "@IdEmpresa", _configLanriZo.IdEmpresa },
                    { "@IdPlataforma", _configLanriZo.IdPlataforma },
                    { "@IgnorarCodBarrasPrincipal", _configLanriZo.IgnorarCodBarrasPrincipal }
                };

                // The ORDER BY comes after the WHERE from GetSelectPadrao, so Top 50 takes the 50
                // pending ads with the lowest IdProduto. For example, with 120 pending products,
                // IDs 1 to 50 come back first.
                sqlBuilder.AppendLine("Order by Anuncio.IdProduto");

                //Open Connection
                if (_dbConnection.State == ConnectionState.Closed)
                {
                    _dbConnection.Open();
                }

                var produtos = await _dbConnection.QueryAsync(sqlBuilder.ToString(), parametros);

                return await Task.FromResult(GerarLayout(produtos));
            }
            catch (Exception ex)
            {
                var ret = "Erro ao obter produtos pendentes de sincronização:";
                if (ex.InnerException != null)
                {
                    ret += $" {ex.Message} - {ex.InnerException.Message}";
                }
                else
                {
                    ret += $" {ex.Message}";
                }

                throw new Exception(ret);
            }
        }

        /// <summary>
        /// Writes produto.IdProduto into RefProdutoSite of the ad row identified by
        /// produto.IdAnuncio. If no row has that id, nothing changes and no error is raised.
        /// </summary>
        public void AtualizarAnuncio(Produto produto)
        {
            try
            {
                //Parâmetros
                var parametros = new Dictionary<string, object>();

                var sqlAnuncio = new StringBuilder();

                sqlAnuncio.AppendLine("Update prProdutoAnuncio Set RefProdutoSite = @RefProdutoSite ");
                sqlAnuncio.AppendLine("Where IdProdutoAnuncio = @IdAnuncio");

                parametros.Add("@RefProdutoSite", produto.IdProduto);
                parametros.Add("@IdAnuncio", produto.IdAnuncio);

                //Open Connection
                if (_dbConnection.State == ConnectionState.Closed)
                {
                    _dbConnection.Open();
                }

                // Blocking with GetAwaiter().GetResult() lets a database exception reach the catch
                // as itself rather than wrapped in an AggregateException. The affected-row count
                // is discarded.
                _dbConnection.ExecuteAsync(sqlAnuncio.ToString(), parametros).GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                string ret = "Erro ao atualizar Anúncio no IXVINIA: ";

                if (ex.InnerException != null)
                {
                    ret += $" - {ex.Message} - {ex.InnerException.Message}";
                }
                else
                {
                    ret += $" - {ex.Message}";
                }

                throw new Exception(ret);
            }
        }

        #endregion

        #region Métodos Privados

        private StringBuilder GetSelectPadrao(bool estoque = false)
        {
            var sqlSelect = new StringBuilder();
            // Column names cannot be SQL parameters, so the configured suffix is pasted into the
            // SQL text. A PrecoSelecionado of "2" selects Preco.PrecoVenda2, so the value must
            // name an existing column of prPrecoProduto.
            var precoVnd = $"PrecoVenda{_configLanriZo.PrecoSelecionado}";
            var precoMkt = $"PrecoVenda{_configLanriZo.PrecoMarketPlaces}";

            sqlSelect.AppendLine("Select Top 50 Anuncio.IdProduto, Anuncio.IdProdutoAnuncio, Anuncio.IdPlataforma, Anuncio.RefProdutoSite,");
            sqlSelect.AppendLine("       Isnull(P.IdMarca, 0) as IdMarca, IsNull(M.Descricao, '') as NomeMarca,");
            sqlSelect.AppendLine("       Isnull(G.IdGrupo, 0) as IdGrupo, Isnull(G.Descricao, 'GERAL') as NomeGrupo,");
            sqlSelect.AppendLine("       Isnull(GP.IdGrupo, 0) as IdGrupoPai, IsNull(GP.Descricao, '') as NomeGrupoPai,");
            sqlSelect.AppendLine("       Isnull(L.IdLinha, '') as IdLinha, IsNull(L.Descricao, '') as NomeLinha,");
            // Titulo and DescricaoCurta use the same expression, and Descricao follows the same
            // rule. An ad field that is null or '' falls back to the product's own Descricao.
            sqlSelect.AppendLine("       case when Anuncio.Titulo is null or Anuncio.Titulo = '' then P.Descricao");
            sqlSelect.AppendLine("            else Anuncio.Titulo end as Titulo,");
            sqlSelect.AppendLine("       case when Anuncio.Descricao is null or Anuncio.Descricao = '' then P.Descricao");
            sqlSelect.AppendLine("            else Anuncio.Descricao end as Descricao,");
            sqlSelect.AppendLine("       case when Anuncio.Titulo is null or Anuncio.Titulo = '' then P.Descricao");
            sqlSelect.AppendLine("            else Anuncio.Titulo end as DescricaoCurta,");
            sqlSelect.AppendLine("       Isnull(Cla.CodigoNCM, '') as CodigoNCM, IsNull(Cla.CEST, '') as CEST,");
            sqlSelect.AppendLine($"       IsNull(Preco.{precoVnd}, 0) as PrecoVenda,");
            sqlSelect.AppendLine("       IsNull(Promo.PrecoPromocao, 0) as PrecoPromocao, ");
            sqlSelect.AppendLine($"       IsNulL(Preco.{precoMkt}, 0) as PrecoVendaMarketPlaces, ");
            // With no active promotion, PrecoPromocao becomes 0 and both promotion dates become
            // the current server time.
            sqlSelect.AppendLine("       IsNull(Promo.DataHoraCriacao, GetDate()) as InicioPromocao, ");
            sqlSelect.AppendLine("       IsNull(Promo.DataValidade, GetDate()) as FinalPromocao,");
            sqlSelect.AppendLine("       IsNull(ViewEst.QuantEstoqueDisponivel, 0) as QuantEstoque, '' as UrlVideo,");
            sqlSelect.AppendLine("       '90 dias' as Garantia, IsNull(Anuncio.PalavrasChave, '') as PalavrasChave,");
            sqlSelect.AppendLine("       IsNull(Preco.ValorCustoBruto, 0) as PrecoCusto, Isnull(P.NumFabricante, '') as NumFabricante,");
            sqlSelect.AppendLine("       0 as EhKit, IsNull(P.IdUnidadeVenda, 'UN') as UniVenda,");
            // Takes one barcode other than 'SEM GTIN'. When @IgnorarCodBarrasPrincipal = 1 any
            // barcode qualifies; otherwise only the one flagged principal does. Without an ORDER
            // BY, the barcode picked among several is not fixed, and no match gives ''.
            sqlSelect.AppendLine("       Isnull((Select Top 1 Barra.CodigoBarras");
            sqlSelect.AppendLine("                 from prCodigoBarras Barra");
            sqlSelect.AppendLine("                Where Barra.Idproduto = P.IdProduto");
            sqlSelect.AppendLine("                  and Barra.CodigoBarras <> 'SEM GTIN'");
            sqlSelect.AppendLine("                  and (@IgnorarCodBarrasPrincipal = 1 or Barra.FlagCodBarrasPrincipal = 1)),'') as CodigoBarras,");
            sqlSelect.AppendLine("       IsNull(P.Largura, 0) as Largura, Isnull(P.Comprimento, 0) as Comprimento, IsNull(P.Altura, 0) as Altura,");
            sqlSelect.AppendLine("       Isnull(P.PesoLiquido, 0) as PesoLiquido, Sinc.DataCriacao ");

            if (estoque)
            {
                // Company ids map to a stock location through tbEmpresa, so only queue rows for
                // the configured company's IdEmpresaEstoque and not yet flagged as updated are
                // taken.
                sqlSelect.AppendLine("from (Select S.IdProduto, S.IdPlataforma, S.DataCriacao from plSincEstoque S");
                sqlSelect.AppendLine("      left join tbEmpresa Emp on Emp.IdEmpresa = @IdEmpresa");
                sqlSelect.AppendLine("       where S.IdPlataforma = @IdPlataforma");
                sqlSelect.AppendLine("         and S.IdEmpresaEstoque = Emp.IdEmpresaEstoque");
                sqlSelect.AppendLine("         and S.FlagAtualizado = 0");
            }
            else
            {
                // The product queue is filtered by platform only, with no company or stock
                // location condition.
                sqlSelect.AppendLine("from (Select IdProduto, IdPlataforma, DataCriacao from plSincProduto");
                sqlSelect.AppendLine("       where IdPlataforma = @IdPlataforma");
                sqlSelect.AppendLine("         and FlagAtualizado = 0");
            }

            // Closes the parenthesis opened by either branch and names the derived queue table
            // Sinc, whose IdProduto, IdPlataforma and DataCriacao drive the joins below.
            sqlSelect.AppendLine("      ) Sinc ");
            // Although this is a left join, the final WHERE discards queue rows with no ad on the
            // same platform, so only products that have an ad are returned.
            sqlSelect.AppendLine("left join prProdutoAnuncio Anuncio on Anuncio.IdProduto = Sinc.IdProduto");
            sqlSelect.AppendLine("                                  and Anuncio.IdPlataforma = Sinc.IdPlataforma ");
            sqlSelect.AppendLine("left join prProduto P on P.IdProduto = Anuncio.IdProduto ");
            // The company row is joined on the constant @IdEmpresa and provides the stock location
            // and price group that the stock, price and promotion joins depend on.
            sqlSelect.AppendLine("left join tbEmpresa Emp on Emp.IdEmpresa = @IdEmpresa ");
            sqlSelect.AppendLine("left join ViewEstoqueProduto ViewEst on ViewEst.IdProduto = Anuncio.IdProduto");
            sqlSelect.AppendLine("                                    and ViewEst.IdEmpresaEstoque = Emp.IdEmpresaEstoque ");
            sqlSelect.AppendLine("left join prClassificacaoNCM Cla on Cla.IdClassificacao = P.IdClassificacao ");
            // Only the principal price row in the company's price group is used. If several rows
            // match the same product and group, that product appears once per row.
            sqlSelect.AppendLine("left join prPrecoProduto Preco on Preco.IdProduto = Anuncio.IdProduto");
            sqlSelect.AppendLine("                              and Preco.IdGrupoPreco = Emp.IdGrupoPreco");
            sqlSelect.AppendLine("                              and Preco.FlagPrincipal = 1");
            sqlSelect.AppendLine("left join prPromocaoProduto Promo on Promo.IdProduto = Anuncio.IdProduto");
            sqlSelect.AppendLine("                              and Promo.IdGrupoPreco = Emp.IdGrupoPreco");
            sqlSelect.AppendLine("                              and Promo.FlagAtiva = 1");
            sqlSelect.AppendLine("left join ceEstoqueProduto Est on Est.IdProduto = Anuncio.IdProduto");
            sqlSelect.AppendLine("                              and Est.IdEmpresaEstoque = Emp.IdEmpresaEstoque");
            sqlSelect.AppendLine("left join prMarca M on M.IdMarca = P.IdMarca ");
            sqlSelect.AppendLine("left join prGrupo G on G.IdGrupo = P.IdGrupo ");
            // A second join to prGrupo gives the parent of the product's group. A group without a
            // parent yields IdGrupoPai 0 and an empty name.
            sqlSelect.AppendLine("left join prGrupo GP on GP.IdGrupo = G.IdGrupoPai ");
            sqlSelect.AppendLine("left join prLinha L on L.IdLinha = P.IdLinha ");
            sqlSelect.AppendLine("Where Anuncio.IdProdutoAnuncio is not null");

            return sqlSelect;
        }

        /// <summary>
        /// Keeps the query's row order and skips any row for which GetDadosProduto returns null.
        /// </summary>
        private List<Produto> GerarLayout(IEnumerable<dynamic> lista)
        {
            var listaLayout = new List<Produto>();

            foreach (var dynProduto in lista)
            {
                var layout = GetDadosProduto(dynProduto);

                if (layout != null)
                {
                    listaLayout.Add(layout);
                }
            }

            return listaLayout;
        }

        /// <summary>
        /// Maps one dynamic row onto a Produto by column alias, so a renamed alias in
        /// GetSelectPadrao must be renamed here too. A null row returns null.
        /// </summary>
        private Produto GetDadosProduto(dynamic dynProduto)
        {
            if (dynProduto == null)
            {
                return null;
            }

            // Returns the file names of images stored for the product (RefTipoOrigem = 1). It runs
            // on the shared connection and blocks on .Result, adding one database round trip per
            // product, up to 50 per batch.
            IEnumerable<string> GetUrlImagens(int idProduto)
            {
                var sqlSelect = "Select NomeArquivo from tbImagem where RefTipoOrigem = 1 and RefIdOrigem = @IdProduto";

                var param = new Dictionary<string, dynamic> { { "@IdProduto", idProduto } };

                if (_dbConnection.State == ConnectionState.Closed)
                {
                    _dbConnection.Open();
                };

                return _dbConnection.QueryAsync<string>(sqlSelect, param).Result;
            }

            var idProduto = DynamicUtil.ToInt(dynProduto.IdProduto);
            var pesoLiquido = DynamicUtil.ToDecimal(dynProduto.PesoLiquido);
            // Convert.ToInt32 on a decimal rounds to the nearest even integer: 12.5 becomes 12 and
            // 13.5 becomes 14. A value outside the Int32 range throws OverflowException, which the
            // calling method wraps.
            var largura = Convert.ToInt32(DynamicUtil.ToDecimal(dynProduto.Largura));
            var comprimento = Convert.ToInt32(DynamicUtil.ToDecimal(dynProduto.Comprimento));
            var altura = Convert.ToInt32(DynamicUtil.ToDecimal(dynProduto.Altura));
            var quantEstoque = Convert.ToInt32(DynamicUtil.ToDecimal(dynProduto.QuantEstoque));

            // Negative available stock is sent as zero; for example, -3 becomes 0.
            if (quantEstoque < 0)
            {
                quantEstoque = 0;
            }

            var produto = new Produto();

            produto.IdProduto = idProduto;
            // IdAnuncio holds the ad key, and AtualizarAnuncio later uses it as @IdAnuncio.
            produto.IdAnuncio = DynamicUtil.ToInt(dynProduto.IdProdutoAnuncio);
            produto.IdPlataforma = DynamicUtil.ToInt(dynProduto.IdPlataforma);
            produto.RefProdutoSite = DynamicUtil.ToString(dynProduto.RefProdutoSite);
            produto.Titulo = DynamicUtil.ToString(dynProduto.Titulo);
            produto.Descricao = DynamicUtil.ToString(dynProduto.Descricao);
            produto.DescricaoCurta = DynamicUtil.ToString(dynProduto.DescricaoCurta);
            produto.NCM = DynamicUtil.ToString(dynProduto.CodigoNCM);
            produto.CEST = DynamicUtil.ToString(dynProduto.CEST);
            produto.PrecoVenda = DynamicUtil.ToDecimal(dynProduto.PrecoVenda);
            produto.PrecoPromocao = DynamicUtil.ToDecimal(dynProduto.PrecoPromocao);
            produto.PrecoVendaMarketPlaces = DynamicUtil.ToDecimal(dynProduto.PrecoVendaMarketPlaces);
            produto.InicioPromocao = DynamicUtil.ToDateTime(dynProduto.InicioPromocao);
            produto.FinalPromocao = DynamicUtil.ToDateTime(dynProduto.FinalPromocao);
            produto.QuantEstoque = quantEstoque;
            produto.UrlVideo = DynamicUtil.ToString(dynProduto.UrlVideo);
            produto.Garantia = DynamicUtil.ToString(dynProduto.Garantia);
            produto.PrecoCusto = DynamicUtil.ToDecimal(dynProduto.PrecoCusto);
            produto.NumFabricante = DynamicUtil.ToString(dynProduto.NumFabricante);
            produto.EhKit = DynamicUtil.ToBool(dynProduto.EhKit);
            produto.IdUniVenda = DynamicUtil.ToString(dynProduto.UniVenda);
            produto.CodBarras = DynamicUtil.ToString(dynProduto.CodigoBarras);
            produto.Largura = largura;
            produto.Comprimento = comprimento;
            produto.Altura = altura;
            // Packaging dimensions are always sent as 0; only the product's own dimensions come
            // from the query.
            produto.LarguraEmb = 0;
            produto.ComprimentoEmb = 0;
            produto.AlturaEmb = 0;
            produto.PesoLiquido = pesoLiquido;
            produto.PalavrasChave = DynamicUtil.ToString(dynProduto.PalavrasChave);
            produto.IdMarca = DynamicUtil.ToInt(dynProduto.IdMarca);
            produto.NomeMarca = DynamicUtil.ToString(dynProduto.NomeMarca);
            produto.IdGrupo = DynamicUtil.ToInt(dynProduto.IdGrupo);
            produto.NomeGrupo = DynamicUtil.ToString(dynProduto.NomeGrupo);
            produto.IdGrupoPai = DynamicUtil.ToInt(dynProduto.IdGrupoPai);
            produto.NomeGrupoPai = DynamicUtil.ToString(dynProduto.NomeGrupoPai);
            produto.IdLinha = DynamicUtil.ToString(dynProduto.IdLinha);
            produto.NomeLinha = DynamicUtil.ToString(dynProduto.NomeLinha);
            produto.UrlImagens = GetUrlImagens(idProduto);
            produto.Variacoes = GetVariacoes(idProduto);
            // DataCriacao comes from the sync queue row (Sinc.DataCriacao), not from the product
            // record.
            produto.DataCriacao = DynamicUtil.ToDateTime(dynProduto.DataCriacao);

            return produto;
        }

        private static IEnumerable<Variacao> GetVariacoes(int idProduto) {
            return null;
        }
        #endregion
    }
}
