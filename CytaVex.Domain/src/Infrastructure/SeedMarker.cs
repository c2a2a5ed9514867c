/*
 * Records on disk that seed data has been applied for a given server, database and application
 * version. KeyFor hashes that triple into a file name; IsSeeded checks for the file, MarkSeeded
 * writes it and InvalidateAll deletes every marker so the next check reports unseeded.
 */
using System.Security.Cryptography;
using System.Text;

namespace CytaVex.Infrastructure;

public static class SeedMarker
{
    private static string Directory => System.IO.Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
        "CytaVex", "seed-markers");

    public static string KeyFor(string server, string database, string appVersion)
    {
        // Lowercasing makes the key case-insensitive, so "SRV" and "srv" share one marker.
        var fingerprint = $"{server}|{database}|{appVersion}".ToLowerInvariant();

        // Keeps the first 24 hex characters, i.e. 12 of the 32 hash bytes, as a short file name.
        return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(fingerprint)))[..24];
    }

    public static bool IsSeeded(string key) => File.Exists(System.IO.Path.Combine(Directory, key));

    /// <summary>
    /// Failures are swallowed; the only effect is that IsSeeded stays false and seeding is
    /// attempted again later.
    /// </summary>
    public static void MarkSeeded(string key)
    {
        try
        {
            System.IO.Directory.CreateDirectory(Directory);

            File.WriteAllText(System.IO.Path.Combine(Directory, key), DateTime.Now.ToString("O"));
        }
        catch (Exception)
        {
        }
    }

    public static void InvalidateAll()
    {
        try
        {
            if (System.IO.Directory.Exists(Directory))
            {
                System.IO.Directory.Delete(Directory, recursive: true);
            }
        }
        catch (Exception)
        {
        }
    }
}
