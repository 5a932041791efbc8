/*
 * Carries an API call's result (success flag, status, messages and site id), and the constructor
 * starts Mensagens as an empty list.
 */
using System.Collections.Generic;

namespace Portal.VelmeNix
{
    public class RetornosApiIXVINIA
    {
        public bool Sucesso { get; set; }
        public int Status { get; set; }
        public List<string> Mensagens { get; set; }
        public string IdSite { get; set; }
        public RetornosApiIXVINIA()
        {
            Mensagens = new List<string>();
        }
    }
}
