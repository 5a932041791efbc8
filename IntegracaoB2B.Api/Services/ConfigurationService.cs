/*
 * Turns the ConfiguracaoApi section of the app configuration into a ConfiguracaoApi object. The
 * mode is required and parsed first, then only the settings block of the portal matching that mode
 * is loaded through that portal's AreaRegistration. Startup calls this once before registering
 * services, and the result decides which portal is wired up.
 */
using System;
using IntegracaoB2B.Common.Models;
using Microsoft.Extensions.Configuration;
using Portal.CommercePlus;
using Portal.VelmeNix;
using Portal.Obdador;
using Portal.TrayEcommerce;
using Portal.JaldaZo;
using AreaRegistrationWix = Portal.Wix.AreaRegistration;

namespace IntegracaoB2B.Api.Services
{
    static class ConfigurationService
    {
        public static ConfiguracaoApi ObterConfiguracaoApi(IConfiguration configuration)
        {
            var configuracao = new ConfiguracaoApi();

            // A missing key yields null, which TryParse rejects, so startup stops with this
            // exception. The parse is case-sensitive. A numeric string such as "99" also succeeds
            // even when no member has that value, and it then falls into the default branch.
            if (!Enum.TryParse<IConfiguracaoApi.EnumModoFuncionamento>(configuration["ConfiguracaoApi:ModoFuncionamento"], out var modo)){
               throw new Exception("Não foi definido o modo de funcionamento 'ConfiguracaoApi:ModoFuncionamento'");
            }
            configuracao.ModoFuncionamento = modo;
            // Not validated, and it stays null when the key is absent.
            configuracao.DestinatarioEmail = configuration["ConfiguracaoApi:DestinatarioEmail"];

            // Each case must stay in step with the switch in Startup.ConfigureServices, which
            // passes on the block filled here.
            switch (configuracao.ModoFuncionamento)
            {
                case IConfiguracaoApi.EnumModoFuncionamento.VelmeNix:
                {
                    configuracao.ConfigVelmeNix = Portal.VelmeNix.AreaRegistration.GetConfiguracaoVelmeNix(configuration);
                    break;
                }
                case IConfiguracaoApi.EnumModoFuncionamento.TrayEcommerce:
                {
                    configuracao.ConfigTrayEcommerce = Portal.TrayEcommerce.AreaRegistration.GetConfiguracaoTrayEcommerce(configuration);
                    break;
                }
                case IConfiguracaoApi.EnumModoFuncionamento.CommercePlus:
                {
                    configuracao.ConfigCommercePlus = Portal.CommercePlus.AreaRegistration.GetConfiguracaoCommercePlus(configuration);
                    break;
                }
                case IConfiguracaoApi.EnumModoFuncionamento.Obdador:
                {
                    configuracao.ConfigObdador = Portal.Obdador.AreaRegistration.GetConfiguracaoObdador(configuration);
                    break;
                }
                case IConfiguracaoApi.EnumModoFuncionamento.Wix:
                {
                    configuracao.ConfigWix = AreaRegistrationWix.GetConfiguracaoWix(configuration);
                    break;
                }
                case IConfiguracaoApi.EnumModoFuncionamento.JaldaZo:
                {
                    configuracao.ConfigJaldaZo = Portal.JaldaZo.AreaRegistration.GetConfiguracaoJaldaZo(configuration);
                    break;
                }
                case IConfiguracaoApi.EnumModoFuncionamento.LanriZo:
                {
                    configuracao.ConfigLanriZo = Portal.LanriZo.AreaRegistration.GetConfiguracaoLanriZo(configuration);
                    break;
                }
                // No portal block is assigned for an unmatched mode.
                default:
                    break;
            }

            return configuracao;
        }
    }
}
