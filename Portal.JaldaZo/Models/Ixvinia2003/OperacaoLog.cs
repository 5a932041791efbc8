namespace Portal.JaldaZo.Models.Ixvinia2003
{
    /// <summary>
    /// Operação gravada em LogIntegracaoECommerce.Operacao: 0 - Consulta; 1 - Inclusão; 2 - Alteração.
    /// </summary>
    public enum OperacaoLogEnum
    {
        Consulta = 0,
        Alteracao = 2
    }

    /// <summary>
    /// Mesmos valores de OperacaoLogEnum, com os nomes usados pelo ProdutoService.
    /// </summary>
    public enum OperacaoLog
    {
        Insercao = 1,
        Atualizacao = 2
    }
}
