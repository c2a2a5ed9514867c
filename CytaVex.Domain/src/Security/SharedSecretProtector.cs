using System;
using System.Security.Cryptography;
using System.Text;

namespace CytaVex.Security;

/// <summary>
/// Protects a secret stored in the shared database (such as the SMTP password) so that it is not
/// readable as plain text, while every workstation of the company can still read it back. The key
/// is derived from the company, so a value copied to another company does not open.
/// </summary>
public static class SharedSecretProtector
{
    private const string Version = "v1:";
    private const int NonceSize = 12;
    private const int TagSize = 16;

    /// <summary>Null or empty stays as it is.</summary>
    public static string Protect(string secret, Guid? companyId)
    {
        if (string.IsNullOrEmpty(secret)) return secret;
        var plain = Encoding.UTF8.GetBytes(secret);
        var nonce = RandomNumberGenerator.GetBytes(NonceSize);
        var cipher = new byte[plain.Length];
        var tag = new byte[TagSize];
        using (var aes = new AesGcm(KeyFor(companyId), TagSize))
            aes.Encrypt(nonce, plain, cipher, tag);
        return Version + Convert.ToBase64String([.. nonce, .. tag, .. cipher]);
    }

    /// <summary>Null when nothing is stored or the value does not open with this company's key.</summary>
    public static string Unprotect(string protectedSecret, Guid? companyId)
    {
        if (string.IsNullOrEmpty(protectedSecret) || !protectedSecret.StartsWith(Version, StringComparison.Ordinal))
            return null;
        try
        {
            var data = Convert.FromBase64String(protectedSecret[Version.Length..]);
            if (data.Length < NonceSize + TagSize) return null;
            var plain = new byte[data.Length - NonceSize - TagSize];
            using var aes = new AesGcm(KeyFor(companyId), TagSize);
            aes.Decrypt(data.AsSpan(0, NonceSize), data.AsSpan(NonceSize + TagSize), data.AsSpan(NonceSize, TagSize), plain);
            return Encoding.UTF8.GetString(plain);
        }
        catch (Exception exception) when (exception is FormatException or CryptographicException)
        {
            return null;
        }
    }

    private static byte[] KeyFor(Guid? companyId) =>
        SHA256.HashData(Encoding.UTF8.GetBytes("CytaVex.SharedSecret:" + (companyId ?? Guid.Empty).ToString("N")));
}
