/*
 * Builds the JaldaZo settings from configuration and registers them in the dependency injection
 * container with the SQL connection, repositories and services. GetConfiguracaoJaldaZo has to run
 * first, because ConfigureServices takes its result. That one settings object is registered as a
 * singleton, and its connection string is used for each scoped SqlConnection.
 */
using System;
using System.Data;
using System.Linq;
using IntegracaoB2B.Common.Helpers;
using IntegracaoB2B.Common.Models.PortalJaldaZo;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Portal.JaldaZo.Repository.Ixvinia2003;
using Portal.JaldaZo.Services;

using System.Data.SqlClient;

namespace Portal.JaldaZo
{
    public class AreaRegistration
    {
        public static void ConfigureServices(IServiceCollection services, IConfigJaldaZo configJaldaZo)
        {
            // One connection per request scope, shared by that scope's repositories and disposed
            // with it.
            services.AddScoped<IDbConnection>(db => new SqlConnection(configJaldaZo.DbConnectionString));
            // Registered as a singleton, so every scope shares the instance that was passed in.
            services.AddSingleton(configJaldaZo);
            services.AddScoped<IProdutoRepository, ProdutoRepository>();
            services.AddScoped<ILogIntegracaoRepository, LogIntegracaoRepository>();
            services.AddScoped<IProdutoService, ProdutoService>();
            services.AddScoped<IUtilService, UtilService>();
        }

        public static IConfigJaldaZo GetConfiguracaoJaldaZo(IConfiguration configuration)
        {
            var configJaldaZo = new ConfigJaldaZo();
            var descriptCryptoDbConnection = configuration["ConfiguracaoApi:JaldaZo:DbConnectionString"];
            try
            {
                // The configured value is stored encrypted. If decryption fails, a plain Exception
                // is thrown whose message names the key and adds the inner message, but the inner
                // exception itself is not attached.
                configJaldaZo.DbConnectionString = PasswordHelper.Descriptografar(descriptCryptoDbConnection!);
            }
            catch (Exception ex)
            {
                throw new Exception(String.Concat("Erro ao descriptografar conexão 'ConfiguracaoApi:JaldaZo:DbConnectionString'\n", ex.Message));
            }

            // A missing key for a string setting becomes an empty string, not null.
            configJaldaZo.UrlApiJaldaZo = configuration["ConfiguracaoApi:JaldaZo:UrlApiJaldaZo"] != null ? configuration["ConfiguracaoApi:JaldaZo:UrlApiJaldaZo"].ToString() : string.Empty;

            // TryParse leaves 0 when the key is missing or not a number, so IdEmpresa and
            // IdPlataforma fall back to 0.
            int.TryParse(configuration["ConfiguracaoApi:JaldaZo:IdEmpresa"], out int idEmpresa);
            configJaldaZo.IdEmpresa = idEmpresa;

            int.TryParse(configuration["ConfiguracaoApi:JaldaZo:IdPlataforma"], out int idPlataforma);
            configJaldaZo.IdPlataforma = idPlataforma;

            int.TryParse(configuration["ConfiguracaoApi:JaldaZo:PrecoSelecionado"], out int precoSelecionado);
            // A missing, invalid or zero value becomes 1. For example, "3" stays 3 and "" becomes
            // 1.
            configJaldaZo.PrecoSelecionado = precoSelecionado == 0 ? 1 : precoSelecionado;

            configJaldaZo.TokenJaldaZo = configuration["ConfiguracaoApi:JaldaZo:TokenJaldaZo"] != null ? configuration["ConfiguracaoApi:JaldaZo:TokenJaldaZo"].ToString() : string.Empty;

            configJaldaZo.UserEmailJaldaZo = configuration["ConfiguracaoApi:JaldaZo:UserEmailJaldaZo"] != null ? configuration["ConfiguracaoApi:JaldaZo:UserEmailJaldaZo"].ToString() : string.Empty;

            // Convert.ToBoolean throws FormatException for any text other than "true" or "false",
            // in any letter case.
            configJaldaZo.IgnorarCodBarrasPrincipal = configuration["ConfiguracaoApi:JaldaZo:IgnorarCodBarrasPrincipal"] != null ? Convert.ToBoolean(configuration["ConfiguracaoApi:JaldaZo:IgnorarCodBarrasPrincipal"]) : false;

            if (configuration["ConfiguracaoApi:JaldaZo:ListaEmpresaEstoque"] != null)
            {
                // Comma-separated codes: "1, 2" gives {1, 2}, because Convert.ToInt32 accepts
                // surrounding whitespace, while an empty entry such as the one in "1,,2" throws.
                // If the key is absent, the property keeps whatever ConfigJaldaZo sets it to.
                configJaldaZo.ListaEmpresaEstoque = configuration["ConfiguracaoApi:JaldaZo:ListaEmpresaEstoque"]
                    .Split(',')
                    .Select(s => Convert.ToInt32(s))
                    .ToArray();
            }

            int.TryParse(configuration["ConfiguracaoApi:JaldaZo:CodListaPromocao"], out int listaPromocao);
            configJaldaZo.CodListaPromocao = listaPromocao;

            configJaldaZo.IgnorarCodListaPromocao = configuration["ConfiguracaoApi:JaldaZo:IgnorarCodListaPromocao"] != null ? Convert.ToBoolean(configuration["ConfiguracaoApi:JaldaZo:IgnorarCodListaPromocao"]) : false;

            configJaldaZo.UrlPublicaImagem = configuration["ConfiguracaoApi:JaldaZo:UrlPublicaImagem"] != null ? configuration["ConfiguracaoApi:JaldaZo:UrlPublicaImagem"].ToString() : string.Empty;

            return configJaldaZo;
        }
    }
}
