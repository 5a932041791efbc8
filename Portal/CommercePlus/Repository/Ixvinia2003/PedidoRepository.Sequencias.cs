/*
 * Fetches the next order number and the next stock-movement number from database-side sequence
 * routines, writing Firebird syntax or T-SQL batch syntax depending on the configured database
 * type. Both methods open the shared connection if it is closed, block on Dapper's QueryAsync to
 * run the query synchronously, and return 1 when no row comes back.
 */
using Dapper;
using IntegracaoB2B.Common.Helpers;
using IntegracaoB2B.Common.Models.PortalCommercePlus;
using System.Data;
using System.Linq;
using System.Text;

namespace Portal.CommercePlus.Repository.Ixvinia2003
{
    public partial class PedidoRepository : IPedidoRepository
    {
        private int GetProximaSequencia()
        {
            var s = new StringBuilder();

            // Firebird selects from ProximaSequencia as a selectable procedure, while the other
            // branch runs it with exec and reads its return value into @Seq.
            if (_configCommercePlus.TipoBancoDados == IConfigCommercePlus.EnumTipoBancoDados.Firebird)
            {
                s.AppendLine("Select SequenciaGerada as SEQ ");
                s.AppendLine($"from ProximaSequencia('PEDIDOS', {_configCommercePlus.IdEmpresa}, 1)");
            }
            else
            {
                s.AppendLine("Declare @Seq int ");
                s.AppendLine($"exec @Seq = ProximaSequencia 'Pedidos', {_configCommercePlus.IdEmpresa}, 1");
                s.AppendLine("Select @Seq SEQ");
            }

            if (_dbConnection.State == ConnectionState.Closed)
                _dbConnection.Open();

            dynamic linhas = _dbConnection.QueryAsync(s.ToString(), null).Result;

            // An empty or null result yields 1; otherwise the first row's SEQ column is converted
            // with DynamicUtil.ToInt.
            return linhas == null || linhas?.Count == 0 ? 1 : DynamicUtil.ToInt(linhas?[0].SEQ);
        }

        private int GetProximaSequenciaMovEstoque()
        {
            var s = new StringBuilder();

            if (_dbConnection.State == ConnectionState.Closed)
                _dbConnection.Open();

            if (_configCommercePlus.TipoBancoDados == IConfigCommercePlus.EnumTipoBancoDados.Firebird)
            {
                int empEstoque = _configCommercePlus.IdEmpresa;

                s.AppendLine("Select EmpresaEstoque ");
                s.AppendLine("from Empresas ");
                s.AppendLine($"Where Codigo = {_configCommercePlus.IdEmpresa}");

                var empresa = _dbConnection.QueryAsync(s.ToString(), null).Result.FirstOrDefault();

                // If the company row is missing, the configured company id itself serves as the
                // stock company. The uppercase column name matches how Firebird returns unquoted
                // identifiers.
                empEstoque = empresa != null ? DynamicUtil.ToInt(empresa.EMPRESAESTOQUE) : empEstoque;

                // Clearing the builder ensures only the increment query runs next.
                s.Clear();
                s.AppendLine($"Select NumLancamentoGerado as SEQ from IncrementaMovEstoque({empEstoque})");
            }
            else
            {
                s.AppendLine("Declare @seq int ");
                s.AppendLine("Declare @EmpresaEstoque int ");
                // Here the stock company is looked up inside the same batch; a missing row leaves
                // @EmpresaEstoque NULL, with no fallback to the company id.
                s.AppendLine($"Set @EmpresaEstoque = (Select EmpresaEstoque From Empresas where Codigo = {_configCommercePlus.IdEmpresa}) ");
                s.AppendLine("exec @seq = IncrementaMovEstoque @EmpresaEstoque ");
                s.AppendLine("Select @seq SEQ ");
            }

            var linha = _dbConnection.QueryAsync(s.ToString(), null).Result.FirstOrDefault();
            return linha != null ? DynamicUtil.ToInt(linha.SEQ) : 1;
        }
    }
}
