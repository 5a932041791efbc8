/*
 * Turns raw product rows into Produto objects and loads image URLs for a product, or for one
 * listing of a product, through Dapper on the shared _dbConnection. Both image loaders run a
 * parameterized query and pass each stored path through ObterCaminhoImagem, which puts the file
 * name under the configured UrlImagensProduto folder. Empty links are dropped, and any exception
 * becomes a null result.
 */
using Dapper;
using System.Text;
using Portal.CommercePlus.Models.IXVINIA2003;
using Microsoft.Extensions.Configuration;
using Portal.CommercePlus.Models;

using FirebirdSql.Data.FirebirdClient;
using IntegracaoB2B.Common.Models.PortalCommercePlus;

namespace Portal.CommercePlus.Repository.Ixvinia2003
{
    public partial class ProdutoRepository : IProdutoRepository
    {
        /// <summary>
        /// Builds products from raw rows in their original order and skips any row for which
        /// ObterProdutoIxvinia returns null.
        /// </summary>
        private List<Produto> RetornarProdutosSimples(IEnumerable<dynamic> listaProdutos)
        {
            List<Produto> produtos = new List<Produto>();

            foreach (var obj in listaProdutos)
            {
                var produto = ObterProdutoIxvinia(obj);

                if (produto != null)
                {
                    produtos.Add(produto);
                }
            }

            return produtos;
        }

        private List<string> ObterImagensProdutoAnuncio(int codProduto, int codAnuncio)
        {
            try
            {
                StringBuilder sql = new StringBuilder();
                // Dapper binds these named values as query parameters, so the ids never enter the
                // SQL text.
                var parans = new Dictionary<string, object>
                {
                    { "@IdProduto", codProduto },
                    { "@IdAnuncio", codAnuncio }
                };

                sql.AppendLine("Select Imagem.Caminho ");
                sql.AppendLine("from ProdutoAnuncioImagem ImagemAnuncio ");
                // Matches each listing image entry to the product's image by product code and
                // sequence number.
                sql.AppendLine("left join ImagemProduto Imagem on Imagem.CodProduto = ImagemAnuncio.CodProduto");
                sql.AppendLine("                              and Imagem.Sequencia = ImagemAnuncio.SequenciaImagem ");
                sql.AppendLine("where ImagemAnuncio.CodProduto = @IdProduto");
                sql.AppendLine("  and ImagemAnuncio.CodAnuncio = @IdAnuncio");

                var imagens = _dbConnection.Query(sql.ToString(), parans);
                if (imagens != null)
                {
                    List<string> listaImagens = new List<string>();
                    foreach (var img in imagens)
                    {
                        // Accepts the path column under either casing of its name.
                        string link = ObterCaminhoImagem((string)(img.Caminho ?? img.CAMINHO));
                        if (!string.IsNullOrEmpty(link))
                        {
                            listaImagens.Add(link);
                        }
                    }

                    // No matching rows give an empty list. Null means the query result was null or
                    // something failed, so callers should treat null and empty differently.
                    return listaImagens;
                }
                else
                    return null;
            }
            catch
            {
                // A failure in the query or in building a link makes the whole lookup null instead
                // of throwing to the caller.
                return null;
            }
        }

        private List<string> ObterImagensProduto(int codProduto)
        {
            try
            {
                StringBuilder sql = new StringBuilder();
                var parans = new Dictionary<string, object>
                {
                    { "@IdProduto", codProduto }
                };

                sql.AppendLine("Select Caminho ");
                sql.AppendLine("from ImagemProduto ");
                sql.AppendLine("where CodProduto = @IdProduto");

                // Returns every image stored for the product, with no listing filter.
                var imagens = _dbConnection.Query(sql.ToString(), parans);
                if (imagens != null)
                {
                    List<string> listaImagens = new List<string>();
                    foreach (var img in imagens)
                    {
                        string link = ObterCaminhoImagem((string)(img.Caminho ?? img.CAMINHO));
                        if (!string.IsNullOrEmpty(link))
                        {
                            listaImagens.Add(link);
                        }
                    }

                    return listaImagens;
                }
                else
                    return null;
            }
            catch
            {
                return null;
            }
        }

        private string ObterCaminhoImagem(string link)
        {
            // Keeps only the file name, so "fotos/a.jpg" becomes "a.jpg" and the stored folder is
            // discarded.
            string nomeImg = Path.GetFileName(link);
            string pastaImg = _configCommercePlus.UrlImagensProduto;
            // Removes one trailing slash so the join below doesn't produce "//". The setting must
            // be non-empty, because Substring(Length - 1, 1) throws on an empty string.
            if (pastaImg.Substring(pastaImg.Length - 1, 1).Equals("/"))
            {
                pastaImg = pastaImg.Substring(0, pastaImg.Length - 1);
            }

            // For example, folder "http://site/img/" and path "a.jpg" give "http://site/img/a.jpg".
            return pastaImg + "/" + nomeImg;
        }
    }
}
