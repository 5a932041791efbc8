/*
 * Records a platform's last order integration: the platform id, order id and order date.
 */
using System;

namespace Portal.LanriZo.Models.ErpWeb
{
    public class Cli_IntegracaoLanriZo
    {
        public int IdPlataforma { get; set; }
        public string IdPedido { get; set; }
        public DateTime DataPedido { get; set; }
    }
}
