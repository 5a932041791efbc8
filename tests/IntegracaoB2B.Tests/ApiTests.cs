/*
 * Checks the API host in JaldaZo mode: status reports Healthy and the configuration route returns
 * mode 5 with only the JaldaZo section filled. Startup without a mode must fail and name the
 * missing key.
 */
namespace IntegracaoB2B.Tests
{
    [Collection("Api")]
    public class ApiTests
    {
        [Fact]
        public void Status_e_configuracao_do_modo()
        {
            using var amb = new Ambiente("JaldaZo");
            Assert.Equal("Healthy", amb.Api.GetStringAsync("status").Result);
            var config = amb.Get("Configuracao/ObterConfiguracao");
            Assert.Equal(5, (int)config["ModoFuncionamento"]);
            Assert.Equal(Ambiente.UrlPlataformas + "/jaldazo", (string)config["ConfigJaldaZo"]["UrlApiJaldaZo"]);
            Assert.Null(config["ConfigWix"]);
        }

        [Fact]
        public void Sem_modo_de_funcionamento_a_api_nao_inicia()
        {
            // Overwrites appsettings.json in the working directory, so the host built next reads a
            // ConfiguracaoApi section with no keys.
            File.WriteAllText("appsettings.json", "{\"ConfiguracaoApi\":{}}");
            var erro = Assert.ThrowsAny<Exception>(() => Api.Program.ObterWebhost(null));
            Assert.Contains("ConfiguracaoApi:ModoFuncionamento", erro.Message);
        }
    }
}
