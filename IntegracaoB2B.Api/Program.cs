/*
 * Builds and runs a Kestrel web host that listens for HTTP on port 1250 on every interface, with
 * Startup doing the service and pipeline setup.
 */
using System.IO;
using IntegracaoB2B.Api.Services;
using IntegracaoB2B.Common.Models;
using IntegracaoB2B.Common.Services;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Portal.CommercePlus;
using Portal.VelmeNix;
using Portal.Obdador;
using Portal.TrayEcommerce;
using Portal.JaldaZo;
using AreaRegistrationWix = Portal.Wix.AreaRegistration;

namespace IntegracaoB2B.Api
{
    public class Program
    {
        public static ConfiguracaoApi ConfiguracaoApi;

        public static void Main(string[] args)
        {
            var host = ObterWebhost(null);
            // Run blocks until the host shuts down.
            host.Run();
        }

        public static IWebHost ObterWebhost(string environmentName)
        {
            // Only a base path is set here, and appsettings.json is added later through
            // ConfigureAppConfiguration.
            var builder = new ConfigurationBuilder()
            .SetBasePath(Directory.GetCurrentDirectory());

            var configuration = builder.Build();

            return new WebHostBuilder()
            .UseKestrel()
            .UseContentRoot(Directory.GetCurrentDirectory())
            .UseUrls("http://*:1250")
            .ConfigureAppConfiguration((hostingContext, config) =>
            {
                // With optional set, a missing file does not stop startup, and reloadOnChange
                // re-reads the file when it is edited.
                config.AddJsonFile("appsettings.json", optional: true, reloadOnChange: true);
            })
            .UseConfiguration(configuration)
            .UseStartup<Startup>()
            .Build();
        }
    }
}
