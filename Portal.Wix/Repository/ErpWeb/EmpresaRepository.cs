/*
 * Loads one company by id from tbEmpresa, joined with fwEmpresa, and maps it into an Empresa, or
 * returns null when no row matches. GetEmpresa opens the shared connection if it is closed, runs a
 * parameterized Dapper query and hands the rows to GetDados. On any failure it saves an
 * unsuccessful integration log through RegistrarLog, then throws a new Exception carrying that
 * log's message.
 */
using IntegracaoB2B.Common.Helpers;
using IntegracaoB2B.Common.Models.PortalWix;
using Portal.Wix.Models.ErpWeb;
using System.Data;
using System.Text;
using Dapper;

namespace Portal.Wix.Repository.ErpWeb;

public class EmpresaRepository : IEmpresaRepository
{
    private readonly IDbConnection _dbConnection;
    private readonly IConfigWix _configWix;
    private readonly ICli_LogIntegracaoWixRepository _logIntegracaoRepository;

    public EmpresaRepository(IDbConnection dbConnection, IConfigWix configWix, ICli_LogIntegracaoWixRepository logIntegracaoRepository) {
        _dbConnection=dbConnection;
        _configWix=configWix;
        _logIntegracaoRepository=logIntegracaoRepository;
    }
    public Empresa GetEmpresa(int id) {
        try {
            // Only a Closed connection is opened. It is not closed here, so it stays open for
            // whatever else shares it.
            if(_dbConnection.State==ConnectionState.Closed) {
                _dbConnection.Open();
            }
            var str = new StringBuilder();
            var parametros = new Dictionary<string, object> {
                { "@Id",id }
            };

            str.AppendLine("Select Emp.IdEmpresa, Emp.Nome, Emp.IdEmpresaEstoque,");
            str.AppendLine(" fwEmp.ChaveIdentificacao ");
            str.AppendLine("from tbEmpresa Emp ");
            // The left join keeps companies that have no fwEmpresa row; their ChaveIdentificacao
            // then comes back null.
            str.AppendLine("left join fwEmpresa fwEmp on fwEmp.IdEmpresa = Emp.IdEmpresa ");
            str.AppendLine("where Emp.IdEmpresa = @Id");

            var dynEmpresa = _dbConnection.Query<dynamic>(str.ToString(),parametros);
            return GetDados(dynEmpresa);
        } catch(Exception ex) {
            var log = new Cli_LogIntegracaoWix() {
                FlagSucesso=false,
                MensagemErro="Erro ao obter dados da Empresa: "+ex.Message,
                XmlDadosEntrada=String.Empty,
                JsonDadosEntrada=String.Empty,
                IdRegistroGerado=0,
                IdOrigem=String.Empty
            };

            RegistrarLog(log);
            // The new exception carries only the prefixed text, not the original exception or its
            // stack trace.
            throw new Exception(log.MensagemErro);
        }
    }

    private static Empresa GetDados(dynamic dynEmpresa) {
        // Count is resolved at runtime through dynamic. Zero rows yields null, and when several
        // rows come back only the first is mapped.
        if(dynEmpresa==null||dynEmpresa?.Count==0) {
            return null;
        }
        var dados = dynEmpresa[0];
        return new Empresa {
            IdEmpresa=DynamicUtil.ToInt(dados?.IdEmpresa),
            Nome=DynamicUtil.ToString(dados?.Nome),
            ChaveIdentificacao=DynamicUtil.ToString(dados?.ChaveIdentificacao),
            IdEmpresaEstoque=DynamicUtil.ToInt(dados?.IdEmpresaEstoque)
        };
    }
    private void RegistrarLog(Cli_LogIntegracaoWix log) {
        // Local time is stamped and the type is set to Empresa here, so callers only fill in the
        // error details.
        log.DataLog=DateTime.Now;
        log.TipoIntegracao=TipoIntegracaoEnum.Empresa;
        _logIntegracaoRepository.SalvarLog(log);
    }
}
