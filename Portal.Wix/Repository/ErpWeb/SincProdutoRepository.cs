/*
 * Marks one product's pending sync rows for the configured platform in both plSincProduto and
 * plSincEstoque with a single batch of two UPDATE statements. It uses the injected connection, and
 * the configuration supplies the platform and company ids. Rows created after the cutoff stay
 * pending. A failure is logged and then rethrown as a new exception with the same message.
 */
using Dapper;
using IntegracaoB2B.Common.Models.PortalWix;
using Portal.Wix.Models.ErpWeb;
using System.Data;
using System.Text;

namespace Portal.Wix.Repository.ErpWeb
{
    /// <summary>
    /// Marca como atualizados os registros pendentes de plSincProduto e plSincEstoque do produto
    /// </summary>
    public class SincProdutoRepository : ISincProdutoRepository
    {
        /// <summary>
        /// This is a shared connection. It is opened here if needed and never closed by this class.
        /// </summary>
        private readonly IDbConnection _dbConnection;
        /// <summary>
        /// Supplies IdPlataforma and IdEmpresa for the query parameters.
        /// </summary>
        private readonly IConfigWix _configWix;
        /// <summary>
        /// Used only in the failure path.
        /// </summary>
        private readonly ICli_LogIntegracaoWixRepository _cliLogIntegracaoWixRepository;
        public SincProdutoRepository(IDbConnection dbConnection, IConfigWix configWix, ICli_LogIntegracaoWixRepository cli_LogIntegracaoWixRepository)
        {
            _dbConnection = dbConnection;
            _configWix = configWix;
            _cliLogIntegracaoWixRepository = cli_LogIntegracaoWixRepository;
        }

        /// <summary>
        /// Grava o FlagAtualizado nos registros pendentes do produto na plataforma criados até a
        /// DataCriacao lida, de modo que alterações posteriores continuem pendentes.
        /// </summary>
        public bool AtualizaSincProduto(int idProduto, bool atualizado, DateTime? dataCriacao)
        {
            // Any failure, including a failure to open the connection, falls to the catch block,
            // which logs and rethrows.
            try
            {
                var sqlUpdate = new StringBuilder();
                var dicParametros = new Dictionary<string, object>();

                // Only a Closed connection is opened. A connection that is already open is reused
                // as it is.
                if (_dbConnection.State == ConnectionState.Closed)
                {
                    _dbConnection.Open();
                }

                sqlUpdate.AppendLine("Update plSincProduto Set FlagAtualizado = @FlagAtualizado ");
                sqlUpdate.AppendLine("Where IdProduto = @IdProduto");
                sqlUpdate.AppendLine("  and IdPlataforma = @IdPlataforma");
                // Restricting to FlagAtualizado = 0 limits the update to pending rows, so rows
                // already marked keep their state.
                sqlUpdate.AppendLine("  and FlagAtualizado = 0");
                // Rows created after the cutoff stay pending. With a cutoff of 10:00, a row from
                // 10:05 is not touched. If dataCriacao is null, the comparison is never true in
                // SQL and nothing is updated.
                sqlUpdate.AppendLine("  and DataCriacao <= @DataCriacao");

                //Estoque somente do local de estoque da empresa, o mesmo filtro da consulta de pendentes
                sqlUpdate.AppendLine("Update plSincEstoque Set FlagAtualizado = @FlagAtualizado ");
                sqlUpdate.AppendLine("Where IdProduto = @IdProduto");
                sqlUpdate.AppendLine("  and IdPlataforma = @IdPlataforma");
                sqlUpdate.AppendLine("  and FlagAtualizado = 0");
                sqlUpdate.AppendLine("  and DataCriacao <= @DataCriacao");
                // If tbEmpresa has no row for the company, the subquery yields NULL, so no stock
                // rows match while product rows can still be updated.
                sqlUpdate.AppendLine("  and IdEmpresaEstoque = (Select IdEmpresaEstoque from tbEmpresa");
                sqlUpdate.AppendLine("                           where IdEmpresa = @IdEmpresa)");

                // One parameter set serves both statements. @IdEmpresa is used only by the second
                // statement.
                dicParametros.Add("@FlagAtualizado", atualizado);
                dicParametros.Add("@IdProduto", idProduto);
                dicParametros.Add("@IdPlataforma", _configWix.IdPlataforma);
                dicParametros.Add("@IdEmpresa", _configWix.IdEmpresa);
                dicParametros.Add("@DataCriacao", dataCriacao);

                // Sends both UPDATEs as one command, and the count is the total across both. For
                // example, 1 product row and 2 stock rows give 3.
                var retorno = _dbConnection.Execute(sqlUpdate.ToString(), dicParametros);

                // The method returns true when either table changed and false when nothing
                // matched, for example when nothing is pending or the cutoff is null.
                return retorno > 0;
            }
            catch (Exception ex)
            {
                // IdOrigem holds the product id as text, so the failed product can be traced in
                // the log.
                var cli_LogIntegracaoWix = new Cli_LogIntegracaoWix
                {
                    DataLog = DateTime.Now,
                    TipoIntegracao = TipoIntegracaoEnum.Produto,
                    FlagSucesso = false,
                    MensagemErro = "Erro ao atualizar Sincronização do Produto: " + ex.Message,
                    XmlDadosEntrada = string.Empty,
                    JsonDadosEntrada = string.Empty,
                    IdRegistroGerado = 0,
                    IdOrigem = idProduto.ToString()
                };

                // The log is saved before the throw. If saving the log fails, that exception
                // propagates instead.
                _cliLogIntegracaoWixRepository.SalvarLog(cli_LogIntegracaoWix);

                // Callers receive a plain Exception with the same text as the log entry. The
                // original exception is not attached.
                throw new Exception(cli_LogIntegracaoWix.MensagemErro);
            }
        }
    }
}
