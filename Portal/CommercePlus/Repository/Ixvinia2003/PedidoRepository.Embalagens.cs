/*
 * Sums an order's stock movements, joined to product data, into one row of total quantity,
 * weights, dimensions and volume, then inserts that row as the order's packaging record with
 * species 'VOLUME'. The method uses the class's shared _dbConnection and _configCommercePlus. It
 * runs the aggregate query first and builds the insert only from its single result row. Any
 * failure is rethrown as a plain Exception carrying only the original message.
 */
using Dapper;
using IntegracaoB2B.Common.Helpers;
using IntegracaoB2B.Common.Models.PortalCommercePlus;
using Portal.CommercePlus.Models;
using Portal.CommercePlus.Models.IXVINIA2003;
using System.Data;
using System.Text;

namespace Portal.CommercePlus.Repository.Ixvinia2003;

public partial class PedidoRepository : IPedidoRepository
{
    public void PostLayoutEmbalagens(Pedido pedido)
    {
        var sql = new StringBuilder();
        var param = new Dictionary<string, object>();
        // Firebird gets no table hint, while other databases read with nolock so the sums don't
        // wait on row locks.
        var strNoLock = _configCommercePlus.TipoBancoDados == IConfigCommercePlus.EnumTipoBancoDados.Firebird ? "" : "with(nolock)";

        try
        {
            sql.AppendLine("Select ");
            // Quantity is counted in sale packages: 24 units with EmbVenda 6 give 4. When EmbVenda
            // is zero, negative or null, the units count directly, so there is no division by
            // zero.
            sql.AppendLine("   Coalesce(Sum(Case When Pro.EmbVenda > 0 then MV.QuantAtendida / Pro.EmbVenda");
            sql.AppendLine("                            else MV.QuantAtendida end), 0) as SomaQuantidade,");
            sql.AppendLine("   Sum(MV.QuantAtendida * Pro.PesoBruto) as SomaPesoBruto,");
            sql.AppendLine("   Sum(MV.QuantAtendida * Pro.PesoLiquido) as SomaPesoLiquido,");
            sql.AppendLine("   Sum(MV.QuantAtendida * Pro.Comprimento) as SomaComprimento,");
            sql.AppendLine("   Sum(MV.QuantAtendida * Pro.Largura) as SomaLargura,");
            sql.AppendLine("   Sum(MV.QuantAtendida * Pro.Altura) as SomaAltura,");
            // Each line adds quantity times length times width times height, so 2 units of 10 x 5
            // x 4 add 400.
            sql.AppendLine("   Sum(MV.QuantAtendida * Pro.Comprimento * Pro.Largura * Pro.Altura) as SomaVolume ");
            sql.AppendLine($"from MovEstoque MV {strNoLock} ");
            // The left join keeps movements whose product is missing. Their null product columns
            // add nothing to the weight and dimension sums, but they still count as units in the
            // quantity.
            sql.AppendLine($"left join Produtos Pro {strNoLock} on Pro.Codigo = MV.CodProduto ");
            sql.AppendLine("where MV.Empresa = @Empresa");
            sql.AppendLine("  and MV.CodPedido = @Pedido");
            sql.AppendLine("  and MV.CodProduto <> 8888888");
            param.Add("@Empresa", pedido.Empresa);
            param.Add("@Pedido", pedido.CodPedido);

            // The connection is opened only when closed and is left open afterwards for the
            // class's other methods.
            if (_dbConnection.State == ConnectionState.Closed)
                _dbConnection.Open();

            dynamic dados = _dbConnection.QueryAsync<dynamic>(sql.ToString(), param).Result;
            // Firebird returns the aliases in upper case, so each sum is also read under that name.
            // An aggregate with no GROUP BY returns one row even for an order with no movements,
            // so the insert still runs.
            if (dados != null && dados?.Count > 0)
            {
                var SomaQuantidade = DynamicUtil.ToDecimal(dados[0].SomaQuantidade ?? dados[0].SOMAQUANTIDADE, true);
                var SomaPesoBruto = DynamicUtil.ToDecimal(dados[0].SomaPesoBruto ?? dados[0].SOMAPESOBRUTO, true);
                var SomaPesoLiquido = DynamicUtil.ToDecimal(dados[0].SomaPesoLiquido ?? dados[0].SOMAPESOLIQUIDO, true);
                var SomaComprimento = DynamicUtil.ToDecimal(dados[0].SomaComprimento ?? dados[0].SOMACOMPRIMENTO, true);
                var SomaLargura = DynamicUtil.ToDecimal(dados[0].SomaLargura ?? dados[0].SOMALARGURA, true);
                var SomaAltura = DynamicUtil.ToDecimal(dados[0].SomaAltura ?? dados[0].SOMAALTURA, true);
                var SomaVolume = DynamicUtil.ToDecimal(dados[0].SomaVolume ?? dados[0].SOMAVOLUME, true);

                //Limpa as variáveis
                sql.Clear();
                // The parameters are cleared because Dictionary.Add throws on a key that is
                // already present, and @Empresa and @Pedido are added again below.
                param.Clear();

                sql.AppendLine("Insert into EmbalagemPedido(Empresa, CodPedido, NumSequencia, Quantidade, Especie,");
                sql.AppendLine("                 Marca, Numero, PesoBruto, PesoLiquido, TipoControle, CodControle,");
                sql.AppendLine("         StatusTransacao, TransacaoEmpresas, Comprimento, Altura, Largura, Volume)");
                // NumSequencia is always 1 and Marca, Numero and TransacaoEmpresas are empty
                // strings. Nothing here checks for an existing packaging row for the order.
                sql.AppendLine("           values(@Empresa, @Pedido, 1, @Quantidade, 'VOLUME', '', '', @PesoBruto,");
                sql.AppendLine(" @PesoLiquido, 0, 0, 0, '', @Comprimento, @Altura, @Largura, @Volume)");
                param.Add("@Empresa", pedido.Empresa);
                param.Add("@Pedido", pedido.CodPedido);
                param.Add("@Quantidade", SomaQuantidade);
                param.Add("@PesoBruto", SomaPesoBruto);
                param.Add("@PesoLiquido", SomaPesoLiquido);
                param.Add("@Comprimento", SomaComprimento);
                param.Add("@Altura", SomaAltura);
                param.Add("@Largura", SomaLargura);
                param.Add("@Volume", SomaVolume);

                _dbConnection.Execute(sql.ToString(), param);
            }
        }
        catch (Exception error)
        {
            // Only the message is kept, so the original exception type and stack trace are lost.
            throw new Exception("Erro ao gerar embalagens: " + error.Message);
        }
    }
}
