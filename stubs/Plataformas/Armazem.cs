// Estado em memória do substituto das plataformas: coleções de objetos JSON por plataforma, com ids sequenciais.
using System.Text.Json.Nodes;

namespace Plataformas
{
    public class Armazem
    {
        private readonly Dictionary<string, List<JsonObject>> _colecoes = new();
        private readonly Dictionary<string, long> _ids = new();

        public List<JsonObject> Lista(string plataforma, string colecao)
        {
            lock (_colecoes)
            {
                var chave = $"{plataforma}/{colecao}";
                if (!_colecoes.TryGetValue(chave, out var lista))
                    _colecoes[chave] = lista = new List<JsonObject>();
                return lista;
            }
        }

        public void Carregar(string plataforma, string colecao, JsonArray itens)
        {
            foreach (var item in itens)
                Inserir(plataforma, colecao, item.DeepClone().AsObject());
        }

        /// <summary>Guarda o objeto; sem valor no campo de id, recebe o próximo id da coleção.</summary>
        public JsonObject Inserir(string plataforma, string colecao, JsonObject obj, string campoId = "id")
        {
            lock (_colecoes)
            {
                var chave = $"{plataforma}/{colecao}";
                _ids.TryGetValue(chave, out var ultimo);
                if (obj[campoId] == null)
                    obj[campoId] = ++ultimo;
                else if (long.TryParse(obj[campoId].ToString(), out var id) && id > ultimo)
                    ultimo = id;
                _ids[chave] = ultimo;
                Lista(plataforma, colecao).Add(obj);
                return obj;
            }
        }

        public JsonObject Buscar(string plataforma, string colecao, Func<JsonObject, bool> filtro)
        {
            lock (_colecoes)
                return Lista(plataforma, colecao).FirstOrDefault(filtro);
        }

        public static string Texto(JsonNode no) => no?.ToString();
    }
}
