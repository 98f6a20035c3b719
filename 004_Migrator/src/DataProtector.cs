/*
 * Encrypts and decrypts strings with Windows DPAPI scoped to the current user and a fixed entropy,
 * exchanging ciphertext as Base64. Clear text is UTF-8 encoded. TryUnprotect returns null instead
 * of throwing for null, non-Base64 or undecryptable input.
 */
using System;
using System.Security.Cryptography;

internal class DataProtector : IDataProtection
{
    private readonly byte[] _entropy;

    public DataProtector()
    {
        var systemName = "Oblatix CyveTor";
        // Unprotect needs the same entropy bytes, so changing this string leaves values protected
        // earlier unreadable.
        _entropy = System.Text.Encoding.Unicode.GetBytes(systemName);
    }

    public string Protect(string clear)
    {
        var data = System.Text.Encoding.UTF8.GetBytes(clear);
        var encryptedData = ProtectedData.Protect(data, _entropy, DataProtectionScope.CurrentUser);
        return Convert.ToBase64String(encryptedData);
    }

    public string Unprotect(string encrypted)
    {
        var data = Convert.FromBase64String(encrypted);
        var decrypted = ProtectedData.Unprotect(data, _entropy, DataProtectionScope.CurrentUser);
        return System.Text.Encoding.UTF8.GetString(decrypted);
    }


    public string? TryUnprotect(string? encrypted)
    {
        try
        {
            // Null input reaches Convert.FromBase64String, whose ArgumentNullException is caught
            // below.
            return Unprotect(encrypted!);
        }
        catch (Exception e) when (e is CryptographicException || e is FormatException || e is ArgumentNullException)
        {
            return null;
        }
    }
}
