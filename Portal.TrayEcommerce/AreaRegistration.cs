/*
 * Wires the Tray e-commerce module into dependency injection and builds its settings object from
 * configuration. GetConfiguracaoTrayEcommerce reads the keys under ConfiguracaoApi:TrayEcommerce,
 * decrypts the ERP connection string and fills defaults for absent values. ConfigureServices then
 * takes that object, registers it as a singleton and reads its connection string in the
 * SqlConnection factory, so the settings must be built before ConfigureServices runs. Repositories
 * and services are scoped, so any of them that asks for IDbConnection within one scope gets that
 * scope's single connection.
 */
using IntegracaoB2B.Common.Helpers;
using IntegracaoB2B.Common.Models.PortalTrayEcommerce;
using IntegracaoB2B.Common.Services;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Portal.TrayEcommerce.Repository.ErpWeb;
using Portal.TrayEcommerce.Services;
using System;
using System.Data;
using System.Data.SqlClient;

namespace Portal.TrayEcommerce
{
    public static class AreaRegistration
    {
        /// <summary>
        /// The settings object is registered as-is and captured by the connection factory, so every
        /// consumer sees the same instance and any later change to its properties.
        /// </summary>
        public static void ConfigureServices(IServiceCollection services, IConfigTrayEcommerce configTrayEcommerce)
        {
            // The factory runs once per request scope, so each scope has its own SqlConnection,
            // disposed with it.
            services.AddScoped<IDbConnection>(db => new SqlConnection(configTrayEcommerce.ConnectionStringErpWeb));
            // Generic inference registers the instance under IConfigTrayEcommerce, the parameter's
            // declared type, so consumers must ask for the interface rather than
            // ConfigTrayEcommerce.
            services.AddSingleton(configTrayEcommerce);

            //REPOSITORIOS
            services.AddScoped<IProdutoRepository, ProdutoRepository>();
            services.AddScoped<IIntegracaoTrayRepository, IntegracaoTrayRepository>();
            services.AddScoped<ICidadeRepository, CidadeRepository>();
            services.AddScoped<IEntidadeRepository, EntidadeRepository>();
            services.AddScoped<ITrayIntegracaoPedidoRepository, TrayIntegracaoPedidoRepository>();
            services.AddScoped<INotaFiscalEletronicaRepository, NotaFiscalEletronicaRepository>();

            //SERVIÇOS
            services.AddScoped<IChaveAcessoService, ChaveAcessoService>();
            services.AddScoped<IEmailService, EmailService>();
            services.AddScoped<IProdutoService, ProdutoService>();
            services.AddScoped<IPedidoService, PedidoService>();
            services.AddScoped<IEntidadeService, EntidadeService>();
            services.AddScoped<IUtilService, UtilService>();
        }

        /// <summary>
        /// Throws when the connection string can't be decrypted, when ModoFuncionamento is absent
        /// or not an enum value, and when a key read through Convert holds text that isn't a number
        /// or true/false. Every other key falls back to a default: null, false, 0 or 1.
        /// </summary>
        public static IConfigTrayEcommerce GetConfiguracaoTrayEcommerce(IConfiguration configuration)
        {
            var config = new ConfigTrayEcommerce();

            //CONNECTIONS
            var connErpWeb = configuration["ConfiguracaoApi:TrayEcommerce:ConnectionStringErpWeb"];

            //CONNECTIONS
            try
            {
                // An absent key reaches PasswordHelper as null. Any failure is rethrown as a new
                // Exception that keeps only the original message, not the original exception or
                // its stack.
                config.ConnectionStringErpWeb = PasswordHelper.Descriptografar(connErpWeb);
            }
            catch (Exception ex)
            {
                throw new Exception("Erro ao descriptografar conexao 'ConfiguracaoApi:ConnectionStringErpWeb' \n " + ex.Message);
            }

            //MODO FUNCIONAMENTO
            if (!Enum.TryParse(configuration["ConfiguracaoApi:TrayEcommerce:ModoFuncionamento"], out IConfigTrayEcommerce.EnumModoFuncionamento modoFuncionamento))
                throw new Exception("Não foi definido o modo de funcionamento 'ConfiguracaoApi:ModoFuncionamento'");

            // Enum.TryParse above matches member names case-sensitively and also accepts any
            // integer string, so "5" parses even when no member has that value.
            config.ModoFuncionamento = modoFuncionamento;

            //EMPRESA
            config.IdEmpresa = !string.IsNullOrEmpty(configuration["ConfiguracaoApi:TrayEcommerce:IdEmpresa"])
                                    ? Convert.ToInt32(configuration["ConfiguracaoApi:TrayEcommerce:IdEmpresa"])
                                       : -1;

            //PLATAFORMA
            config.CodigoPlataforma = !string.IsNullOrEmpty(configuration["ConfiguracaoApi:TrayEcommerce:CodigoPlataforma"])
                                    ? Convert.ToInt32(configuration["ConfiguracaoApi:TrayEcommerce:CodigoPlataforma"])
                                       : 1;

            //TABELA PREÇO
            config.PrecoVendaSelecionado = !string.IsNullOrEmpty(configuration["ConfiguracaoApi:TrayEcommerce:PrecoVendaSelecionado"])
                                    ? Convert.ToInt32(configuration["ConfiguracaoApi:TrayEcommerce:PrecoVendaSelecionado"])
                                       : null;

            //URL API TRAY
            config.UrlApiTray = !string.IsNullOrEmpty(configuration["ConfiguracaoApi:TrayEcommerce:UrlApiTray"])
                                    ? configuration["ConfiguracaoApi:TrayEcommerce:UrlApiTray"]
                                       : null;

            //URL API INTEGRAÇÃO IXVINIA
            config.UrlApiIntegracaoIxvinia = !string.IsNullOrEmpty(configuration["ConfiguracaoApi:TrayEcommerce:UrlApiIntegracaoIxvinia"])
                                    ? configuration["ConfiguracaoApi:TrayEcommerce:UrlApiIntegracaoIxvinia"]
                                       : null;

            //USUÁRIO E SENHA API INTEGRAÇÃO IXVINIA
            config.UsuarioApiIxvinia = !string.IsNullOrEmpty(configuration["ConfiguracaoApi:TrayEcommerce:UsuarioApiIxvinia"])
                                    ? configuration["ConfiguracaoApi:TrayEcommerce:UsuarioApiIxvinia"]
                                       : null;

            // An empty string is treated like an absent key and stored as null, as with the URL
            // and user settings above.
            config.SenhaApiIxvinia = !string.IsNullOrEmpty(configuration["ConfiguracaoApi:TrayEcommerce:SenhaApiIxvinia"])
                                    ? configuration["ConfiguracaoApi:TrayEcommerce:SenhaApiIxvinia"]
                                       : null;

            //NÃO ENVIAR DESCRIÇÃO DETALHADA
            config.NaoEnviarDescricaoDetalhada = configuration["ConfiguracaoApi:TrayEcommerce:NaoEnviarDescricaoDetalhada"] != null &&
                                                 Convert.ToBoolean(configuration["ConfiguracaoApi:TrayEcommerce:NaoEnviarDescricaoDetalhada"]);

            //NÃO ENVIAR IMAGENS
            config.NaoEnviarImagens = configuration["ConfiguracaoApi:TrayEcommerce:NaoEnviarImagens"] != null &&
                                                 Convert.ToBoolean(configuration["ConfiguracaoApi:TrayEcommerce:NaoEnviarImagens"]);

            //NÃO ENVIAR ESTOQUE
            config.NaoEnviarEstoque = configuration["ConfiguracaoApi:TrayEcommerce:NaoEnviarEstoque"] != null &&
                                                 Convert.ToBoolean(configuration["ConfiguracaoApi:TrayECommerce:NaoEnviarEstoque"]);

            // SINCRONIZAR PEDIDOS
            config.SincronizarPedidos = configuration["ConfiguracaoApi:TrayEcommerce:SincronizarPedidos"] != null &&
                                        Convert.ToBoolean(configuration["ConfiguracaoApi:TrayEcommerce:SincronizarPedidos"]);

            //CATEGORIA PRINCIPAL
            int.TryParse(configuration["ConfiguracaoApi:TrayEcommerce:CategoriaPrincipal"], out var categoriaPrincipal);

            // int.TryParse leaves 0 when the key is absent or not an integer, so such a value
            // becomes 0 with no error.
            config.CategoriaPrincipal = categoriaPrincipal;

            // Consumer key, secret and code are the three values ChaveAcessoService posts to
            // /auth/ to obtain the first token. Empty ones become null.
            config.ConsumerKey = !string.IsNullOrEmpty(configuration["ConfiguracaoApi:TrayEcommerce:ConsumerKey"])
                                    ? configuration["ConfiguracaoApi:TrayEcommerce:ConsumerKey"]
                                       : null;

            config.ConsumerSecret = !string.IsNullOrEmpty(configuration["ConfiguracaoApi:TrayEcommerce:ConsumerSecret"])
                                    ? configuration["ConfiguracaoApi:TrayEcommerce:ConsumerSecret"]
                                       : null;

            config.ConsumerCode = !string.IsNullOrEmpty(configuration["ConfiguracaoApi:TrayEcommerce:ConsumerCode"])
                                    ? configuration["ConfiguracaoApi:TrayEcommerce:ConsumerCode"]
                                       : null;

            //NUM FABRICANTE COMO MODELO
            config.NumFabricanteComoModelo = configuration["ConfiguracaoApi:TrayEcommerce:NumFabricanteComoModelo"] != null
                                        ? Convert.ToBoolean(configuration["ConfiguracaoApi:TrayEcommerce:NumFabricanteComoModelo"])
                                        : false;

            //STATUS PEDIDOS TRAY (RESGATA PEDIDOS COM STATUS IGUAL AO INFORMADO)
            config.StatusPedidosTray = configuration["ConfiguracaoApi:TrayEcommerce:StatusPedidosTray"] != null
                                       ? configuration["ConfiguracaoApi:TrayEcommerce:StatusPedidosTray"]
                                       : string.Empty;

            //CODIGO VENDEDOR INTERNO
            int.TryParse(configuration["ConfiguracaoApi:TrayEcommerce:CodVendInterno"], out var codVendInterno);
            // A missing, non-numeric or zero value all end as 0 and are replaced by 1: absent
            // gives 1, "0" gives 1, "7" gives 7. A negative number passes through unchanged.
            config.CodVendInterno = codVendInterno == 0 ? 1 : codVendInterno;

            //CODIGO VENDEDOR EXTERNO
            int.TryParse(configuration["ConfiguracaoApi:TrayEcommerce:CodVendExterno"], out var codVendExterno);
            // Unlike the internal seller code, no default applies here, so an absent or invalid
            // value stays 0.
            config.CodVendExterno = codVendExterno;

            //CODIGO CONDICAO PGTO PADRAO
            int.TryParse(configuration["ConfiguracaoApi:TrayEcommerce:CodCondPagtoPadrao"], out var codCondPagtoPadrao);
            // Same 0-to-1 rule as CodVendInterno.
            config.CodCondPagtoPadrao = codCondPagtoPadrao == 0 ? 1 : codCondPagtoPadrao;

            //CODIGO OPERACAO
            int.TryParse(configuration["ConfiguracaoApi:TrayEcommerce:CodOperacao"], out var codOperacao);
            // Same rule: "12" stays 12, "abc" becomes 1.
            config.CodOperacao = codOperacao == 0 ? 1 : codOperacao;

            //STATUS PARA QUANDO PEDIDO FOR INTEGRADO
            int.TryParse(configuration["ConfiguracaoApi:TrayEcommerce:StatusTrayPedidoIntegrado"], out var statusPedidoIntegrado);
            // Same 0-to-1 rule again.
            config.StatusTrayPedidoIntegrado = statusPedidoIntegrado == 0 ? 1 : statusPedidoIntegrado;

            //TAMANHO TITULO
            int.TryParse(configuration["ConfiguracaoApi:TrayEcommerce:TamanhoTitulo"], out int tamanhoTitulo);
            // No default here, so absent or non-numeric text leaves 0.
            config.TamanhoTitulo = tamanhoTitulo;

            return config;
        }
    }
}
