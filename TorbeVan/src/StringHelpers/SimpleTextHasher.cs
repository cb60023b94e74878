/*
 * Makes random hex tokens from GUIDs and HMAC-SHA256 signatures of text in plain or URL-safe
 * Base64. Every signature is keyed by the upper-cased secret, and checks recompute the plain form.
 */
using System;
using System.Text;
using System.Security.Cryptography;

namespace TorbeVan.StringHelpers
{
    public class SimpleTextHasher
    {



        public static string GenerateSalt()
        {

            // The 36-character GUID form loses its four dashes, leaving 32 uppercase hex
            // characters.
            return Guid.NewGuid().ToString().Replace("-","").ToUpper();

        }

        public static string GenerateApiKey()
        {
            // Joins two independent GUIDs, so the key is 64 hex characters.
            return GenerateSalt() + GenerateSalt();
        }

        public static string GenerateHash(string text, string secret)
        {
            // Upper-casing the secret first makes "abc" and "ABC" produce identical hashes.
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(secret.ToUpper())))
            {
                return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(text)));
            }
        }
        public static string GenerateUrlSafeHash(string text,string secret)
        {
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(secret.ToUpper())))
            {
                // A 32-byte digest gives 44 Base64 characters ending in one "=", which becomes "_"
                // here along with every "+" and "/".
                return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(text))).Replace("+", "_").Replace("/", "_").Replace("=", "_").Replace("%","_");
            }
        }


        public static bool MatchSignature(string hash, string text, string secret)
        {
           
            // Compares against the plain Base64 form, so a hash from GenerateUrlSafeHash, whose
            // trailing "=" became "_", never matches.
            return hash == GenerateHash(text, secret);
        }
    }
}
