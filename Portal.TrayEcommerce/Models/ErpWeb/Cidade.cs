/*
 * City row: a numeric id and a name, with its state id held as text.
 */
namespace Portal.TrayEcommerce.Models.ErpWeb
{
    public class Cidade
    {
        public int IdCidade { get; set; }
        public string Nome { get; set; }
        public string IdEstado { get; set; }
    }
}
