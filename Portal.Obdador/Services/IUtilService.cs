/*
 * A single POST helper that sends a body to a URL with an access key and returns a dynamic reply.
 */
namespace Portal.Obdador.Services
{
    public interface IUtilService
    {
        Task<dynamic> PostAsync(string url, string postString, string chaveAcesso);
    }
}
