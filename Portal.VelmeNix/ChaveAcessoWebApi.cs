using System;

namespace Portal.VelmeNix
{
    /// <summary>
    /// Token de acesso à API VelmeNix e o momento em que deixa de valer.
    /// </summary>
    public class ChaveAcessoWebApi
    {
        public string Access_Token { get; set; }
        public DateTime Date_Expiration_Access_Token { get; set; }
    }
}
