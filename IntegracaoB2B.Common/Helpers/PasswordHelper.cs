/*
 * Decrypts configuration values that are stored as Base64 AES ciphertext. It uses a key and IV
 * held in static fields that are shared by every call.
 */
using System.Security.Cryptography;
using System.Text;

namespace IntegracaoB2B.Common.Helpers
{
    /// <summary>
    /// Decifra os valores criptografados do appsettings (AES-256-CBC, PKCS7, texto em Base64).
    /// </summary>
    public static class PasswordHelper
    {
        private static readonly byte[] Chave = Encoding.ASCII.GetBytes("IntegracaoB2B#Chave#AES#256#Bits");
        private static readonly byte[] Vetor = Encoding.ASCII.GetBytes("IntegracaoB2B#IV");

        public static string Descriptografar(string textoCriptografado)
        {
            using var aes = Aes.Create();
            aes.Key = Chave;
            aes.IV = Vetor;
            using var decifrador = aes.CreateDecryptor();
            // Input that is not valid Base64 throws FormatException. A wrong key or bad padding
            // throws CryptographicException from TransformFinalBlock. Nothing is caught here.
            var bytes = Convert.FromBase64String(textoCriptografado);
            // The decrypted bytes are read as UTF-8 text.
            return Encoding.UTF8.GetString(decifrador.TransformFinalBlock(bytes, 0, bytes.Length));
        }
    }
}
