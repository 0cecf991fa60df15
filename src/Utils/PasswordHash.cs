using System;
using System.Security.Cryptography;
using System.Linq;
using System.Text;

namespace DearFTP.Utils
{
    public static class PasswordHash
    {
        private static readonly HashAlgorithm _hasher = SHA512.Create();

        /// <summary>
        /// Every password gets the same prefix, so equal passwords always give equal hashes.
        /// Changing the prefix invalidates every stored hash.
        /// </summary>
        private const string _salt = "DearFTP";

        public static string GetHash(string password)
        {
            var bytes = Encoding.UTF8.GetBytes(_salt + password);
            // Sessions log in on several threads, and a hash object is not thread-safe.
            lock (_hasher)
                return string.Join("", _hasher.ComputeHash(bytes).Select(x => x.ToString("X2"))).ToLower();
        }
    }
}
