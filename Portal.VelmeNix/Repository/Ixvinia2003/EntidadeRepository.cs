/*
 * Looks up one row of the Entidades table, by its numeric CNPJ/CPF or by its code, and turns it
 * into an Entidade. Both public lookups select the same four columns, bind the search value as a
 * Dapper parameter, open the shared connection only if it is closed, and hand the first row to the
 * private mapper. No match gives null, and any failure is rethrown as a new Exception whose
 * message names the searched value.
 */
using Dapper;
using IntegracaoB2B.Common.Helpers;
using IntegracaoB2B.Common.Models.PortalVelmeNix;
using Portal.VelmeNix.Models.Ixvinia2003;
using System.Data;

namespace Portal.VelmeNix.Repository.Ixvinia2003;

public class EntidadeRepository : IEntidadeRepository
{
    private readonly IDbConnection _dbConnection;
    private readonly IConfigVelmeNix _configVelmeNix;

    public EntidadeRepository(IDbConnection dbConnection, IConfigVelmeNix configVelmeNix)
    {
        _dbConnection = dbConnection;
        _configVelmeNix = configVelmeNix;
    }

    public Entidade GetEntidadeByCnpj(long numCnpjCpf)
    {
        try
        {
            var sqlquery = new System.Text.StringBuilder();
            var parameters = new Dictionary<string, object>();

            sqlquery.AppendLine("Select Codigo, RazaoSocial, TipoPessoa, NumCnpj");
            sqlquery.AppendLine("  from Entidades ");
            sqlquery.AppendLine(" where NumCnpj = @NumCnpj");
            parameters.Add("@NumCnpj", numCnpjCpf);

            // Only a Closed connection is opened here; a connection in any other state is used as
            // it is.
            if (_dbConnection.State == ConnectionState.Closed)
                _dbConnection.Open();

            // With buffered set to true, Dapper reads every row into a list, so Count and index 0
            // work. If several rows share the CNPJ, only the first is mapped.
            dynamic dynEntidade = _dbConnection.Query<dynamic>(sqlquery.ToString(), parameters, null, true);
            if (dynEntidade != null && dynEntidade.Count > 0)
            {
                return GetDadosEntidade(dynEntidade[0]);
            }
            else return null;
        }
        catch (Exception erro)
        {
            // The message keeps the original error text, prefixed with the CNPJ/CPF that was
            // searched.
            throw new Exception($"Erro ao obter Entidade pelo CNPJ/CPF {numCnpjCpf}: {erro.Message}");
        }
    }

    public Entidade GetEntidadeByCodigo(string codigo)
    {
        try
        {
            var sqlquery = new System.Text.StringBuilder();
            var parameters = new Dictionary<string, object>();

            sqlquery.AppendLine("Select Codigo, RazaoSocial, TipoPessoa, NumCnpj");
            sqlquery.AppendLine("  from Entidades ");
            sqlquery.AppendLine(" where Codigo = @Codigo");
            parameters.Add("@Codigo", codigo);

            if (_dbConnection.State == ConnectionState.Closed)
                _dbConnection.Open();

            dynamic dynEntidade = _dbConnection.Query(sqlquery.ToString(), parameters, null, true);
            if (dynEntidade != null && dynEntidade.Count > 0)
            {
                return GetDadosEntidade(dynEntidade?[0]);
            }
            else return null;
        }
        catch (Exception erro)
        {
            throw new Exception($"Erro ao obter Entidade pelo código {codigo}: {erro.Message}");
        }
    }

    /// <summary>
    /// Each column is converted through DynamicUtil, and TipoPessoa becomes a single char. A null
    /// row yields null.
    /// </summary>
    private Entidade GetDadosEntidade(dynamic dynEntidade)
    {
        if (dynEntidade == null) return null;

        var entidade = new Entidade
        {
            Codigo = DynamicUtil.ToString(dynEntidade.Codigo),
            RazaoSocial = DynamicUtil.ToString(dynEntidade.RazaoSocial),
            TipoPessoa = DynamicUtil.ToChar(dynEntidade.TipoPessoa),
            NumCnpj = DynamicUtil.ToLong(dynEntidade.NumCnpj)
        };

        return entidade;
    }

}
