/*
 * A municipality found by name and state through GetLayoutIbgeCidadePorNome, carrying its IBGE
 * code, state and name.
 */
namespace Portal.CommercePlus.Models.IXVINIA2003
{
    public class IBGECidade
    {
        public int CodigoIBGE { get; set; }
        public string UFMunicipio { get; set; }
        public string NomeMunicipio { get; set; }
    }
}
