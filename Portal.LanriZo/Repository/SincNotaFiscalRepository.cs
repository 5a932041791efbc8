/*
 * Updates plSincNotaFiscal through Dapper for the platform in IConfigLanriZo. One method marks a
 * single invoice's rows up to a given creation time. The other bulk-marks pending invoices that no
 * successfully imported order links to. Both open the shared connection when it is closed and
 * rethrow errors with a table-specific prefix.
 */
using Dapper;
using IntegracaoB2B.Common.Models.PortalLanriZo;
using Portal.LanriZo.Models.ErpWeb;
using System.Data;
using System.Text;

namespace Portal.LanriZo.Repository
{
    /// <summary>
    /// Marca como atualizadas as notas pendentes de plSincNotaFiscal da plataforma configurada.
    /// </summary>
    public class SincNotaFiscalRepository : ISincNotaFiscalRepository
    {
        private readonly IDbConnection _dbConnection;
        private readonly IConfigLanriZo _configLanriZo;

        /// <summary>
        /// The connection is used as given and opened on demand; this class never closes it.
        /// </summary>
        public SincNotaFiscalRepository(IDbConnection dbConnection, IConfigLanriZo configLanriZo)
        {
            _dbConnection = dbConnection;
            _configLanriZo = configLanriZo;
        }

        /// <summary>
        /// Marca as linhas da nota criadas até a DataCriacao lida (sem os milissegundos, que a
        /// leitura perde: até o fim daquele segundo).
        /// </summary>
        public void AtualizarSincNotaFiscal(int idNotaFiscal, DateTime dataCriacao, bool flagAtualizado)
        {
            try
            {
                var sql = new StringBuilder();

                sql.AppendLine("Update plSincNotaFiscal Set FlagAtualizado = @Flag ");
                // For example, if DataCriacao is read as 10:15:30, a row created at 10:15:30.750
                // is below 10:15:31 and gets marked. A row from 10:15:31 on stays pending.
                sql.AppendLine("where DataCriacao < DateAdd(second, 1, @DataCriacao) ");
                sql.AppendLine("  and IdNotaFiscal = @IdNota");
                sql.AppendLine("  and IdPlataforma = @IdPlataforma");

                // The parameter names match the @ markers in the SQL above.
                var parametros = new Dictionary<string, object>
                {
                    { "@IdNota", idNotaFiscal },
                    { "@IdPlataforma", _configLanriZo.IdPlataforma },
                    { "@DataCriacao", dataCriacao },
                    { "@Flag", flagAtualizado }
                };

                // The connection is opened only when it is Closed; any other state is passed to
                // Execute unchanged.
                if (_dbConnection.State == ConnectionState.Closed)
                {
                    _dbConnection.Open();
                }

                // Returns nothing, and a rowcount of 0 is not treated as an error.
                _dbConnection.Execute(sql.ToString(), parametros);
            }
            catch (Exception ex)
            {
                // Callers get a new Exception whose message is the prefix plus the original text.
                throw new Exception("Erro ao atualizar plSincNotaFiscal: " + ex.Message);
            }
        }

        /// <summary>
        /// Marca as notas pendentes que não estão ligadas a nenhum pedido importado da plataforma
        /// (sem log de pedido com sucesso para o pedido da nota); essas nunca são enviadas.
        /// </summary>
        public void AtualizarSincNotaFiscalNaoVinculada()
        {
            try
            {
                var sql = new StringBuilder();

                // Only rows of this platform still at 0 are changed, so running this twice has no
                // further effect.
                sql.AppendLine("Update plSincNotaFiscal Set FlagAtualizado = 1 ");
                sql.AppendLine("where IdPlataforma = @IdPlataforma");
                sql.AppendLine("  and FlagAtualizado = 0");
                // An invoice stays pending when one of its fiNotaFiscalPedido rows points to an
                // order that has a successful tbLogIntegracao entry.
                sql.AppendLine("  and not exists (Select 1 from fiNotaFiscalPedido NFP");
                sql.AppendLine("                   inner join tbLogIntegracao L on L.IdRegistroGerado = NFP.IdPedido");
                sql.AppendLine("                                               and L.TipoIntegracao = @TipoIntegracao");
                sql.AppendLine("                                               and L.FlagSucesso = 1");
                sql.AppendLine("                  where NFP.IdNotaFiscal = plSincNotaFiscal.IdNotaFiscal)");

                var parametros = new Dictionary<string, object>
                {
                    { "@IdPlataforma", _configLanriZo.IdPlataforma },
                    { "@TipoIntegracao", (int)TipoLogIntegracaoEnum.Pedido }
                };

                // The same open-on-demand rule as above.
                if (_dbConnection.State == ConnectionState.Closed)
                {
                    _dbConnection.Open();
                }

                _dbConnection.Execute(sql.ToString(), parametros);
            }
            catch (Exception ex)
            {
                // Errors are rethrown with this prefix and the original message, as above.
                throw new Exception("Erro ao atualizar notas não vinculadas em plSincNotaFiscal: " + ex.Message);
            }
        }
    }
}
