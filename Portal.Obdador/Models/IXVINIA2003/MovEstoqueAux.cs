namespace Portal.Obdador.Models.IXVINIA2003
{
    /// <summary>
    /// Lote atendido de um item do pedido, gravado em MovEstoqueAux.
    /// </summary>
    public class MovEstoqueAux
    {
        public int Sequencia { get; set; }
        public string CodLote { get; set; }
        public string Localizacao { get; set; }
        public decimal QuantAtendida { get; set; }
    }
}
