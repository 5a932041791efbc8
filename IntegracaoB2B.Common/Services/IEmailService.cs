/*
 * Contract that EmailService implements: one call sends one EmailRequestIxvinia and returns the
 * reply.
 */
using IntegracaoB2B.Common.Models;

namespace IntegracaoB2B.Common.Services
{
    public interface IEmailService
    {
        Task<EmailResponse> EnviarEmail(EmailRequestIxvinia request);
    }
}
