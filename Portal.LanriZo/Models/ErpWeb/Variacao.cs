/*
 * A variation type with no members.
 */
namespace Portal.LanriZo.Models.ErpWeb
{
    public class Variacao
    {
    }
}
