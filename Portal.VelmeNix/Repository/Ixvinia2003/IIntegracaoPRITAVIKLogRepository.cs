/*
 * Saves one PRITAVIK log entry and reports success.
 */
using Portal.VelmeNix.Models.Ixvinia2003;

namespace Portal.VelmeNix.Repository.Ixvinia2003
{
    public interface IIntegracaoPRITAVIKLogRepository
    {
        bool Salvar(IntegracaoPRITAVIKLog log);
    }
}
