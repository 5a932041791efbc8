/*
 * Registers the Obdador portal's database connection, settings, repositories and services in a
 * dependency-injection container, and builds those settings from configuration keys under
 * ConfiguracaoApi:Obdador. GetConfiguracaoObdador must run before ConfigureServices, which takes
 * its result, registers it as a singleton and reads its DbConnectionString whenever a scope needs
 * a connection.
 */
using IntegracaoB2B.Common.Models.PortalObdador;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Portal.Obdador.Repository.IXVINIA2003;
using Portal.Obdador.Services;
using System;
using System.Data;
using System.Data.SqlClient;
using IntegracaoB2B.Common.Helpers;

namespace Portal.Obdador
{
    public class AreaRegistration
    {
        /// <summary>
        /// The connection is scoped, so the repositories of one request scope receive the same
        /// SqlConnection instance, and each scope its own.
        /// </summary>
        public static void ConfigureServices(IServiceCollection services, IConfigObdador configObdador)
        {
            // configs banco de dados
            services.AddScoped<IDbConnection>(db => new SqlConnection(configObdador.DbConnectionString));

            // config app
            services.AddSingleton(configObdador);

            // repositories
            services.AddScoped<IProdutoRepository, ProdutoRepository>();
            services.AddScoped<ILogIntegracaoRepository, LogIntegracaoRepository>();
            services.AddScoped<IEntidadeRepository, EntidadeRepository>();
            services.AddScoped<IPedidoRepository, PedidoRepository>();

            // services
            services.AddScoped<IProdutoService, ProdutoService>();
            services.AddScoped<IEntidadeService, EntidadeService>();
            services.AddScoped<IPedidoService, PedidoService>();
            services.AddScoped<IUtilService, UtilService>();
        }

        /// <summary>
        /// Builds a new ConfigObdador on each call: the connection string is decrypted, and plain
        /// string settings are copied as read, null when their key is absent.
        /// </summary>
        public static IConfigObdador GetConfiguracaoObdador(IConfiguration configuration)
        {
            var configObdador = new ConfigObdador();

            var connectionStringObdador = configuration["ConfiguracaoApi:Obdador:DbConnectionString"];
            try
            {
                configObdador.DbConnectionString = PasswordHelper.Descriptografar(connectionStringObdador);
            }
            catch (Exception ex)
            {
                // A decryption failure is rethrown as a plain Exception whose message names the
                // key and carries the original message.
                throw new Exception("Erro ao descriptografar conexao 'ConfiguracaoApi:Obdador:DbConnectionString' \n " + ex.Message);
            }
            configObdador.LoginUserName = configuration["ConfiguracaoApi:Obdador:LoginUserName"];
            configObdador.LoginPassword = configuration["ConfiguracaoApi:Obdador:LoginPassword"];
            configObdador.UrlApiObdador = configuration["ConfiguracaoApi:Obdador:UrlApiObdador"];


            int parseNumero;
            // TryParse sets parseNumero to 0 on failure, so a missing or non-numeric Unit,
            // IdEmpresa, IdFilial or CodigoPlataforma becomes 0 instead of throwing; reusing the
            // variable works because each call overwrites it.
            int.TryParse(configuration["ConfiguracaoApi:Obdador:Unit"], out parseNumero);
            configObdador.Unit = parseNumero;
            int.TryParse(configuration["ConfiguracaoApi:Obdador:IdEmpresa"], out parseNumero);
            configObdador.IdEmpresa = parseNumero;
            int.TryParse(configuration["ConfiguracaoApi:Obdador:IdFilial"], out parseNumero);
            configObdador.IdFilial = parseNumero;
            int.TryParse(configuration["ConfiguracaoApi:Obdador:CodigoPlataforma"], out parseNumero);
            configObdador.CodigoPlataforma = parseNumero;


            configObdador.ProductKey = configuration["ConfiguracaoApi:Obdador:ProductKey"];
            configObdador.ClientKey = configuration["ConfiguracaoApi:Obdador:ClientKey"];
            configObdador.ProviderKey = configuration["ConfiguracaoApi:Obdador:ProviderKey"];
            configObdador.OrderKey = configuration["ConfiguracaoApi:Obdador:OrderKey"];
            // Unlike the fields above, an absent key gives null, while a present non-numeric or
            // empty value makes Convert.ToInt32 throw FormatException; for example "3" gives 3.
            configObdador.PrecoVendaSelecionado = configuration["ConfiguracaoApi:Obdador:PrecoVendaSelecionado"] == null
                ? (int?)null
                : Convert.ToInt32( configuration["ConfiguracaoApi:Obdador:PrecoVendaSelecionado"] );
            configObdador.CodStatusPedidoLiberado = configuration["ConfiguracaoApi:Obdador:CodStatusPedidoLiberado"] == null
                ? (int?)null
                : Convert.ToInt32( configuration["ConfiguracaoApi:Obdador:CodStatusPedidoLiberado"] );

            return configObdador;
        }

    }
}
