/*
 * Builds, but does not run, the SQL that lists products waiting to be synced to a sales platform,
 * choosing Firebird or SQL Server syntax from the configuration. Rows come from a sync table and
 * are joined with product, brand, fiscal class, listing and price list data. Stock is summed over
 * a configured set of companies, and at most 50 rows are returned per run. The caller must bind
 * @IdPlataforma, @IdEmpresa, @IgnorarCodBarrasPrincipal, @IgnorarFlagPreco, @CodListaPreco,
 * @EnviarPrecoPromocional and @CodListaPromocao, plus @IdProduto when a single product is asked
 * for.
 */
using Dapper;
using System.Text;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using IntegracaoB2B.Common.Models.PortalCommercePlus;

namespace Portal.CommercePlus.Repository.Ixvinia2003
{
    public partial class ProdutoRepository : IProdutoRepository
    {
        private StringBuilder ObterSelectProduto(int? produtoEspecifico, short? tipoSelect)
        {
            // The price column name is built from configuration, e.g. PrecoVendaSelecionado = 2
            // gives PrecoVenda2, and is used by both the price and the promotion joins.
            var precoVenda = $"PrecoVenda{_configCommercePlus.PrecoVendaSelecionado}";
            // Each dialect piece is picked once here. Firebird gets Coalesce, First and no table
            // hint, while SQL Server gets IsNull, Top and with(nolock).
            var fnIsNull = _configCommercePlus.TipoBancoDados == IntegracaoB2B.Common.Models.PortalCommercePlus.IConfigCommercePlus.EnumTipoBancoDados.Firebird ? "Coalesce" : "IsNull";
            var SelectTop = _configCommercePlus.TipoBancoDados == IntegracaoB2B.Common.Models.PortalCommercePlus.IConfigCommercePlus.EnumTipoBancoDados.Firebird ? "First" : "Top";
            var nolock = _configCommercePlus.TipoBancoDados == IntegracaoB2B.Common.Models.PortalCommercePlus.IConfigCommercePlus.EnumTipoBancoDados.Firebird ? "" : "with(nolock)";
            // Both forms uppercase the product description and strip special characters. Firebird
            // reads the result from a selectable procedure, while SQL Server calls a scalar
            // function.
            var descricaoSemCaracteresEspeciais = _configCommercePlus.TipoBancoDados == IntegracaoB2B.Common.Models.PortalCommercePlus.IConfigCommercePlus.EnumTipoBancoDados.Firebird ? "(select Retorno from RetiraCaracteresEspeciais(Upper(Prod.Descricao)))" : "Upper(dbo.RetiraCaracteresEspeciais(Prod.Descricao))";
            var regexpLen = _configCommercePlus.TipoBancoDados == IntegracaoB2B.Common.Models.PortalCommercePlus.IConfigCommercePlus.EnumTipoBancoDados.Firebird ? "RS_LENGTH" : "LEN";

            var listaEmpresaEstoque = string.Empty;

            // A null type is treated as 0, which selects the product sync table and skips the
            // company filter on sync rows.
            if (!tipoSelect.HasValue)
                tipoSelect = 0;

            // The company list is written straight into the IN clauses, e.g. companies 1 and 3
            // give "1, 3". With no list, only the configured company is used.
            if (_configCommercePlus.ListaEmpresaEstoque != null)
            {
                foreach (var e in _configCommercePlus.ListaEmpresaEstoque)
                {
                    if (string.IsNullOrEmpty(listaEmpresaEstoque))
                        listaEmpresaEstoque = e.ToString();
                    else
                        listaEmpresaEstoque += $", {e}";
                }
            }
            else
            {
                listaEmpresaEstoque = _configCommercePlus.IdEmpresa.ToString();
            }

            var query = new StringBuilder();

            query.AppendLine($"Select {SelectTop} 50 Anuncio.CodProduto as Codigo, Anuncio.CodAnuncio, Anuncio.RefProdutoSite,");
            // An empty listing description falls back to the cleaned product description.
            query.AppendLine($"    Case when Anuncio.Descricao = '' then {descricaoSemCaracteresEspeciais}");
            query.AppendLine($"    else Anuncio.Descricao end as Descricao,");
            query.AppendLine("    case when Marca.DescricaoSite = '' then Marca.Nome else Marca.DescricaoSite end as NomeMarca,");
            query.AppendLine($"    Anuncio.RefComercial as DescricaoDetalhada, {fnIsNull}(Prod.PesoLiquido, 0) as Peso,");
            query.AppendLine($"    {fnIsNull}(Prod.Altura, 0) as Altura, {fnIsNull}(Prod.Comprimento, 0) as Comprimento,");
            query.AppendLine($"    {fnIsNull}(Prod.Largura, 0) as Largura, ClasFis.NumClassificacao as NCM,");
            query.AppendLine($"    Anuncio.IdCategoriaSite, Prod.PrazoGarantia, Coalesce(ListaPreco.{precoVenda}, 0) as PrecoVenda,");
            query.AppendLine($"    Coalesce(ListaPromocao.{precoVenda}, 0) as PrecoPromocao,");
            // Stock is summed across all listed companies, and a product with no stock rows gets
            // 0.
            query.AppendLine("    Coalesce((Select Sum(Estoque.QuantEstoque) ");
            query.AppendLine("               from EstoqueProduto Estoque ");
            query.AppendLine("              where Estoque.CodProduto = Prod.Codigo");
            query.AppendLine($"               and Estoque.Empresa in ({listaEmpresaEstoque})), 0) as QuantEstoque,");
            // Takes one 13-character barcode. With @IgnorarCodBarrasPrincipal = 1 any such code
            // qualifies, otherwise only the one flagged principal does, and none yields an empty
            // string.
            query.AppendLine($" {fnIsNull}((Select {SelectTop} 1 CodigoBarra from CodigoBarraProdutos ");
            query.AppendLine("          where CodProduto = Prod.Codigo ");
            query.AppendLine($"            and {regexpLen}(CodigoBarra) = 13");
            query.AppendLine("            and (@IgnorarCodBarrasPrincipal = 1 ");
            query.AppendLine("             or (@IgnorarCodBarrasPrincipal = 0 and FlagPrincipal = 1))), '') as CodigoBarras,");
            query.AppendLine($" {fnIsNull}(Case when Anuncio.NumFabricante = '' then Prod.NumFabricante ");
            query.AppendLine("             else Anuncio.NumFabricante end, '') as NumFabricante,");
            query.AppendLine(" Sinc.DataCriacao ");

            // Type 1 reads pending rows from the stock sync table; any other value reads the
            // product sync table.
            switch (tipoSelect)
            {
                case 1:
                    query.AppendLine($"from SincEstoqueProduto Sinc {nolock} ");
                    break;
                default:
                    query.AppendLine($"from SincProduto Sinc {nolock} ");
                    break;
            }

            query.AppendLine($"left join Produtos Prod {nolock} on Prod.Codigo = Sinc.CodProduto ");
            // Emp is joined on the parameter, not on the row, so every row uses the same company's
            // EmpresaListaPreco.
            query.AppendLine($"left join Empresas Emp {nolock} on Emp.Codigo = @IdEmpresa ");
            query.AppendLine($"left join Marcas Marca {nolock} on Marca.Codigo = Prod.CodMarca ");
            query.AppendLine($"left join ClassFiscais ClasFis {nolock} on ClasFis.Codigo = Prod.CodClassFiscal ");
            query.AppendLine($"left join ProdutosAnuncio Anuncio {nolock} on Anuncio.CodProduto = Prod.Codigo");
            query.AppendLine("                                 and Anuncio.CodPlataforma = Sinc.CodPlataforma");
            query.AppendLine("                                 and Anuncio.StatusAtivoSite = 1 ");
            // With @IgnorarFlagPreco = 1 the price list is chosen by @CodListaPreco; otherwise it
            // is the list flagged principal.
            query.AppendLine($"left join ViewItemListaPreco ListaPreco {nolock} on ListaPreco.Codigo = Prod.Codigo");
            query.AppendLine("                                       and ListaPreco.Empresa = Emp.EmpresaListaPreco");
            query.AppendLine("              and ((@IgnorarFlagPreco = 1 and ListaPreco.CodLista = @CodListaPreco) or");
            query.AppendLine("                   (@IgnorarFlagPreco = 0 and ListaPreco.FlagPrincipal = 1)) ");
            // The promotion price is joined only when @EnviarPrecoPromocional = 1 and while the
            // promotion is unlimited (QuantPromocao 0) or not sold out; otherwise PrecoPromocao is
            // 0.
            query.AppendLine($"left join ViewItemListaPreco ListaPromocao {nolock} on ListaPromocao.Codigo = Prod.Codigo");
            query.AppendLine("                                          and ListaPromocao.Empresa = Emp.EmpresaListaPreco ");
            query.AppendLine("                                          and @EnviarPrecoPromocional = 1");
            query.AppendLine("              and ((@IgnorarFlagPreco = 1 and ListaPromocao.CodLista = @CodListaPromocao) or");
            query.AppendLine("                   (@IgnorarFlagPreco = 0 and ListaPromocao.FlagPromocao = 1))");
            query.AppendLine("             and (ListaPromocao.QuantPromocao = 0 ");
            query.AppendLine("                  or ListaPromocao.QuantVendida < ListaPromocao.QuantPromocao)");
            // Only unprocessed rows for the platform are read. The Anuncio not-null check drops
            // products that have no active listing on that platform.
            query.AppendLine("where Sinc.CodPlataforma = @IdPlataforma");
            query.AppendLine("  and Sinc.FlagAtualizado = 0");
            query.AppendLine("  and Anuncio.CodPlataforma is not null");

            // In stock mode, sync rows are also limited to the listed companies.
            if (tipoSelect == 1)
                query.AppendLine($"  and Sinc.EmpresaEstoque in ({listaEmpresaEstoque})");

            // Only the @IdProduto placeholder is added here, so the caller must bind its value.
            if (produtoEspecifico != null)
                query.AppendLine(" and Sinc.CodProduto = @IdProduto");

            return query;
        }
    }
}
