/*
 * An integration record, also using snake_case JSON names.
 */
namespace Portal.LanriZo.Models.LanriZo
{
    public class IntegracaoDTO
    {
        public int integracao_id { get; set; }
        public string descricao_plataforma { get; set; }
        public int plataforma_id { get; set; }
        public string plataforma { get; set; }
    }
}
