using System;
using System.Security.Cryptography;
using System.Linq;
using System.Text;

namespace DearFTP.Utils
{
    public static class PasswordHash
    {
        private static readonly HashAlgorithm _hasher = SHA512.Create();

        private const string _salt = "DearFTP";

        public static string GetHash(string password)
        {
            var bytes = Encoding.UTF8.GetBytes(_salt + password);
            return string.Join("", _hasher.ComputeHash(bytes).Select(x => x.ToString("X2"))).ToLower();
        }
    }
}
