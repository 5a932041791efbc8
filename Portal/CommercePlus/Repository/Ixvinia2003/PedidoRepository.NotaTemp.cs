/*
 * Writes and validates NotaTemp rows through Dapper on the class's shared _dbConnection.
 * InserirNotaTemp adds a row for one site order with FlagValidado at 0; FinalizarValidacao sets
 * FlagValidado to 1 on every row of an order and platform and returns how many rows changed. Both
 * open the connection only when it is closed and leave it open afterwards. Both turn any failure
 * into a plain Exception whose message is a fixed prefix plus the original message.
 */
using Dapper;
using Portal.CommercePlus.Services;
using System.Data;
using System.Text;

namespace Portal.CommercePlus.Repository.Ixvinia2003
{
    public partial class PedidoRepository : IPedidoRepository
    {
        /// <summary>
        /// Grava a nota do pedido do site na tabela temporária de notas, ainda não validada.
        /// </summary>
        public async Task InserirNotaTemp(NotfEletService notfEletService)
        {
            try
            {
                var query = new StringBuilder();
                var parameters = new Dictionary<string, object>();

                query.AppendLine("Insert into NotaTemp(IdPedido, CodPlataforma, JsonNota, FlagValidado)");
                // FlagValidado is fixed at 0 in the SQL, so every inserted row starts unvalidated
                // whatever the service object holds.
                query.AppendLine("            values(@IdPedido, @CodPlataforma, @JsonNota, 0)");

                parameters.Add("@IdPedido", notfEletService.idpedido);
                // The platform code comes from configuration, and FinalizarValidacao filters by
                // the same value, so it only ever marks rows inserted under this platform.
                parameters.Add("@CodPlataforma", _configCommercePlus.CodigoPlataforma);
                parameters.Add("@JsonNota", notfEletService.Json);

                if (_dbConnection.State == ConnectionState.Closed)
                {
                    _dbConnection.Open();
                }

                await _dbConnection.ExecuteAsync(query.ToString(), parameters);
            }
            catch (Exception e)
            {
                // Only e.Message survives; the original exception type, inner exception and stack
                // trace are dropped.
                throw new Exception("Erro ao gravar Nota Temporária: " + e.Message);
            }
        }

        /// <summary>
        /// Marca como validadas as notas temporárias do pedido e devolve quantas foram marcadas.
        /// </summary>
        public async Task<int> FinalizarValidacao(int idPedido)
        {
            try
            {
                var query = new StringBuilder();
                var parameters = new Dictionary<string, object>();

                query.AppendLine("Update NotaTemp Set FlagValidado = 1 ");
                query.AppendLine("where IdPedido = @IdPedido");
                query.AppendLine("  and CodPlataforma = @CodPlataforma");

                parameters.Add("@IdPedido", idPedido.ToString());
                parameters.Add("@CodPlataforma", _configCommercePlus.CodigoPlataforma);

                if (_dbConnection.State == ConnectionState.Closed)
                {
                    _dbConnection.Open();
                }

                // ExecuteAsync yields the affected row count. 0 means no NotaTemp row matched this
                // order and platform, and if an order was inserted twice, both rows are marked and
                // 2 comes back.
                return await _dbConnection.ExecuteAsync(query.ToString(), parameters);
            }
            catch (Exception e)
            {
                throw new Exception("Erro ao finalizar validação da Nota: " + e.Message);
            }
        }
    }
}
