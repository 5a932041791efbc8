/*
 * Minimal entity data for the VelmeNix link.
 */
namespace Portal.VelmeNix.Models.Ixvinia2003
{
    public class Entidade
    {
        public string Codigo { get; set; }
        public string RazaoSocial { get; set; }
        /// <summary>
        /// A nullable char, so an unset person type is null rather than a default character.
        /// </summary>
        public char? TipoPessoa { get; set; }
        public long? NumCnpj { get; set; }
    }
}
