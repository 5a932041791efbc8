/*
 * A group record with an int code, a name and an int IdSite.
 */
namespace Portal.JaldaZo.Models.Ixvinia2003
{
    public class Grupo
    {
        public int Codigo { get; set; }
        public string Nome { get; set; }
        /// <summary>
        /// int here, while Marca.IdSite is a string.
        /// </summary>
        public int IdSite { get; set; }
    }
}
