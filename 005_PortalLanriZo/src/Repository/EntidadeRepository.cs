using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Dapper;
using IntegracaoB2B.Common.Models.PortalLanriZo;
using Portal.LanriZo.Models.ErpWeb;

namespace Portal.LanriZo.Repository
{
    /// <summary>
    /// Looks up business partners in tbEntidade by tax number.
    /// </summary>
    public class EntidadeRepository : IEntidadeRepository
    {
        private readonly IDbConnection _dbConnection;
        private readonly IConfigLanriZo _configLanriZo;

        public EntidadeRepository(IDbConnection dbConnection, IConfigLanriZo configLanriZo)
        {
            _dbConnection = dbConnection;
            _configLanriZo = configLanriZo;
        }

        /// <summary>
        /// Returns IdEntidade as a string, or null when no entity has this tax number. The first
        /// row is returned if several share it.
        /// </summary>
        public string GetEntidadeDtoPorCnpj(string numCnpj)
        {
            try
            {
                var sql = new StringBuilder();
                var cols = new Dictionary<string, object>();

                sql.Append("Select IdEntidade from tbEntidade where NumCNPJ = @NumCnpj");
                // Trimmed so padded input still matches. A null numCnpj throws and is rethrown
                // with the message below.
                cols.Add("@NumCnpj", numCnpj.Trim());
                cols.Add("@TipoEntidade", _configLanriZo.TipoEntidade);
                if (_dbConnection.State == ConnectionState.Closed) _dbConnection.Open();

                return _dbConnection.Query<string>(sql.ToString(), cols).FirstOrDefault();
            }
            catch (Exception e)
            {
                throw new Exception("Erro ao obter Entidade por CNPJ/CPF: " + e.Message);
            }
        }
    }
}
