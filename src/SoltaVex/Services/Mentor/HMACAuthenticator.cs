/*
 * Signs a Hashtable in place: SignData serialises it with QueryWriter, appends the secret,
 * computes an HMAC-SHA1 keyed with the same ASCII-encoded secret and stores the Base64 digest
 * under the "signature" key.
 */
using System;
using System.Collections;
using System.Security.Cryptography;
using System.Text;

namespace SoltaVex.Services.Mentor
{
    public class HMACAuthenticator
    {
        public HMACAuthenticator()
        {

        }

        public static void SignData(Hashtable data, string secret)
        {
            data["signature"] = CreateSignature(data, secret);
        }

        private static string CreateSignature(Hashtable data, string secret)
        {
            // ASCIIEncoding turns any non-ASCII character into '?', so such characters all sign
            // alike.
            ASCIIEncoding enc = new System.Text.ASCIIEncoding();
            string query = QueryWriter.WriteData(data) + secret;

            byte[] key = enc.GetBytes(secret);
            byte[] message = enc.GetBytes(query);

            string hash;
            using (HMACSHA1 hmac = new HMACSHA1(key))
            {
                byte[] hashmessage = hmac.ComputeHash(message);
                hash = Convert.ToBase64String(hashmessage);
            }
            return hash;
        }
    }
}
