namespace Portal.CommercePlus.Models
{
    /// <summary>
    /// https://developers.google.com/analytics/devguides/reporting/core/v3/coreDevguide#v3.paging
    /// </summary>
    public class Paging
    {
        /// <summary>
        /// Destaque, quando a propriedade estiver marcada como sugerida siginifica que iremos utilizar o valor para ordenação
        /// </summary>
        /// <value>Quantidade total (sugerida)</value>
        public int total { get; set; }

        /// <summary>
        /// Instrução da pagina acessada (sugerida)
        /// </summary>
        public int page { get; set; }

        /// <summary>
        /// Sinaliza o offset que foi utilizado na busca para mostrar os proximos itens (sugerida)
        /// </summary>
        public int offset { get; set; }

        /// <summary>
        /// Quantidade de elemento exibido (sugerida)
        /// </summary>
        public int limit { get; set; }

        /// <summary>
        /// Limite máximo a ser retornado.
        /// </summary>
        public int maxLimit { get; set; }
    }
}
