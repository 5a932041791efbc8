/*
 * Kinds of Wix integration recorded in the log.
 */
namespace Portal.Wix.Models.ErpWeb
{
    public enum TipoIntegracaoEnum
    {
        Empresa,
        Produto
    }
}
