/*
 * Builds a typed product model from one dynamic query row, reading the column names that match the
 * configured database type. Each raw value goes through DynamicUtil conversions, and the three
 * dimensions are scaled by 100. When an image URL base is configured, the method then fills the
 * image list from ad-specific images, falling back to product-level images. It relies on
 * _configCommercePlus being set and on the image lookup methods in the other parts of the partial
 * class.
 */
using Dapper;
using IntegracaoB2B.Common.Helpers;
using IntegracaoB2B.Common.Models.PortalCommercePlus;
using System;
using System.Data.Common;

namespace Portal.CommercePlus.Repository.Ixvinia2003
{
    public partial class ProdutoRepository : IProdutoRepository
    {
        /// <summary>
        /// Returns a new product, or null when there is no row, so callers mapping a query result
        /// must handle a missing product.
        /// </summary>
        private Models.IXVINIA2003.Produto ObterProdutoIxvinia(dynamic dynProduto)
        {
            // A null row means nothing was read, so the method returns null rather than an empty
            // product.
            if (dynProduto == null)
                return null;

            Models.IXVINIA2003.Produto produto = new Models.IXVINIA2003.Produto();

            // Firebird rows use upper-case column names and the other layout uses mixed-case
            // names. Both branches map the same fields with the same conversions, so a change to
            // one must be copied to the other.
            if (_configCommercePlus.TipoBancoDados == IConfigCommercePlus.EnumTipoBancoDados.Firebird)
            {
                produto.Codigo = DynamicUtil.ToInt(dynProduto.CODIGO);
                produto.CodAnuncio = DynamicUtil.ToInt(dynProduto.CODANUNCIO);
                produto.RefProdutoSite = DynamicUtil.ToString(dynProduto.REFPRODUTOSITE);
                produto.Descricao = DynamicUtil.ToString(dynProduto.DESCRICAO);
                produto.NomeDaMarca = DynamicUtil.ToString(dynProduto.NOMEMARCA);
                produto.DescricaoDetalhada = DynamicUtil.ToString(dynProduto.DESCRICAODETALHADA);
                produto.Peso = DynamicUtil.ToDecimal(dynProduto.PESO);
                // Height, length and width are all scaled the same way, so a stored 0.35 becomes
                // 35; the weight is not scaled.
                produto.Altura = DynamicUtil.ToDecimal(dynProduto.ALTURA) * 100;
                produto.Comprimento = DynamicUtil.ToDecimal(dynProduto.COMPRIMENTO) * 100;
                produto.Largura = DynamicUtil.ToDecimal(dynProduto.LARGURA) * 100;
                produto.Categorias = DynamicUtil.ToString(dynProduto.IDCATEGORIASITE);
                produto.Garantia = DynamicUtil.ToInt(dynProduto.PRAZOGARANTIA);
                produto.NCM = DynamicUtil.ToString(dynProduto.NCM);
                produto.PrecoVenda = DynamicUtil.ToDecimal(dynProduto.PRECOVENDA);
                produto.PrecoPromocao = DynamicUtil.ToDecimal(dynProduto.PRECOPROMOCAO);
                // Stock is read as a fixed decimal and then converted to int, so the model holds a
                // whole number of units.
                produto.QuantEstoque = Convert.ToInt32(DynamicUtil.ToFixedDecimal(dynProduto.QUANTESTOQUE, 7, 0));
                produto.CodigoBarras = DynamicUtil.ToString(dynProduto.CODIGOBARRAS, true);
                produto.NumFabricante = DynamicUtil.ToString(dynProduto.NUMFABRICANTE, true);
                produto.DataCriacao = DynamicUtil.ToDateTime(dynProduto.DATACRIACAO);
            }
            else
            {
                produto.Codigo = DynamicUtil.ToInt(dynProduto.Codigo);
                produto.CodAnuncio = DynamicUtil.ToInt(dynProduto.CodAnuncio);
                produto.RefProdutoSite = DynamicUtil.ToString(dynProduto.RefProdutoSite);
                produto.Descricao = DynamicUtil.ToString(dynProduto.Descricao);
                produto.NomeDaMarca = DynamicUtil.ToString(dynProduto.NomeMarca);
                produto.DescricaoDetalhada = DynamicUtil.ToString(dynProduto.DescricaoDetalhada);
                produto.Peso = DynamicUtil.ToDecimal(dynProduto.Peso);
                produto.Altura = DynamicUtil.ToDecimal(dynProduto.Altura) * 100;
                produto.Comprimento = DynamicUtil.ToDecimal(dynProduto.Comprimento) * 100;
                produto.Largura = DynamicUtil.ToDecimal(dynProduto.Largura) * 100;
                produto.Categorias = DynamicUtil.ToString(dynProduto.IdCategoriaSite);
                produto.Garantia = DynamicUtil.ToInt(dynProduto.PrazoGarantia);
                produto.NCM = DynamicUtil.ToString(dynProduto.NCM);
                produto.PrecoVenda = DynamicUtil.ToDecimal(dynProduto.PrecoVenda);
                produto.PrecoPromocao = DynamicUtil.ToDecimal(dynProduto.PrecoPromocao);
                produto.QuantEstoque = Convert.ToInt32(DynamicUtil.ToFixedDecimal(dynProduto.QuantEstoque, 7, 0));
                produto.CodigoBarras = DynamicUtil.ToString(dynProduto.CodigoBarras, true);
                produto.NumFabricante = DynamicUtil.ToString(dynProduto.NumFabricante, true);
                produto.DataCriacao = DynamicUtil.ToDateTime(dynProduto.DataCriacao);
            }

            // If no image URL base is configured, both lookups are skipped and UrlsImagem keeps
            // the model's default value.
            if (!string.IsNullOrEmpty(_configCommercePlus.UrlImagensProduto))
            {
                // Images tied to this product's ad are tried first, keyed by both the product code
                // and the ad code.
                produto.UrlsImagem = ObterImagensProdutoAnuncio(produto.Codigo, produto.CodAnuncio);

                // Only a null result triggers the product-wide lookup, so an empty but non-null ad
                // image list is kept as it is.
                if (produto.UrlsImagem == null)
                    produto.UrlsImagem = ObterImagensProduto(produto.Codigo);
            }

            return produto;
        }
    }
}
