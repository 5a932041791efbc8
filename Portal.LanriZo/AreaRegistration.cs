/*
 * Builds the LanriZo portal's settings from the ConfiguracaoApi:LanriZo configuration section and
 * registers them with dependency injection, together with a SQL Server connection and the portal's
 * repositories and services. GetConfiguracaoLanriZo has to run first. It decrypts the connection
 * string and parses the text, boolean, integer, list and array settings into a ConfigLanriZo, and
 * its result is the argument that ConfigureServices expects. The settings object is then shared as
 * a singleton, while the connection, repositories and services get one instance per scope.
 */
using Dapper;
using IntegracaoB2B.Common.Helpers;
using IntegracaoB2B.Common.Models.PortalLanriZo;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Portal.LanriZo.Repository;
using Portal.LanriZo.Services;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace Portal.LanriZo
{
    public class AreaRegistration
    {
        /// <summary>
        /// Expects configLanriZo already built, normally by GetConfiguracaoLanriZo, so
        /// the connection string is already decrypted.
        /// </summary>
        public static void ConfigureServices(IServiceCollection services, IConfigLanriZo configLanriZo)
        {
            // One SqlConnection per request scope, shared by that scope's repositories and
            // disposed with it.
            services.AddScoped<IDbConnection>(db => new SqlConnection(configLanriZo.DbConnectionString));
            // Registered under IConfigLanriZo, the argument's static type, so services
            // resolve the interface.
            services.AddSingleton(configLanriZo);

            #region Repository

            // Each repository is created once per scope, the same lifetime as the scoped
            // IDbConnection registered above.
            services.AddScoped<IProdutoRepository, ProdutoRepository>();
            services.AddScoped<IEntidadeRepository, EntidadeRepository>();
            services.AddScoped<INotaFiscalRepository, NotaFiscalRepository>();
            services.AddScoped<ICliIntegracaoLanriZoRepository, CliIntegracaoLanriZoRepository>();
            services.AddScoped<ILogIntegracaoLanriZoRepository, LogIntegracaoLanriZoRepository>();
            services.AddScoped<ILogIntegracaoRepository, LogIntegracaoRepository>();
            services.AddScoped<ISincProdutoRepository, SincProdutoRepository>();
            services.AddScoped<ISincNotaFiscalRepository, SincNotaFiscalRepository>();

            #endregion

            #region Services

            // Also scoped, so these services can take the scoped repositories as dependencies
            // without outliving them.
            services.AddScoped<IProdutoService, ProdutoService>();
            services.AddScoped<IPedidoService, PedidoService>();
            services.AddScoped<IUtilService, UtilService>();
            #endregion
        }

        /// <summary>
        /// Reads the ConfiguracaoApi:LanriZo section. Missing text settings become empty
        /// strings, and missing numbers or flags become 0 or false.
        /// </summary>
        public static IConfigLanriZo GetConfiguracaoLanriZo(IConfiguration configuration)
        {
            var configLanriZo = new ConfigLanriZo();
            // Key prefix "ConfiguracaoApi:LanriZo:". Each setting's key is this prefix plus the
            // property name taken with nameof, so renaming a ConfigLanriZo property changes the
            // key that is read.
            var procurar = $"{"ConfiguracaoApi"}:{"LanriZo"}:";

            var dbConnValue = configuration["ConfiguracaoApi:LanriZo:DbConnectionString"];

            // Decryption runs before any other setting is read, so a connection string that cannot
            // be decrypted ends the method before anything else is filled in.
            try
            {
                configLanriZo.DbConnectionString = PasswordHelper.Descriptografar(dbConnValue);
            }
            catch (Exception ex)
            {
                // Rethrown as a general Exception whose message names the key and ends with the
                // message of the decryption error.
                throw new Exception("Erro ao descriptografar conexão 'ConfiguracaoApi:LanriZo:DbConnectionString'\n" + ex.Message);
            }

            configLanriZo.UrlApiLanriZo = configuration[$"{procurar}{nameof(configLanriZo.UrlApiLanriZo)}"] ?? string.Empty;
            configLanriZo.UrlApiLanriZoV2 = configuration[$"{procurar}{nameof(configLanriZo.UrlApiLanriZoV2)}"] ?? string.Empty;
            configLanriZo.Email = configuration[$"{procurar}{nameof(configLanriZo.Email)}"] ?? string.Empty;
            configLanriZo.Senha = configuration[$"{procurar}{nameof(configLanriZo.Senha)}"] ?? string.Empty;
            configLanriZo.TokenApi = configuration[$"{procurar}{nameof(configLanriZo.TokenApi)}"] ?? string.Empty;
            // A missing value means false. A present value must parse as "true" or "false" in any
            // case, or Convert.ToBoolean throws FormatException; the same holds for the other two
            // flags.
            configLanriZo.IgnorarCodBarrasPrincipal = (configuration[$"{procurar}{nameof(configLanriZo.IgnorarCodBarrasPrincipal)}"] != null && Convert.ToBoolean(configuration[$"{procurar}{nameof(configLanriZo.IgnorarCodBarrasPrincipal)}"]));
            configLanriZo.UrlImagens = configuration[$"{procurar}{nameof(configLanriZo.UrlImagens)}"] ?? string.Empty;
            configLanriZo.UrlApiIntegracaoIxvinia = configuration[$"{procurar}{nameof(configLanriZo.UrlApiIntegracaoIxvinia)}"] ?? string.Empty;
            configLanriZo.UsuarioApiIxvinia = configuration[$"{procurar}{nameof(configLanriZo.UsuarioApiIxvinia)}"] ?? string.Empty;
            configLanriZo.SenhaApiIxvinia = configuration[$"{procurar}{nameof(configLanriZo.SenhaApiIxvinia)}"] ?? string.Empty;
            configLanriZo.ForcarAtualizacaoEntidade = (configuration[$"{procurar}{nameof(configLanriZo.ForcarAtualizacaoEntidade)}"] != null && Convert.ToBoolean(configuration[$"{procurar}{nameof(configLanriZo.ForcarAtualizacaoEntidade)}"]));
            // Unlike the other text settings, a missing TipoEntidade defaults to "X" rather than
            // an empty string.
            configLanriZo.TipoEntidade = configuration[$"{procurar}{nameof(configLanriZo.TipoEntidade)}"] ?? "X";
            configLanriZo.LancarFreteEmDespesas = (configuration[$"{procurar}{nameof(configLanriZo.LancarFreteEmDespesas)}"] != null && Convert.ToBoolean(configuration[$"{procurar}{nameof(configLanriZo.LancarFreteEmDespesas)}"]));
            // TryParse leaves 0 when the value is missing or is not a whole number, so "12a" sets
            // IdEmpresa to 0 without raising an error.
            int.TryParse(configuration[$"{procurar}{nameof(configLanriZo.IdEmpresa)}"], out int idEmpresa);
            configLanriZo.IdEmpresa = idEmpresa;
            int.TryParse(configuration[$"{procurar}{nameof(configLanriZo.IdPlataforma)}"], out int idPlataforma);
            configLanriZo.IdPlataforma = idPlataforma;
            int.TryParse(configuration[$"{procurar}{nameof(configLanriZo.PrecoSelecionado)}"], out int precoSelecionado);
            configLanriZo.PrecoSelecionado = precoSelecionado;
            int.TryParse(configuration[$"{procurar}{nameof(configLanriZo.PrecoMarketPlaces)}"], out int precoMarketPlaces);
            configLanriZo.PrecoMarketPlaces = precoMarketPlaces;
            int.TryParse(configuration[$"{procurar}{nameof(configLanriZo.CodOperacao)}"], out int codOperacao);
            configLanriZo.CodOperacao = codOperacao;
            // Parsed as a short, so values above 32767 fail: "40000" sets CodCondPagtoPadrao to 0.
            short.TryParse(configuration[$"{procurar}{nameof(configLanriZo.CodCondPagtoPadrao)}"], out short codCondPagtoPadrao);
            configLanriZo.CodCondPagtoPadrao = codCondPagtoPadrao;

            // Comma-separated ids, so "1,2,5" becomes [1, 2, 5]. An empty item, as in "1,,5",
            // makes Convert.ToInt32 throw FormatException. When the key is missing, the property
            // keeps the value ConfigLanriZo starts with.
            if (configuration[$"{procurar}{nameof(configLanriZo.ListaEmpresaEstoque)}"] is not null)
                configLanriZo.ListaEmpresaEstoque = configuration[$"{procurar}{nameof(configLanriZo.ListaEmpresaEstoque)}"].Split(',').Select(s => Convert.ToInt32(s)).ToArray();

            if (configuration.GetSection($"{procurar}{nameof(configLanriZo.MarketPlaces)}") is not null)
            {
                // The binder maps the section's indexed children (MarketPlaces:0, MarketPlaces:1,
                // …) onto MarketPlace objects by property name. If there are no children it
                // returns null.
                configLanriZo.MarketPlaces = configuration.GetSection($"{procurar}{nameof(configLanriZo.MarketPlaces)}").Get<IConfigLanriZo.MarketPlace[]>();
            }

            return configLanriZo;
        }
    }
}
