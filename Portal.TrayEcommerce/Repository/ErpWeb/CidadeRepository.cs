/*
 * Reads and inserts city rows in tbCidade through Dapper over the injected IDbConnection, which
 * each method opens first if it is closed. A city can be found by numeric id or by cleaned name
 * plus state code. Each lookup returns null when nothing matches. Every failure is rethrown as a
 * plain Exception that carries only the original message, not the inner exception.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dapper;
using Portal.TrayEcommerce.Models.ErpWeb;

namespace Portal.TrayEcommerce.Repository.ErpWeb
{
    public class CidadeRepository : ICidadeRepository
    {
        private readonly IDbConnection _dbConnection;
        private readonly IIntegracaoTrayRepository _integracaoTrayRepository;

        public CidadeRepository(IDbConnection dbConnection, IIntegracaoTrayRepository integracaoTrayRepository)
        {
            _dbConnection = dbConnection;
            _integracaoTrayRepository = integracaoTrayRepository;
        }

        /// <summary>
        /// Inserts one city using the IdCidade it is given and returns true when at least one row
        /// was affected. Nome and IdEstado are trimmed before binding, so a null in either throws
        /// inside the try and comes back as "Erro ao criar Cidade".
        /// </summary>
        public bool CriarCidade(Cidade cidade)
        {
            try
            {
                if (_dbConnection.State == ConnectionState.Closed) _dbConnection.Open();

                var sql = new System.Text.StringBuilder();
                var parameters = new Dictionary<string, object>();

                sql.AppendLine($"Insert into tbCidade(IdCidade, Nome, IdEstado)");
                sql.AppendLine($"           values(@IdCidade, @Nome, @IdEstado)");
                parameters.Add("@IdCidade", cidade.IdCidade);
                parameters.Add("@Nome", cidade.Nome.Trim());
                parameters.Add("@IdEstado", cidade.IdEstado.Trim());

                return _dbConnection.Execute(sql.ToString(), parameters) > 0;
            }
            catch (Exception ex)
            {
                throw new Exception("Erro ao criar Cidade: " + ex.Message);
            }
        }

        public Cidade GetLayoutCidadePorId(int idCidade)
        {
            try
            {
                if (_dbConnection.State == ConnectionState.Closed) _dbConnection.Open();

                // The id is an int, so the interpolated text holds only digits; this is the only
                // query in the file built without a bound parameter.
                string sql = $@"Select IdCidade, Nome, IdEstado from tbCidade where IdCidade = {idCidade}";

                // FirstOrDefault yields null for an unknown id, so callers must check the result
                // before using it.
                return _dbConnection.Query<Cidade>(sql).FirstOrDefault();
            }
            catch (Exception ex)
            {
                throw new Exception("Erro ao obter Cidade por Id: " + ex.Message);
            }
        }

        public Cidade GetLayoutCidadePorNomeUF(string nome, string codEstado)
        {
            try
            {
                // The name is passed through RemoveCaracteresEspeciais before comparing, so a
                // match depends on the stored Nome already being in that cleaned form.
                nome = Helpers.Utils.RemoveCaracteresEspeciais(nome);

                if (_dbConnection.State == ConnectionState.Closed) _dbConnection.Open();

                var sql = new System.Text.StringBuilder();
                var parameters = new Dictionary<string, object>()
                {
                    {"@Nome", nome.Trim()},
                    {"@IdEstado", codEstado ?? string.Empty}
                };
                sql.AppendLine($"Select IdCidade, Nome, IdEstado ");
                sql.AppendLine($"from tbCidade ");
                sql.AppendLine($"where Nome = @Nome ");
                sql.AppendLine($"  and IdEstado = @IdEstado");

                return _dbConnection.Query<Cidade>(sql.ToString(), parameters).FirstOrDefault();
            }
            catch (Exception ex)
            {
                throw new Exception("Erro ao obter Cidade por Nome e Estado: " + ex.Message);
            }
        }
    }
}
