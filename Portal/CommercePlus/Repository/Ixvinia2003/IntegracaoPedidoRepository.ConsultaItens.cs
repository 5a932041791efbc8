/*
 * Loads the item rows of one integrated order by record id through the class's shared Dapper
 * connection, passing the untyped rows to a mapper.
 */
using Dapper;
using Portal.CommercePlus.Models.IXVINIA2003;
using System.Data;
using System.Text;

namespace Portal.CommercePlus.Repository.Ixvinia2003;
public partial class IntegracaoPedidoRepository : IIntegracaoPedidoRepository
{
    #region Métodos Privados
    private List<IntegracaoPedidoItem> GetLayoutItensPedido(int idRegistro)
    {
        try
        {
            StringBuilder strsql = new();
            Dictionary<string, object> dic = new();

            strsql.AppendLine("Select * from IntegracaoPedidoItem ");
            strsql.AppendLine("where IdRegistroPedido = @idRegistroPed");

            dic.Add("@idRegistroPed", idRegistro);

            // Reuses the shared connection if it is already open.
            if (_dbConnection.State == ConnectionState.Closed)
                _dbConnection.Open();

            // Rows arrive untyped; ObterIntegracaoPedidoItem builds the items.
            var listaRetorno = _dbConnection.Query<object>(strsql.ToString(), dic);

            return ObterIntegracaoPedidoItem(listaRetorno);
        }
        catch (Exception ex)
        {
            // Failures come back out as a plain Exception holding only the message.
            throw new Exception(ex.Message);
        }
    }
    #endregion
}
