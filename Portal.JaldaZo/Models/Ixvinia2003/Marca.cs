/*
 * A brand record whose code, description and IdSite are all strings.
 */
namespace Portal.JaldaZo.Models.Ixvinia2003
{
    public class Marca
    {
        public string Codigo { get; set; }
        public string Descricao { get; set; }
        public string IdSite { get; set; }
    }
}
