/*
 * A category record whose snake_case names match the JSON field names.
 */
namespace Portal.LanriZo.Models.LanriZo
{
    public class CategoriaDTO
    {
        public int integracao_id { get; set; }
        public int plataforma_id { get; set; }
        public string categoria_id { get; set; }
        public string nome { get; set; }
        public string departamento { get; set; }
    }
}
