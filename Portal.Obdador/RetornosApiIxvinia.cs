/*
 * Holds an API call's success flag, status code and messages; Mensagens starts empty, never null.
 */
using System.Collections.Generic;

namespace Portal.Obdador
{
    public class RetornosApiIxvinia
    {
        public bool Sucesso { get; set; }
        public int Status { get; set; }
        public List<string> Mensagens { get; set; }
        public RetornosApiIxvinia()
        {
            Mensagens = new List<string>();
        }
    }
}
