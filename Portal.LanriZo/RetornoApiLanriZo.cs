/*
 * Holds the outcome of a LanriZo API call: success flag, status, raw JSON, id, key and messages.
 */
using System.Collections.Generic;

namespace Portal.LanriZo
{
    public class RetornoApiLanriZo
    {
        public bool Sucesso { get; set; }
        public int Status { get; set; }
        public string JsonRetorno { get; set; }
        public List<string> Mensagens { get; set; }
        public int Id { get; set; }
        public string Chave { get; set; }

        public RetornoApiLanriZo()
        {
            // Starts empty, so callers can add messages without a null check.
            Mensagens = new List<string>();
        }
    }
}
