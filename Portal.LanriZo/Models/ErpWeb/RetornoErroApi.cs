/*
 * Holds the Message text of an API error reply.
 */
namespace Portal.LanriZo.Models.ErpWeb
{
    public class RetornoErroApi
    {
        public string Message { get; set; }
    }
}
