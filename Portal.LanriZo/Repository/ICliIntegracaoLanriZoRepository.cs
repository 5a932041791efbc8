/*
 * Reads and saves a platform's integration record.
 */
using Portal.LanriZo.Models.ErpWeb;

namespace Portal.LanriZo.Repository
{
    public interface ICliIntegracaoLanriZoRepository
    {
        Cli_IntegracaoLanriZo GetIntegracao(int idPlataforma);
        /// <summary>
        /// The inclusao argument defaults to false.
        /// </summary>
        void Salvar(Cli_IntegracaoLanriZo cli_IntegracaoLanriZo, bool inclusao = false);
    }
}
