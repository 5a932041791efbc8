using Dapper;
using FirebirdSql.Data.FirebirdClient;
using Microsoft.Extensions.Configuration;
using Portal.CommercePlus.Models.IXVINIA2003;
using Portal.CommercePlus.Repository.Ixvinia2003;

namespace Portal.CommercePlus.Repository.Ixvinia2003;

public partial class IntegracaoPedidoRepository : IIntegracaoPedidoRepository
{
}
