/*
 * Encrypts text with Triple DES (ECB, PKCS7 padding) and appends an HMAC-SHA256 of the cipher
 * bytes, returning the whole as Base64. Descriptografar reverses this: it splits the last 32 bytes
 * off, recomputes the HMAC over the rest and decrypts only if the two match. Both methods build
 * their algorithms from one UTF-8 byte array read from appSettings. The MD5 hash of that array is
 * the Triple DES key, and the raw bytes are the HMAC key, so text encrypted under one configured
 * value fails the check under another.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace IXTEREN.Util.BLL
{
    /// <summary>
    /// Criptografia 3DES com a chave 3DESKEY do appSettings; o texto cifrado leva um HMAC que
    /// Descriptografar confere
    /// </summary>
    public class Crip3DESJD
    {
        private const string C_CHAVE = "3DESKEY";
        /// <summary>
        /// Byte length of an HMAC-SHA256 hash, so the tag always fills the last 32 bytes of the
        /// decoded data.
        /// </summary>
        private const int C_TAMANHO_HMAC = 32;

        /// <summary>
        /// Read when the instance is built; GetValue gives null for a missing key and
        /// Encoding.GetBytes throws on a null string, so construction fails without 3DESKEY.
        /// </summary>
        private readonly byte[] chave = Encoding.UTF8.GetBytes(ManagerAppSettings.GetValue(C_CHAVE));

        private TripleDES CriarAlgoritmo()
        {
            var des = TripleDES.Create();
            // MD5 always yields 16 bytes, a Triple DES key length, whatever the length of the
            // configured value.
            using (var md5 = MD5.Create())
                des.Key = md5.ComputeHash(chave);
            des.Mode = CipherMode.ECB;
            des.Padding = PaddingMode.PKCS7;
            return des;
        }

        public string Criptografar(string pTexto)
        {
            byte[] dados = Encoding.UTF8.GetBytes(pTexto);
            using (var des = CriarAlgoritmo())
            using (var hmac = new HMACSHA256(chave))
            {
                byte[] cifrado = des.CreateEncryptor().TransformFinalBlock(dados, 0, dados.Length);
                // Cipher bytes come first and the tag last; e.g. 10 UTF-8 bytes pad to 16 cipher
                // bytes, plus 32 tag bytes gives 48 bytes, or 64 Base64 characters.
                return Convert.ToBase64String(cifrado.Concat(hmac.ComputeHash(cifrado)).ToArray());
            }
        }

        public string Descriptografar(string pTexto)
        {
            // Input that is not Base64 throws FormatException here, before any length or tag
            // check.
            byte[] dados = Convert.FromBase64String(pTexto);
            // With 32 bytes or fewer there is no cipher block left after the tag, so the input is
            // refused before hashing.
            if (dados.Length <= C_TAMANHO_HMAC)
                throw new CryptographicException("Texto cifrado inválido");

            byte[] cifrado = dados.Take(dados.Length - C_TAMANHO_HMAC).ToArray();
            using (var des = CriarAlgoritmo())
            using (var hmac = new HMACSHA256(chave))
            {
                // The tag is compared before decrypting, so altered bytes or data from another key
                // end in CryptographicException instead of decrypted text.
                if (!hmac.ComputeHash(cifrado).SequenceEqual(dados.Skip(cifrado.Length)))
                    throw new CryptographicException("Texto cifrado inválido");
                return Encoding.UTF8.GetString(des.CreateDecryptor().TransformFinalBlock(cifrado, 0, cifrado.Length));
            }
        }
    }
}
