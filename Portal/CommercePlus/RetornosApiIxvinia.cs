/*
 * Result of every IUtilService call: a success flag, a status code, a site id and messages. The
 * constructor makes Mensagens an empty list, so callers can add messages without a null check.
 */
using System.Collections.Generic;

namespace Portal.CommercePlus
{
    public class RetornosApiIxvinia
    {
        public bool Sucesso { get; set; }
        public int Status { get; set; }
        public string IdSite { get; set; }
        public List<string> Mensagens { get; set; }

        public RetornosApiIxvinia()
        {
            Mensagens = new List<string>();
        }
    }
}
