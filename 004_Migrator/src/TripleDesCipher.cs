/*
 * Applies Triple DES with a fixed key and IV using the provider's default CBC mode and PKCS7
 * padding. Both methods take Base64 and return Base64. Decryption therefore yields the clear bytes
 * Base64-encoded, not text, and the two calls are exact inverses.
 */
using System;
using System.Linq;
using System.Security.Cryptography;

internal static class TripleDesCipher
{
    internal static string EncryptTripleDes(string data)
    {
        var des = new TripleDESCryptoServiceProvider();
        // Each character is cast to a byte and Take(16) keeps 16 bytes, a two-key Triple DES key;
        // the 8-byte IV matches the 64-bit block size.
        var key = "E/Konceno89c djokgre".Select(x => (byte)x).Take(16).ToArray();
        var iv = "INekevbc".Select(x => (byte)x).ToArray();
        var enc = des.CreateEncryptor(key, iv);
        var clearText = Convert.FromBase64String(data);
        var cipherText = enc.TransformFinalBlock(clearText, 0, clearText.Length);
        return Convert.ToBase64String(cipherText);
    }

    internal static string DecryptTripleDes(string encrypted)
    {
        var des = new TripleDESCryptoServiceProvider();
        var key = "E/Konceno89c djokgre".Select(x => (byte)x).Take(16).ToArray();
        var iv = "INekevbc".Select(x => (byte)x).ToArray();
        var dec = des.CreateDecryptor(key, iv);
        var encryptedBytes = Convert.FromBase64String(encrypted);
        var clearBytes = dec.TransformFinalBlock(encryptedBytes, 0, encryptedBytes.Length);
        // Returned as Base64 because EncryptTripleDes expects Base64 input.
        return Convert.ToBase64String(clearBytes);
    }
}
