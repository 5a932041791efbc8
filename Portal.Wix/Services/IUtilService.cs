/*
 * HTTP helpers for Wix, one per verb. Each sends or reads a URL and returns the call's result.
 */
namespace Portal.Wix.Services
{
    public interface IUtilService
    {
        Task<RetornosApiIxvinia> PutAsync(string url, string postString);
        Task<RetornosApiIxvinia> PostAsync(string url, string postString);
        Task<RetornosApiIxvinia> PatchAsync(string url, string postString);
        Task<RetornosApiIxvinia> GetAsync(string url);
    }
}
