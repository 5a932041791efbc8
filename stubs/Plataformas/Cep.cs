// Substituto das consultas de CEP (hosts fixos server.example:88 e api-server.example:88, alcançados pelo HTTP_PROXY); respondem no app das plataformas.
// Com o HTTP_PROXY apontado para este app, o Kestrel recebe a requisição na forma absoluta
// (GET http://server.example:88/producao/webapi/api/cep/01310100) e a rota casa pelo caminho, seja qual for o host.
// Os endereços vêm da coleção cep/enderecos, carregada pela rota de carga: {Cep, CodLocalizacao, Logradouro, Bairro,
// Cidade, Uf}; o CEP é comparado pelos seus dígitos, como número (01310100 e 1310100 são o mesmo). Um CEP que
// não está lá responde 404 {Message}.
namespace Plataformas
{
    public static class Cep
    {
        public static void Mapear(WebApplication app, Armazem armazem)
        {
            app.MapGet("/producao/webapi/api/cep/{cep}", (string cep) =>
            {
                var numero = Numero(cep);
                var endereco = numero == null ? null : armazem.Buscar("cep", "enderecos", e => Numero(Armazem.Texto(e["Cep"])) == numero);
                if (endereco == null)
                    return Results.Json(new { Message = $"CEP {cep} não encontrado." }, statusCode: 404);
                return Results.Text(endereco.ToJsonString(), "application/json");
            });
        }

        private static long? Numero(string cep)
        {
            var digitos = new string((cep ?? "").Where(char.IsDigit).ToArray());
            return long.TryParse(digitos, out var numero) ? numero : null;
        }
    }
}
