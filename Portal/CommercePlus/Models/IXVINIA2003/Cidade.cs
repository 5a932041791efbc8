/*
 * Holds a city as just its integer code, the shape returned by the city lookup and creation calls.
 */
namespace Portal.CommercePlus.Models.IXVINIA2003
{
    public class Cidade
    {
        public int Codigo { get; set; }
    }
}
