/*
 * Carries the outcome of one IXVINIA API call: a success flag, a status code, the id assigned on
 * the site and any messages.
 */
using System.Collections.Generic;

namespace Portal.LanriZo
{
    public class RetornosApiIXVINIA
    {
        public bool Sucesso { get; set; }
        public int Status { get; set; }
        public string IdSite { get; set; }
        public List<string> Mensagens { get; set; }

        public RetornosApiIXVINIA()
        {
            // Starts as an empty list, so callers can add messages without a null check.
            Mensagens = new List<string>();
        }
    }
}
