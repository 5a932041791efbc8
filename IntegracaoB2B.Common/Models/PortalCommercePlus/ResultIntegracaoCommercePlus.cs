namespace IntegracaoB2B.Common.Models.PortalCommercePlus
{
    /// <summary>
    /// Este model retorna as informações quando obtermos os dados da integração
    /// </summary>
    public class ResultIntegracaoCommercePlus
    {
        /// <summary>
        /// Nullable, so an unset value stays distinct from false.
        /// </summary>
        public bool? ExisteProximaPagina { get; set; }
        public int QuantidadeRegistros { get; set; }
        public int TotalAtualizados { get; set; }
        public bool Sucesso { get; set; }
        public string MensagemRetorno { get; set; }
    }
}
