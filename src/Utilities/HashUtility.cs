/*
 * Returns a file's SHA-256 digest as uppercase hex, the form HashService stores for local files.
 */
using System.IO;
using System.Security.Cryptography;

namespace GallaRix.Utilities
{
    internal class HashUtility
    {
        public static string GetFileHash(string path)
        {
            using var stream = File.OpenRead(path);
            return Convert.ToHexString(SHA256.HashData(stream));
        }
    }
}
