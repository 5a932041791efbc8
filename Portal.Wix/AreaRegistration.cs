/*
 * Builds the Wix integration's configuration from app settings and registers its services.
 * GetConfiguracaoWix decrypts the stored connection string and reads the API and numeric settings
 * into a ConfigWix. ConfigureServices takes such a config, registers it as a singleton and uses
 * its connection string for the scoped database connection, so the config must be built first.
 */
using System;
using System.Data;
using IntegracaoB2B.Common.Helpers;
using IntegracaoB2B.Common.Models.PortalWix;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Portal.Wix.Repository.ErpWeb;
using Portal.Wix.Services;

using System.Data.SqlClient;

namespace Portal.Wix
{
    public class AreaRegistration
    {
        public static void ConfigureServices(IServiceCollection services, IConfigWix configWix)
        {
            // Each scope gets its own SqlConnection, created closed; ProdutoRepository opens it on
            // first use and reuses it within that scope.
            services.AddScoped<IDbConnection>(db => new SqlConnection(configWix.DbConnectionString));
            services.AddSingleton(configWix);
            services.AddScoped<IProdutoRepository, ProdutoRepository>();
            services.AddScoped<ISincProdutoRepository, SincProdutoRepository>();
            services.AddScoped<IEmpresaRepository, EmpresaRepository>();
            services.AddScoped<ICli_LogIntegracaoWixRepository, Cli_LogIntegracaoWixRepository>();
            services.AddScoped<IProdutoService, ProdutoService>();
            services.AddScoped<IUtilService, UtilService>();
        }

        public static IConfigWix GetConfiguracaoWix(IConfiguration configuration)
        {
            var configWix = new ConfigWix();
            var descriptCryptoDbConnection = configuration["ConfiguracaoApi:Wix:DbConnectionString"];
            try
            {
                // Any exception from decryption is rethrown as a plain Exception whose message
                // names the setting, followed by the inner message on a new line.
                configWix.DbConnectionString = PasswordHelper.Descriptografar(descriptCryptoDbConnection!);
            }
            catch (Exception ex)
            {
                throw new Exception(String.Concat("Erro ao descriptografar conexão 'ConfiguracaoApi:Wix:DbConnectionString'\n", ex.Message));
            }

            // A missing URL, token or site id becomes an empty string rather than null.
            configWix.UrlApiWix = configuration["ConfiguracaoApi:Wix:UrlApiWix"] != null ? configuration["ConfiguracaoApi:Wix:UrlApiWix"].ToString() : string.Empty;

            configWix.TokenWix = configuration["ConfiguracaoApi:Wix:TokenWix"] != null ? configuration["ConfiguracaoApi:Wix:TokenWix"].ToString() : string.Empty;

            configWix.IdSiteWix = configuration["ConfiguracaoApi:Wix:IdSiteWix"] != null ? configuration["ConfiguracaoApi:Wix:IdSiteWix"].ToString() : string.Empty;

            // A missing or non-numeric value leaves 0, so IdEmpresa and IdPlataforma can be 0 with
            // no error raised.
            int.TryParse(configuration["ConfiguracaoApi:Wix:IdEmpresa"], out int idEmpresa);
            configWix.IdEmpresa = idEmpresa;

            int.TryParse(configuration["ConfiguracaoApi:Wix:IdPlataforma"], out int idPlataforma);
            configWix.IdPlataforma = idPlataforma;

            int.TryParse(configuration["ConfiguracaoApi:Wix:PrecoVendaSelecionado"], out int precoVendaSelecionado);
            // A missing, non-numeric or zero value falls back to price 1, since the product query
            // reads the column PrecoVenda<n>.
            configWix.PrecoVendaSelecionado = precoVendaSelecionado == 0 ? 1 : precoVendaSelecionado;

            return configWix;
        }
    }
}
