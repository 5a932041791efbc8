using Dapper;
using IntegracaoB2B.Common.Models.PortalLanriZo;
using Portal.LanriZo.Models.ErpWeb;
using System.Data;
using System.Text;

namespace Portal.LanriZo.Repository
{
    /// <summary>
    /// Marca como atualizadas as linhas pendentes de plSincProduto e plSincEstoque de um produto.
    /// </summary>
    public class SincProdutoRepository : ISincProdutoRepository
    {
        private readonly IDbConnection _dbConnection;
        private readonly IConfigLanriZo _configLanriZo;

        public SincProdutoRepository(IDbConnection dbConnection, IConfigLanriZo configLanriZo)
        {
            _dbConnection = dbConnection;
            _configLanriZo = configLanriZo;
        }

        /// <summary>
        /// Marca as linhas do produto criadas até a DataCriacao lida; as criadas depois ficam para
        /// a próxima execução. A data lida vem sem os milissegundos (DynamicUtil passa por texto),
        /// por isso vale até o fim daquele segundo.
        /// </summary>
        public void AtualizarSincProduto(SincProduto sincProduto)
        {
            try
            {
                var sql = new StringBuilder();

                sql.AppendLine("Update plSincProduto Set FlagAtualizado = @FlagAtualizado ");
                sql.AppendLine("Where IdProduto = @IdProduto ");
                sql.AppendLine("  and IdPlataforma = @IdPlataforma ");
                sql.AppendLine("  and DataCriacao < DateAdd(second, 1, @DataCriacao)");

                var parametros = new Dictionary<string, object>
                {
                    { "@FlagAtualizado", sincProduto.FlagAtualizado },
                    { "@IdProduto", sincProduto.IdProduto },
                    { "@IdPlataforma", sincProduto.IdPlataforma },
                    { "@DataCriacao", sincProduto.DataCriacao }
                };

                if (_dbConnection.State == ConnectionState.Closed)
                {
                    _dbConnection.Open();
                }

                _dbConnection.Execute(sql.ToString(), parametros);
            }
            catch (Exception ex)
            {
                throw new Exception("Erro ao atualizar plSincProduto: " + ex.Message);
            }
        }

        /// <summary>
        /// Marca as linhas de estoque do produto do estoque da empresa configurada, o mesmo filtro
        /// da leitura dos pendentes.
        /// </summary>
        public void AtualizarSincEstoque(SincProduto sincProduto)
        {
            try
            {
                var sql = new StringBuilder();

                sql.AppendLine("Update plSincEstoque Set FlagAtualizado = @FlagAtualizado ");
                sql.AppendLine("Where IdProduto = @IdProduto ");
                sql.AppendLine("  and IdPlataforma = @IdPlataforma ");
                sql.AppendLine("  and DataCriacao < DateAdd(second, 1, @DataCriacao)");
                sql.AppendLine("  and IdEmpresaEstoque = (Select IdEmpresaEstoque from tbEmpresa");
                sql.AppendLine("                           where IdEmpresa = @IdEmpresa)");

                var parametros = new Dictionary<string, object>
                {
                    { "@FlagAtualizado", sincProduto.FlagAtualizado },
                    { "@IdProduto", sincProduto.IdProduto },
                    { "@IdPlataforma", sincProduto.IdPlataforma },
                    { "@DataCriacao", sincProduto.DataCriacao },
                    { "@IdEmpresa", _configLanriZo.IdEmpresa }
                };

                if (_dbConnection.State == ConnectionState.Closed)
                {
                    _dbConnection.Open();
                }

                _dbConnection.Execute(sql.ToString(), parametros);
            }
            catch (Exception ex)
            {
                throw new Exception("Erro ao atualizar plSincEstoque: " + ex.Message);
            }
        }
    }
}
