// Stand-in for System.Web.Helpers.Crypto from Microsoft.AspNet.WebPages, which does not restore
// on net10.0: only Hash, the one member this program calls, over the input's UTF-8 bytes.
using System;
using System.Security.Cryptography;
using System.Text;

namespace System.Web.Helpers
{
    public static class Crypto
    {
        public static string Hash(string input, string algorithm)
        {
            using (var hashAlgorithm = (HashAlgorithm)CryptoConfig.CreateFromName(algorithm))
            {
                return Convert.ToHexString(hashAlgorithm.ComputeHash(Encoding.UTF8.GetBytes(input)));
            }
        }
    }
}
