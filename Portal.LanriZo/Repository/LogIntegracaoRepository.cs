/*
 * Stores and reads rows of tbLogIntegracao, one per integration attempt. AddLogIntegracao inserts
 * a row. UpdateLogIntegracao rewrites the outcome fields of an existing row by its key. Two
 * lookups find a log either by its composed origin code or by the id of the record it generated.
 * Every method wraps its own database failures in a plain Exception carrying a Portuguese prefix
 * and the original message text.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Dapper;
using IntegracaoB2B.Common.Models.PortalLanriZo;
using Portal.LanriZo.Models.ErpWeb;

namespace Portal.LanriZo.Repository
{
    public class LogIntegracaoRepository : ILogIntegracaoRepository
    {
        /// <summary>
        /// Shared by every method. Each one opens it when it is closed and closes it in finally, so
        /// no method leaves it open for the next call.
        /// </summary>
        private readonly IDbConnection _dbConnection;
        private readonly IConfigLanriZo _configLanriZo;

        public LogIntegracaoRepository(IDbConnection dbConnection, IConfigLanriZo configLanriZo)
        {
            _dbConnection = dbConnection;
            _configLanriZo = configLanriZo;
        }

        public void AddLogIntegracao(LogIntegracao logIntegracao)
        {
            try
            {
                var sql = new StringBuilder();
                var cols = new Dictionary<string, object>();

                sql.AppendLine("Insert into tbLogIntegracao(IdUsuario, DataIntegracao, TipoIntegracao, FlagSucesso,");
                sql.AppendLine("                           MensagemErro, DadosEntrada, IdRegistroGerado, CodOrigem)");
                sql.AppendLine("                     values(@IdUsuario, @Data, @Tipo, @Sucesso, @Mensagem,");
                sql.AppendLine("                            @Dados, @IdGerado, @CodOrigem)");

                // IdUsuario is stored as 0 for every row written here.
                cols.Add("@IdUsuario", 0);
                cols.Add("@Data", logIntegracao.DataIntegracao);
                cols.Add("@Tipo", (int)logIntegracao.TipoIntegracao);
                cols.Add("@Sucesso", logIntegracao.FlagSucesso);
                cols.Add("@Mensagem", logIntegracao.MensagemErro);
                cols.Add("@Dados", logIntegracao.DadosEntrada);
                cols.Add("@IdGerado", logIntegracao.IdRegistroGerado);
                // GetLogIntegracao only matches rows whose CodOrigem has the form code|id, so rows
                // stored in any other form are not found by that lookup.
                cols.Add("@CodOrigem", logIntegracao.CodOrigem);
                if (_dbConnection.State == ConnectionState.Closed) _dbConnection.Open();
                _dbConnection.Execute(sql.ToString(), cols);
            }
            catch (Exception ex)
            {
                if (ex.InnerException != null)
                {
                    throw new Exception("Erro ao registrar integração: " + ex.Message + " - " + ex.InnerException.Message);
                }
                else
                {
                    throw new Exception("Erro ao registrar integração: " + ex.Message);
                }
            }
            finally
            {
                _dbConnection.Close();
            }
        }

        public void UpdateLogIntegracao(LogIntegracao logIntegracao)
        {
            try
            {
                var sql = new StringBuilder();
                var cols = new Dictionary<string, object>();

                sql.AppendLine("Update tbLogIntegracao Set DataIntegracao = @Data, FlagSucesso = @Sucesso,");
                sql.AppendLine("                   MensagemErro = @Mensagem, IdRegistroGerado = @IdGerado ");
                // Only the date, success flag, error message and generated id are rewritten. The
                // type, input data, origin code and user stay as they were inserted.
                sql.AppendLine("Where IdLogIntegracao = @Id");

                cols.Add("@IdUsuario", logIntegracao.IdLogIntegracao);
                cols.Add("@Data", logIntegracao.DataIntegracao);
                cols.Add("@Sucesso", logIntegracao.FlagSucesso);
                cols.Add("@Mensagem", logIntegracao.MensagemErro);
                cols.Add("@IdGerado", logIntegracao.IdRegistroGerado);
                // @Id picks the row by IdLogIntegracao, so the object passed in must carry the key
                // of a row already inserted. With no matching row nothing changes and no error is
                // raised.
                cols.Add("@Id", logIntegracao.IdLogIntegracao);

                if (_dbConnection.State == ConnectionState.Closed) _dbConnection.Open();

                _dbConnection.Execute(sql.ToString(), cols);
            }
            catch (Exception ex)
            {
                if (ex.InnerException != null)
                {
                    throw new Exception("Erro ao atualizar integração: " + ex.Message + " - " + ex.InnerException.Message);
                }
                else
                {
                    throw new Exception("Erro ao atualizar integração: " + ex.Message);
                }
            }
            finally
            {
                _dbConnection.Close();
            }
        }

        public LogIntegracao GetLogIntegracao(int tipoIntegracao, string codOrigem, int idIntegracao)
        {
            try
            {
                var sql = new StringBuilder();
                var cols = new Dictionary<string, object>();
                // For example, codOrigem "PED" and idIntegracao 15 give "PED|15", and the match on
                // CodOrigem is exact.
                string codigoOrigem = codOrigem + "|" + idIntegracao.ToString();

                sql.AppendLine("Select * from tbLogIntegracao ");
                sql.AppendLine("Where TipoIntegracao = @TipoIntegracao");
                sql.AppendLine("  and CodOrigem = @CodOrigem");
                cols.Add("@TipoIntegracao", tipoIntegracao);
                cols.Add("@CodOrigem", codigoOrigem);

                if (_dbConnection.State == ConnectionState.Closed) _dbConnection.Open();

                // Returns null when no log matches. With several matches, the first row from the
                // database is taken, as the query has no ORDER BY.
                return _dbConnection.Query<LogIntegracao>(sql.ToString(), cols).FirstOrDefault();
            }
            catch (SqlException ex)
            {
                // A SqlException is rethrown with its message only, without the prefix the generic
                // handler adds. Since catch clauses are tried in order, it never reaches the
                // handler below.
                throw new Exception(ex.Message);
            }
            catch (Exception ex)
            {
                if (ex.InnerException != null)
                {
                    throw new Exception("Erro ao obter Log Integração: " + ex.Message + " - " + ex.InnerException.Message);
                }
                else
                {
                    throw new Exception("Erro ao obter Log Integração: " + ex.Message);
                }
            }
            finally
            {
                _dbConnection.Close();
            }
        }

        /// <summary>
        /// Finds the log that produced a given ERP record. Failed attempts are excluded, so a
        /// record is only found once an integration has succeeded for it. An order sent from the ERP
        /// keeps the platform's id in IdRegistroGerado, so among logs sharing the id the imported
        /// order's ("|" in CodOrigem) is taken.
        /// </summary>
        public LogIntegracao GetByIdPedidoGerado(int idPedidoGerado, TipoLogIntegracaoEnum tipoIntegracao)
        {
            try
            {
                var sql = new StringBuilder();
                var cols = new Dictionary<string, object>();

                sql.AppendLine("Select * from tbLogIntegracao ");
                sql.AppendLine("Where TipoIntegracao = @TipoIntegracao");
                sql.AppendLine("  and IdRegistroGerado = @IdPedidoGerado");
                sql.AppendLine("  and FlagSucesso = 1");
                cols.Add("@TipoIntegracao", (int)tipoIntegracao);
                cols.Add("@IdPedidoGerado", idPedidoGerado);

                if (_dbConnection.State == ConnectionState.Closed) _dbConnection.Open();

                // Ordering by a bool puts false before true, so descending order brings rows whose
                // CodOrigem contains "|" to the front, and a null CodOrigem counts as false. For
                // example, rows "PED" and "PED|7" yield "PED|7". OrderByDescending is stable, so
                // ties keep the database order.
                return _dbConnection.Query<LogIntegracao>(sql.ToString(), cols).OrderByDescending(l => l.CodOrigem?.Contains('|') == true).FirstOrDefault();
            }
            catch (SqlException ex)
            {
                throw new Exception(ex.Message);
            }
            catch (Exception ex)
            {
                if (ex.InnerException != null)
                {
                    throw new Exception("Erro ao obter Log Integração: " + ex.Message + " - " + ex.InnerException.Message);
                }
                else
                {
                    throw new Exception("Erro ao obter Log Integração: " + ex.Message);
                }
            }
            finally
            {
                _dbConnection.Close();
            }
        }
    }
}
