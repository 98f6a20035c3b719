using System;
using System.Security.Cryptography;
using System.Text;

namespace Shared.Storage
{
    /// <summary>
    /// An ordered sequence value that starts at a random point, so sequences made on different
    /// devices do not collide; Next gives the following value.
    /// </summary>
    public sealed class RandomSequence
    {
        private static readonly Random random = new Random();

        public long Value { get; }

        public RandomSequence(long value)
        {
            Value = value;
        }

        public static RandomSequence Create()
        {
            lock (random)
                return new RandomSequence((long)random.Next(1, int.MaxValue) << 16);
        }
    }

    public static class RandomSequenceExtensions
    {
        /// <summary>
        /// The following value; a missing sequence starts a new one at a random point.
        /// </summary>
        public static RandomSequence Next(this RandomSequence sequence) => sequence == null ? RandomSequence.Create() : new RandomSequence(sequence.Value + 1);
    }

    /// <summary>
    /// Stable short key of a text: the URL-safe Base64 of its SHA-1.
    /// </summary>
    public static class Hash
    {
        public static string Encode(string value)
        {
            using (var sha = SHA1.Create())
                return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(value ?? string.Empty)))
                    .TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }
    }
}
