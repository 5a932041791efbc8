/*
 * Reads and writes customer records in tbEntidade and reads two related settings, all through
 * Dapper over the injected connection. Incluir and Alterar both take their bound values from
 * SetarParametros, so a change to a parameter name there must match both SQL texts. Lookups by
 * CNPJ/CPF only see rows with IdTipoEntidade 'C', which is also the type that Incluir writes.
 * GetObterProximoCodigo advances and reads a per-type sequence through a stored procedure.
 * GetTipoContribuintePadrao reads a per-company default from ftConfiguracao.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dapper;
using IntegracaoB2B.Common.Models.PortalTrayEcommerce;
using Portal.TrayEcommerce.Models.ErpWeb;

namespace Portal.TrayEcommerce.Repository.ErpWeb
{
    public class EntidadeRepository : IEntidadeRepository
    {
        private readonly IDbConnection _dbConnection;
        private readonly IConfigTrayEcommerce _configTrayEcommerce;

        public EntidadeRepository(IDbConnection dbConnection, IConfigTrayEcommerce configTrayEcommerce)
        {
            _dbConnection = dbConnection;
            _configTrayEcommerce = configTrayEcommerce;
        }

        /// <summary>
        /// Overwrites every listed column of the row whose IdEntidade matches, including
        /// DataCadastro, with the entity's values. Returns false when no row has that id, and true
        /// when at least one row was updated.
        /// </summary>
        public bool Alterar(Entidade entidade)
        {
            try
            {
                var sql = new System.Text.StringBuilder();
                var parameters = SetarParametros(entidade);

                sql.AppendLine($"Update tbEntidade Set IdTipoContribuinte = @TipoContribuinte, RazaoSocial = @RazSoc,   ");
                sql.AppendLine($"        NomeFantasia = @NomeFantasia, TipoPessoa = @TipoPessoa, NumCNPJ = @NumCnpj, ");
                sql.AppendLine($"           NumInscricaoEstadual = @NumInscEst, NumInscricaoMunicipal = @NumInscMun, ");
                sql.AppendLine($"        DataFundacao = @DataFund, DataCadastro = @DataCad, Logradouro = @Logradouro,");
                sql.AppendLine($"               Numero = @Numero, Complemento = @Compl, Bairro = @Bairro, CEP = @CEP,");
                sql.AppendLine($"          IdCidade = @CodCidade, TelefoneCom1 = @FoneCom1, TelefoneCom2 = @FoneCom2,");
                sql.AppendLine($"                     TelefoneRes = @FoneRes, TelefoneCel = @Celular, Email = @Email,");
                sql.AppendLine($" LogradouroCob = @LogradouroCob, NumeroCob = @NumeroCob, ComplementoCob = @ComplCob,");
                sql.AppendLine($"              BairroCob = @BairroCob, CEPCob = @CepCob, IdCidadeCob = @CodCidadeCob,");
                sql.AppendLine($" TelefoneCob = @FoneCob ");
                sql.AppendLine($"where IdEntidade = @IdEntidade");

                if (_dbConnection.State == ConnectionState.Closed) _dbConnection.Open();

                return _dbConnection.Execute(sql.ToString(), parameters) > 0;
            }
            catch (Exception ex)
            {
                throw new Exception("Erro ao alterar Entidade: " + ex.Message);
            }
        }

        /// <summary>
        /// The alias exposes IdTipoContribuinte under the name TipoContribuinte, so Dapper can fill
        /// the entity property of that name. The other columns come through Select * under their
        /// own names. Returns null when no customer has the trimmed document number.
        /// </summary>
        public Entidade GetEntidadePorCnpj(string numCnpj)
        {
            try
            {
                string sql = $@"Select *, IdTipoContribuinte as TipoContribuinte from tbEntidade where NumCNPJ = @NumCnpj and IdTipoEntidade = 'C'";
                var parameters = new Dictionary<string, object>()
                {
                    {"@NumCnpj", numCnpj.Trim()}
                };


                if (_dbConnection.State == ConnectionState.Closed) _dbConnection.Open();

                return _dbConnection.Query<Entidade>(sql, parameters).FirstOrDefault();
            }
            catch (Exception ex)
            {
                throw new Exception("Erro ao obter Entidade por CNPJ/CPF: " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the customer's IdEntidade as a string, or null when no 'C' row has that number.
        /// A null numCnpj throws on Trim and is rethrown wrapped.
        /// </summary>
        public string GetEntidadeIntegracaoDtoPorCnpj(string numCnpj)
        {
            try
            {
                string sql = $@"Select IdEntidade from tbEntidade where NumCNPJ = @NumCnpj and IdTipoEntidade = 'C'";
                var parameters = new Dictionary<string, object>()
                {
                    {"@NumCnpj", numCnpj.Trim()}
                };

                if (_dbConnection.State == ConnectionState.Closed) _dbConnection.Open();

                return _dbConnection.Query<string>(sql, parameters).FirstOrDefault();
            }
            catch (Exception ex)
            {
                throw new Exception("Erro ao obter Entidade DTO por CNPJ/CPF: " + ex.Message);
            }
        }

        /// <summary>
        /// Inserts a new customer with IdTipoEntidade fixed to 'C'. IdEntidade is taken from the
        /// entity as given, so the caller must set a value that is not yet used before calling.
        /// Unlike the other methods, it does not open the connection itself.
        /// </summary>
        public bool Incluir(Entidade entidade)
        {
            try
            {
                var sql = new System.Text.StringBuilder();
                var parameters = SetarParametros(entidade);

                sql.AppendLine($"Insert into tbEntidade(IdEntidade, IdTipoContribuinte, IdTipoEntidade, RazaoSocial,  ");
                sql.AppendLine($"    NomeFantasia, TipoPessoa, NumCNPJ, NumInscricaoEstadual, NumInscricaoMunicipal,  ");
                sql.AppendLine($" DataFundacao, DataCadastro, Logradouro, Numero, Complemento, Bairro, CEP, IdCidade, ");
                sql.AppendLine($"         TelefoneCom1, TelefoneCom2, TelefoneRes, TelefoneCel, Email, LogradouroCob, ");
                sql.AppendLine($" NumeroCob, ComplementoCob, BairroCob,  CEPCob, IdCidadeCob, TelefoneCob)");
                sql.AppendLine($"    values(@IdEntidade, @TipoContribuinte, 'C', @RazSoc, @NomeFantasia, @TipoPessoa, ");
                sql.AppendLine($"      @NumCnpj, @NumInscEst, @NumInscMun, @DataFund, @DataCad, @Logradouro, @Numero, ");
                sql.AppendLine($" @Compl, @Bairro, @CEP, @CodCidade, @FoneCom1, @FoneCom2, @FoneRes, @Celular, @Email,");
                sql.AppendLine($" @LogradouroCob, @NumeroCob, @ComplCob, @BairroCob, @CepCob, @CodCidadeCob, @FoneCob)");

                return _dbConnection.Execute(sql.ToString(), parameters) > 0;
            }
            catch (Exception ex)
            {
                throw new Exception("Erro ao incluir Entidade: " + ex.Message);
            }
        }

        /// <summary>
        /// Returns 0 in three cases: the column is NULL (IsNull), no ftConfiguracao row exists for
        /// the company (FirstOrDefault), or any error occurs (the catch). A caller therefore cannot
        /// tell a configured value of 0 from a failure.
        /// </summary>
        public int GetTipoContribuintePadrao()
        {
            try
            {
                var sql = "Select IsNull(IdTipoContribuintePadrao, 0) as TipoContribuinte from ftConfiguracao where IdEmpresa = @Empresa";
                var parameters = new Dictionary<string, object>()
                {
                    {"@Empresa", _configTrayEcommerce.IdEmpresa }
                };

                if (_dbConnection.State == ConnectionState.Closed) _dbConnection.Open();

                return _dbConnection.Query<int>(sql, parameters).FirstOrDefault();
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Returns 0 when no tbTipoEntidade row matches; an error is rethrown wrapped, as in the
        /// other methods.
        /// </summary>
        public int GetObterProximoCodigo(string tipoEntidade)
        {
            try
            {
                var sql = new System.Text.StringBuilder();
                var parameters = new Dictionary<string, object>()
                {
                    {"@idTipoEntidade", tipoEntidade }
                };

                if (_dbConnection.State == ConnectionState.Closed) _dbConnection.Open();


                // Both statements go to the server as one batch. The procedure runs first, then
                // the Select reads SequenciaAtual for the same type as the procedure left it, and
                // that value is what FirstOrDefault returns.
                sql.AppendLine($"exec ProximaEntidade @idTipoEntidade");
                sql.AppendLine($"Select SequenciaAtual from tbTipoEntidade where idTipoEntidade = @idTipoEntidade");

                return _dbConnection.Query<int>(sql.ToString(), parameters).FirstOrDefault();
            }
            catch (Exception ex)
            {
                throw new Exception("Erro ao obter próximo código de Entidade: " + ex.Message);
            }
        }

        /// <summary>
        /// Builds the shared parameter map used by both Incluir and Alterar. Most text fields are
        /// trimmed, so any null string property throws NullReferenceException here. That exception
        /// surfaces through the caller's catch as "Erro ao incluir" or "Erro ao alterar". NumCNPJ,
        /// CEP, the dates and the ids are passed through untouched.
        /// </summary>
        private Dictionary<string, object> SetarParametros(Entidade entidade)
        {
            return new Dictionary<string, object>()
            {
                {"@IdEntidade",  entidade.IdEntidade},
                {"@TipoContribuinte", entidade.TipoContribuinte},
                {"@RazSoc", entidade.RazaoSocial.Trim()},
                {"@NomeFantasia", entidade.NomeFantasia.Trim()},
                {"@TipoPessoa", entidade.TipoPessoa.Trim()},
                {"@NumCNPJ", entidade.NumCNPJ},
                {"@NumInscEst", entidade.NumInscricaoEstadual.Trim()},
                {"@NumInscMun", entidade.NumInscricaoMunicipal.Trim()},
                {"@DataFund", entidade.DataFundacao},
                {"@DataCad", entidade.DataCadastro},
                {"@Logradouro", entidade.Logradouro.Trim()},
                {"@Numero", entidade.Numero.Trim()},
                {"@Compl", entidade.Complemento.Trim()},
                {"@Bairro", entidade.Bairro.Trim()},
                {"@CEP", entidade.CEP},
                {"@CodCidade", entidade.IdCidade},
                {"@FoneCom1", entidade.TelefoneCom1.Trim()},
                {"@FoneCom2", entidade.TelefoneCom2.Trim()},
                {"@FoneRes", entidade.TelefoneRes.Trim()},
                {"@Celular", entidade.TelefoneCel.Trim()},
                {"@Email", entidade.Email.Trim()},
                {"@LogradouroCob", entidade.LogradouroCob.Trim()},
                {"@NumeroCob", entidade.NumeroCob.Trim()},
                {"@ComplCob", entidade.ComplementoCob.Trim()},
                {"@BairroCob", entidade.BairroCob.Trim()},
                {"@CepCob", entidade.CEPCob.Trim()},
                {"@CodCidadeCob", entidade.IdCidadeCob},
                {"@FoneCob", entidade.TelefoneCob.Trim()}
            };
        }
    }
}
