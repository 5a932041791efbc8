/*
 * Holds the result of a call: a success flag, a numeric status, a site id and messages, with the
 * message list starting empty rather than null.
 */
using System.Collections.Generic;

namespace Portal.JaldaZo
{
    public class RetornoApiJaldaZo
    {
        public bool Sucesso { get; set; }
        public int Status { get; set; }
        public string IdSite { get; set; }
        public List<string> Mensagens { get; set; }

        public RetornoApiJaldaZo()
        {
            Mensagens = new List<string>();
        }
    }
}
