using System.Security.Cryptography;
using System.Text;

namespace CytaVex.Security;

/// <summary>
/// Protects a secret (an SMTP password) stored in the shared database: AES-GCM under a key
/// derived from the company id, so every workstation of the company can read it back while the
/// column never holds the secret in clear. The stored form is base64(nonce | tag | ciphertext).
/// </summary>
public static class SharedSecretProtector
{
    private const int NonceSize = 12;
    private const int TagSize = 16;

    public static string Protect(string secret, Guid? companyId)
    {
        if (string.IsNullOrEmpty(secret)) return null;
        var plain = Encoding.UTF8.GetBytes(secret);
        var nonce = RandomNumberGenerator.GetBytes(NonceSize);
        var tag = new byte[TagSize];
        var cipher = new byte[plain.Length];
        using (var aes = new AesGcm(KeyFor(companyId), TagSize))
        {
            aes.Encrypt(nonce, plain, cipher, tag);
        }
        return Convert.ToBase64String([.. nonce, .. tag, .. cipher]);
    }

    /// <summary>Null when nothing is stored or the value cannot be read back with this key.</summary>
    public static string Unprotect(string protectedSecret, Guid? companyId)
    {
        if (string.IsNullOrEmpty(protectedSecret)) return null;
        try
        {
            var data = Convert.FromBase64String(protectedSecret);
            if (data.Length < NonceSize + TagSize) return null;
            var plain = new byte[data.Length - NonceSize - TagSize];
            using var aes = new AesGcm(KeyFor(companyId), TagSize);
            aes.Decrypt(data.AsSpan(0, NonceSize), data.AsSpan(NonceSize + TagSize), data.AsSpan(NonceSize, TagSize), plain);
            return Encoding.UTF8.GetString(plain);
        }
        catch (Exception ex) when (ex is FormatException or CryptographicException)
        {
            return null;
        }
    }

    private static byte[] KeyFor(Guid? companyId) =>
        SHA256.HashData(Encoding.UTF8.GetBytes("CytaVex.SharedSecret/" + (companyId ?? Guid.Empty).ToString("N")));
}
