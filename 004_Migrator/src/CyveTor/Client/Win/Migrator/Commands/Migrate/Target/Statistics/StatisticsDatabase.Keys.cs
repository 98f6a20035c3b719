/*
 * Compresses text with GZip, and hashes bytes with SHA-256 into a Base64 string.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Statistics
{
    public partial class StatisticsDatabase
    {
        private static byte[] JsonCompress(string value)
        {
            using (var output = new MemoryStream())
            {
                // The inner using closes the GZip stream before ToArray, so all compressed data,
                // trailer included, is in the output. Null text is compressed as empty.
                using (var gzip = new GZipStream(output, CompressionLevel.Optimal))
                {
                    var bytes = Encoding.UTF8.GetBytes(value ?? string.Empty);
                    gzip.Write(bytes, 0, bytes.Length);
                }
                return output.ToArray();
            }
        }

        private static string Hash(byte[] data)
        {
            using (var sha = SHA256.Create())
                return Convert.ToBase64String(sha.ComputeHash(data));
        }
    }
}
