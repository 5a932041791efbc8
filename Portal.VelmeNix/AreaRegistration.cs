/*
 * Builds the module's configuration from IConfiguration and registers a SQL connection, that
 * configuration, the repositories and the services in the dependency container. ConfigureServices
 * takes a configuration like the one GetConfiguracaoVelmeNix returns. Its connection factory reads
 * DbConnectionString each time a scope first asks for a connection.
 */
using System;
using System.Data;
using IntegracaoB2B.Common.Helpers;
using IntegracaoB2B.Common.Models.PortalVelmeNix;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Portal.VelmeNix.Repository.Ixvinia2003;
using Portal.VelmeNix.Services;

using System.Data.SqlClient;

namespace Portal.VelmeNix
{
    public class AreaRegistration
    {
        public static void ConfigureServices(IServiceCollection services, IConfigVelmeNix configVelmeNix)
        {
            // One connection per request scope, shared by that scope's repositories and disposed
            // with it.
            services.AddScoped<IDbConnection>(db => new SqlConnection(configVelmeNix.DbConnectionString));
            // Registered as a single shared instance, so every scope's repositories read the same
            // company and platform codes.
            services.AddSingleton(configVelmeNix);
            services.AddScoped<IProdutoRepository, ProdutoRepository>();
            services.AddScoped<IEntidadeRepository, EntidadeRepository>();
            services.AddScoped<IIntegracaoPRITAVIKLogRepository, IntegracaoPRITAVIKLogRepository>();
            services.AddScoped<IProdutoService, ProdutoService>();
            services.AddScoped<IUtilService, UtilService>();
            services.AddScoped<IChaveAcessoService, ChaveAcessoService>();
        }

        public static IConfigVelmeNix GetConfiguracaoVelmeNix(IConfiguration configuration)
        {
            var configVelmeNix = new ConfigVelmeNix();
            var descriptCryptoDbConnection = configuration["ConfiguracaoApi:VelmeNix:DbConnectionString"];
            try
            {
                // The setting is stored encrypted and decrypted once here. A failure is rethrown
                // as a plain Exception naming the key, with the original message but not the
                // original exception.
                configVelmeNix.DbConnectionString = PasswordHelper.Descriptografar(descriptCryptoDbConnection!);
            }
            catch (Exception ex)
            {
                throw new Exception(String.Concat("Erro ao descriptografar conexão 'ConfiguracaoApi:VelmeNix:DbConnectionString'\n", ex.Message));
            }

            // A missing key becomes an empty string rather than null.
            configVelmeNix.LoginUserName = configuration["ConfiguracaoApi:VelmeNix:LoginUserName"] != null ? configuration["ConfiguracaoApi:VelmeNix:LoginUserName"].ToString() : string.Empty;

            configVelmeNix.LoginPassword = configuration["ConfiguracaoApi:VelmeNix:LoginPassword"] != null ? configuration["ConfiguracaoApi:VelmeNix:LoginPassword"].ToString() : string.Empty;

            // TryParse leaves 0 when the key is missing or not an integer, so a value such as
            // "abc" silently becomes company 0 instead of failing.
            int.TryParse(configuration["ConfiguracaoApi:VelmeNix:IdEmpresa"], out int idEmpresa);
            configVelmeNix.IdEmpresa = idEmpresa;

            // Left null when the key is missing or not an integer.
            if (int.TryParse(configuration["ConfiguracaoApi:VelmeNix:PrecoVendaSelecionado"], out int precoVendaSelecionado))
                configVelmeNix.PrecoVendaSelecionado = precoVendaSelecionado;

            // Same fallback: an unparsable platform code becomes 0.
            int.TryParse(configuration["ConfiguracaoApi:VelmeNix:CodigoPlataforma"], out int codigoPlataforma);
            configVelmeNix.CodigoPlataforma = codigoPlataforma;

            configVelmeNix.UrlApiVelmeNix = configuration["ConfiguracaoApi:VelmeNix:UrlApiVelmeNix"] != null ? configuration["ConfiguracaoApi:VelmeNix:UrlApiVelmeNix"].ToString() : string.Empty;

            // Same fallback: an unparsable warehouse id becomes 0.
            int.TryParse(configuration["ConfiguracaoApi:VelmeNix:WharehouseId"], out int wharehouseId);
            configVelmeNix.WharehouseId = wharehouseId;

            return configVelmeNix;
        }
    }
}
