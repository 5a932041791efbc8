/*
 * Builds the CommercePlus settings from configuration and registers the module's database
 * connection, repositories and services for dependency injection. GetConfiguracaoCommercePlus must
 * run first, because ConfigureServices takes its result. The database type in that result picks
 * the connection class once, at registration time. The decrypted connection string is read each
 * time a scope creates its connection. Settings are read key by key under one prefix, and most
 * missing or unparseable values fall back to empty strings, zeros or false; the connection string,
 * the boolean flags and the company list can raise errors instead.
 */
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using FirebirdSql.Data.FirebirdClient;
using IntegracaoB2B.Common.Helpers;
using IntegracaoB2B.Common.Models.PortalCommercePlus;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Portal.CommercePlus.Repository.Ixvinia2003;
using Portal.CommercePlus.Services;

using System.Data.SqlClient;

namespace Portal.CommercePlus
{
    /// <summary>
    /// Holds no state; its two static members work as a pair, with GetConfiguracaoCommercePlus
    /// producing the settings object that ConfigureServices needs.
    /// </summary>
    public class AreaRegistration
    {
        /// <summary>
        /// The connection class is decided here from TipoBancoDados, so a different database type
        /// takes effect only through a new registration, not by changing the settings object
        /// afterwards.
        /// </summary>
        public static void ConfigureServices(IServiceCollection services, IConfigCommercePlus configCommercePlus)
        {
            // One connection per request scope, of the type of the configured database, shared by
            // that scope's repositories and disposed with it.
            if (configCommercePlus.TipoBancoDados == IConfigCommercePlus.EnumTipoBancoDados.Firebird)
                services.AddScoped<IDbConnection>(db => new FbConnection(configCommercePlus.DbConnectionString));
            else
                services.AddScoped<IDbConnection>(db => new SqlConnection(configCommercePlus.DbConnectionString));
            // Registered under IConfigCommercePlus, the parameter's static type, so constructors
            // such as EntidadeRepository's receive this same instance for the whole application
            // lifetime.
            services.AddSingleton(configCommercePlus);

            //REPOSITORIOS
            services.AddScoped<IProdutoRepository, ProdutoRepository>();
            // Repositories are scoped like the connection, so within one scope they all share the
            // same IDbConnection; a singleton repository would capture a scoped connection.
            services.AddScoped<IPedidoRepository, PedidoRepository>();
            services.AddScoped<IIntegracaoPedidoRepository, IntegracaoPedidoRepository>();
            services.AddScoped<IEntidadeRepository, EntidadeRepository>();
            services.AddScoped<ILogIntegracaoCommercePlusRepository, LogIntegracaoCommercePlusRepository>();

            //SERVIÇOS
            services.AddScoped<IProdutoService, ProdutoService>();
            // Services are scoped as well, so any scoped dependency they take comes from the same
            // scope.
            services.AddScoped<IPedidoService, PedidoService>();
            services.AddScoped<IUtilService, UtilService>();
        }

        /// <summary>
        /// Reads every CommercePlus setting into a new ConfigCommercePlus. Only a connection string
        /// that fails in Descriptografar stops it with its own message; other values either default
        /// silently or fail with the parsing method's exception.
        /// </summary>
        public static IConfigCommercePlus GetConfiguracaoCommercePlus(IConfiguration configuration)
        {
            var configCommercePlus = new ConfigCommercePlus();
            // Joined with each property name through nameof, e.g.
            // "ConfiguracaoApi:CommercePlus:LoginUserName"; the colons walk nested sections, and
            // renaming a property also renames the key it reads.
            var procurar = "ConfiguracaoApi:CommercePlus:";

            // The raw value goes through PasswordHelper.Descriptografar, and only its result is
            // kept as the connection string.
            var descriptCryptoDbConnection = configuration["ConfiguracaoApi:CommercePlus:DbConnectionString"];
            try
            {
                configCommercePlus.DbConnectionString = PasswordHelper.Descriptografar(descriptCryptoDbConnection!);
            }
            catch (Exception ex)
            {
                // The new exception names the key and carries the original message, but not the
                // original exception, so its type and stack trace are lost.
                throw new Exception(String.Concat("Erro ao descriptografar conexão 'ConfiguracaoApi:CommercePlus:DbConnectionString'\n", ex.Message));
            }

            // A missing or unknown name leaves SqlServer, the first member.
            Enum.TryParse(configuration[$"{procurar}{nameof(configCommercePlus.TipoBancoDados)}"], true, out IConfigCommercePlus.EnumTipoBancoDados tipoBancoDados);
            configCommercePlus.TipoBancoDados = tipoBancoDados;

            // Absent string settings become empty strings, so later code sees "" rather than null.
            configCommercePlus.LoginUserName = configuration[$"{procurar}{nameof(configCommercePlus.LoginUserName)}"] ?? string.Empty;
            configCommercePlus.LoginPassword = configuration[$"{procurar}{nameof(configCommercePlus.LoginPassword)}"] ?? string.Empty;
            configCommercePlus.UrlApiCommercePlus = configuration[$"{procurar}{nameof(configCommercePlus.UrlApiCommercePlus)}"] ?? string.Empty;
            configCommercePlus.UrlImagensProduto = configuration[$"{procurar}{nameof(configCommercePlus.UrlImagensProduto)}"] ?? string.Empty;
            configCommercePlus.TipoEntidade = configuration[$"{procurar}{nameof(configCommercePlus.TipoEntidade)}"] ?? string.Empty;
            // Unlike its neighbours this has no fallback, so an absent TagNumPedidoCliente stays
            // null.
            configCommercePlus.TagNumPedidoCliente = configuration[$"{procurar}{nameof(configCommercePlus.TagNumPedidoCliente)}"];
            configCommercePlus.TipoPedido = configuration[$"{procurar}{nameof(configCommercePlus.TipoPedido)}"] ?? string.Empty;

            // Absent or non-numeric values leave 0 with no error.
            int.TryParse(configuration[$"{procurar}{nameof(configCommercePlus.IdEmpresa)}"], out int idEmpresa);
            // IdEmpresa is the @Empresa filter of EntidadeRepository.BuscarAtivacao, so an absent
            // value makes that query look up company 0.
            configCommercePlus.IdEmpresa = idEmpresa;
            int.TryParse(configuration[$"{procurar}{nameof(configCommercePlus.CodigoPlataforma)}"], out int codigoPlataforma);
            configCommercePlus.CodigoPlataforma = codigoPlataforma;
            int.TryParse(configuration[$"{procurar}{nameof(configCommercePlus.CodOperacao)}"], out int codOperacao);
            configCommercePlus.CodOperacao = codOperacao;
            int.TryParse(configuration[$"{procurar}{nameof(configCommercePlus.CodStatusPedido)}"], out int codStatusPedido);
            configCommercePlus.CodStatusPedido = codStatusPedido;
            int.TryParse(configuration[$"{procurar}{nameof(configCommercePlus.CodigoBanco)}"], out int codigoBanco);
            configCommercePlus.CodigoBanco = codigoBanco;
            int.TryParse(configuration[$"{procurar}{nameof(configCommercePlus.CodigoSituacao)}"], out int codigoSituacao);
            configCommercePlus.CodigoSituacao = codigoSituacao;
            int.TryParse(configuration[$"{procurar}{nameof(configCommercePlus.CodListaPreco)}"], out int codListaPreco);
            configCommercePlus.CodListaPreco = codListaPreco;
            int.TryParse(configuration[$"{procurar}{nameof(configCommercePlus.CodListaPromocao)}"], out int codListaPromocao);
            configCommercePlus.CodListaPromocao = codListaPromocao;
            int.TryParse(configuration[$"{procurar}{nameof(configCommercePlus.CodStatusNFe)}"], out int codStatusNFe);
            configCommercePlus.CodStatusNFe = codStatusNFe;

            // Absent or non-numeric leaves null, so no price column is chosen.
            configCommercePlus.PrecoVendaSelecionado = int.TryParse(configuration[$"{procurar}{nameof(configCommercePlus.PrecoVendaSelecionado)}"], out int precoVendaSelecionado) ? precoVendaSelecionado : null;

            // Decimals are read with a dot as separator, e.g. "12.5", whatever the machine's culture.
            decimal.TryParse(configuration[$"{procurar}{nameof(configCommercePlus.PercentualEnvioEstoque)}"], NumberStyles.Number, CultureInfo.InvariantCulture, out decimal percentualEnvioEstoque);
            // NumberStyles.Number allows the invariant thousands separator, so a comma is not read
            // as a decimal point: "12,5" gives 125, not 12.5.
            configCommercePlus.PercentualEnvioEstoque = percentualEnvioEstoque;
            decimal.TryParse(configuration[$"{procurar}{nameof(configCommercePlus.EstoqueMinimoEnvio)}"], NumberStyles.Number, CultureInfo.InvariantCulture, out decimal estoqueMinimoEnvio);
            configCommercePlus.EstoqueMinimoEnvio = estoqueMinimoEnvio;

            // Convert.ToBoolean accepts only "true" or "false", ignoring case. Any other value
            // throws FormatException.
            configCommercePlus.ExpandirProdutoComposto = (configuration[$"{procurar}{nameof(configCommercePlus.ExpandirProdutoComposto)}"] != null && Convert.ToBoolean(configuration[$"{procurar}{nameof(configCommercePlus.ExpandirProdutoComposto)}"]));
            // As on the line above, an absent key stops the && before Convert.ToBoolean runs, so
            // each of these flags is false unless configured.
            configCommercePlus.GerarEmbalagens = (configuration[$"{procurar}{nameof(configCommercePlus.GerarEmbalagens)}"] != null && Convert.ToBoolean(configuration[$"{procurar}{nameof(configCommercePlus.GerarEmbalagens)}"]));
            configCommercePlus.IgnorarCodigoBarrasPrincipal = (configuration[$"{procurar}{nameof(configCommercePlus.IgnorarCodigoBarrasPrincipal)}"] != null && Convert.ToBoolean(configuration[$"{procurar}{nameof(configCommercePlus.IgnorarCodigoBarrasPrincipal)}"]));
            configCommercePlus.EnviarPrecoPromocional = (configuration[$"{procurar}{nameof(configCommercePlus.EnviarPrecoPromocional)}"] != null && Convert.ToBoolean(configuration[$"{procurar}{nameof(configCommercePlus.EnviarPrecoPromocional)}"]));
            configCommercePlus.IgnorarFlagPreco = (configuration[$"{procurar}{nameof(configCommercePlus.IgnorarFlagPreco)}"] != null && Convert.ToBoolean(configuration[$"{procurar}{nameof(configCommercePlus.IgnorarFlagPreco)}"]));
            configCommercePlus.GerarVenctoPedido = (configuration[$"{procurar}{nameof(configCommercePlus.GerarVenctoPedido)}"] != null && Convert.ToBoolean(configuration[$"{procurar}{nameof(configCommercePlus.GerarVenctoPedido)}"]));
            configCommercePlus.AtualizarDadosEntidade = (configuration[$"{procurar}{nameof(configCommercePlus.AtualizarDadosEntidade)}"] != null && Convert.ToBoolean(configuration[$"{procurar}{nameof(configCommercePlus.AtualizarDadosEntidade)}"]));
            // Nullable, so an absent key stays null.
            if (configuration[$"{procurar}{nameof(configCommercePlus.ConsiderarEmpresasEstoqueProdutosPendentes)}"] != null)
                configCommercePlus.ConsiderarEmpresasEstoqueProdutosPendentes = Convert.ToBoolean(configuration[$"{procurar}{nameof(configCommercePlus.ConsiderarEmpresasEstoqueProdutosPendentes)}"]);

            // Comma-separated list, e.g. "1,2,5" gives [1, 2, 5]. A non-numeric or empty entry
            // throws FormatException. The list is left unset when the key is absent.
            if (configuration[$"{procurar}{nameof(configCommercePlus.ListaEmpresaEstoque)}"] is not null)
                configCommercePlus.ListaEmpresaEstoque = configuration[$"{procurar}{nameof(configCommercePlus.ListaEmpresaEstoque)}"].Split(',').Select(s => Convert.ToInt32(s)).ToArray();

            if (configuration.GetSection($"{procurar}{nameof(configCommercePlus.CanalOrigem)}") is not null)
            {
                // Get returns null when the section has no entries, so CanalOrigem is then null.
                IConfigCommercePlus.Canal[] listaCanaisConfigurados = configuration.GetSection($"{procurar}{nameof(configCommercePlus.CanalOrigem)}").Get<IConfigCommercePlus.Canal[]>();
                // The array binds from indexed child sections, e.g. CanalOrigem:0 and
                // CanalOrigem:1, each becoming one Canal.
                configCommercePlus.CanalOrigem = listaCanaisConfigurados;
            }

            // A fresh object is built on each call; ConfigureServices then holds it as the single
            // shared instance.
            return configCommercePlus;
        }
    }
}
