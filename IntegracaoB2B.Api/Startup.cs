/*
 * Wires the API host. The configuration is read and validated first, the resulting object is
 * registered as a singleton, and its mode selects which portal registers its services. HTTP
 * client, health check, controller JSON and CORS services are added after that. The request
 * pipeline routes, applies the CORS policy, answers health checks at /api/status and maps the
 * controllers.
 */
using IntegracaoB2B.Api.Services;
using IntegracaoB2B.Common.Models;
using IntegracaoB2B.Common.Services;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Portal.CommercePlus;
using Portal.VelmeNix;
using Portal.Obdador;
using Portal.TrayEcommerce;
using Portal.JaldaZo;
using AreaRegistrationWix = Portal.Wix.AreaRegistration;


namespace IntegracaoB2B.Api
{
    public class Startup
    {

        public Startup(IConfiguration configuration)
        {
            Configuration = configuration;
        }

        public IConfiguration Configuration { get; }

        // This method gets called by the runtime. Use this method to add services to the container.
        public void ConfigureServices(IServiceCollection services)
        {
            // Throws when ModoFuncionamento is missing or unparsable, which aborts host startup
            // before any service is registered.
            var configuracao = ConfigurationService.ObterConfiguracaoApi(Configuration);

            // The same instance is injected wherever IConfiguracaoApi is requested, including
            // ConfiguracaoController, for the application's lifetime.
            services.AddSingleton<IConfiguracaoApi>(configuracao);

            services.AddScoped<IEmailService, EmailService>();

            // Each case passes the portal block that ConfigurationService filled for the same
            // mode, so adding a mode means adding a case in both switches. With no match, no
            // portal services are registered.
            switch (configuracao.ModoFuncionamento)
            {
                case IConfiguracaoApi.EnumModoFuncionamento.VelmeNix:
                {
                    Portal.VelmeNix.AreaRegistration.ConfigureServices(services, configuracao.ConfigVelmeNix);
                    break;
                }
                case IConfiguracaoApi.EnumModoFuncionamento.TrayEcommerce:
                {
                    Portal.TrayEcommerce.AreaRegistration.ConfigureServices(services, configuracao.ConfigTrayEcommerce);
                    break;
                }
                case IConfiguracaoApi.EnumModoFuncionamento.CommercePlus:
                {
                    Portal.CommercePlus.AreaRegistration.ConfigureServices(services, configuracao.ConfigCommercePlus);
                    break;
                }
                case IConfiguracaoApi.EnumModoFuncionamento.Obdador:
                {
                    Portal.Obdador.AreaRegistration.ConfigureServices(services, configuracao.ConfigObdador);
                    break;
                }
                case IConfiguracaoApi.EnumModoFuncionamento.Wix:
                {
                    AreaRegistrationWix.ConfigureServices(services, configuracao.ConfigWix);
                    break;
                }
                case IConfiguracaoApi.EnumModoFuncionamento.JaldaZo:
                {
                    Portal.JaldaZo.AreaRegistration.ConfigureServices(services, configuracao.ConfigJaldaZo);
                    break;
                }
                case IConfiguracaoApi.EnumModoFuncionamento.LanriZo:
                {
                    Portal.LanriZo.AreaRegistration.ConfigureServices(services, configuracao.ConfigLanriZo);
                    break;
                }
                default:
                    break;
            }

            // Registers IHttpClientFactory, which the Tray controllers take in their constructors.
            services.AddHttpClient();

            services.AddHealthChecks();

            services.AddControllers().AddNewtonsoftJson(options =>
            {
                // Keeps property names as declared in C# instead of camel case in JSON responses.
                options.UseMemberCasing();
            });

            services.AddCors(options =>
            {
                options.AddPolicy("CorsPolicy",
                    builder => builder
                        .AllowAnyMethod()
                        .AllowCredentials()
                        .SetIsOriginAllowed((host) => true)
                        .AllowAnyHeader());
            });
        }

        // This method gets called by the runtime. Use this method to configure the HTTP request pipeline.
        public void Configure(IApplicationBuilder app, IWebHostEnvironment env)
        {
            app.UseRouting();

            // Must sit between UseRouting and UseEndpoints so the policy applies to the endpoints
            // mapped below.
            app.UseCors("CorsPolicy");

            app.UseHealthChecks("/api/status");

            app.UseEndpoints(endpoints =>
            {
                endpoints.MapControllers();
            });
        }
    }
}
