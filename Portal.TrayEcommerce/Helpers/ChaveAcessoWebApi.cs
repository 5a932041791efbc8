/*
 * Holds the access and refresh tokens, their expiry and activation times, the store id, and the
 * reply code and message.
 */
using System;

namespace Portal.TrayEcommerce.Helpers
{
    /// <summary>
    /// Access key returned by the store's /auth route.
    /// </summary>
    public class ChaveAcessoWebApi
    {
        /// <summary>
        /// The underscored names match the JSON keys of the reply, so deserialization needs no
        /// attributes.
        /// </summary>
        public string Access_Token { get; set; }
        public string Refresh_Token { get; set; }
        public int Code { get; set; }
        public string Message { get; set; }
        /// <summary>
        /// The expiry dates are stored as returned; nothing in this class compares them with the
        /// current time.
        /// </summary>
        public DateTime Date_Expiration_Access_Token { get; set; }
        public DateTime Date_Expiration_Refresh_Token { get; set; }
        public DateTime Date_Activation_Access_Token { get; set; }
        public int Store_Id { get; set; }

        /// <summary>
        /// Lets a serializer create the object before it fills the properties.
        /// </summary>
        public ChaveAcessoWebApi()
        {
        }
    }
}
