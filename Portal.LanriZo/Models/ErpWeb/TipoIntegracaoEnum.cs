/*
 * Kinds of LanriZo log entry, numbered from Produto 0 to Entidade 3.
 */
namespace Portal.LanriZo.Models.ErpWeb
{
    public enum TipoIntegracaoEnum
    {
        Produto,
        Estoque,
        Pedido,
        Entidade
    }
}
