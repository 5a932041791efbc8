/*
 * HTTP helpers for GET, POST and PUT that wrap each reply in RetornoApiJaldaZo.
 */
namespace Portal.JaldaZo.Services
{
    public interface IUtilService
    {
        Task<RetornoApiJaldaZo> GetAsync(string url);
        Task<RetornoApiJaldaZo> PostAsync(string url, string postString);
        Task<RetornoApiJaldaZo> PutAsync(string url, string postString);
    }
}
