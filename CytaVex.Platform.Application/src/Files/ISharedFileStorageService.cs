/*
 * Declares the shared file storage: checking its status, storing content under a file key, and
 * resolving or reading a stored relative path.
 */
namespace CytaVex.Files;

/// <summary>
/// Le stockage partagé des fichiers.
/// </summary>
public interface ISharedFileStorageService
{
    Task<SharedStorageStatus> CheckAsync();

    Task<string> StoreAsync(string fileKey, string contentType, byte[] content);

    Task<string> ResolveAsync(string relativePath);

    Task<byte[]> ReadAsync(string relativePath);
}

public enum SharedStorageState { NotConfigured, Unreachable, Ready }

public enum StoredBytesState { Available, Unreachable, Stranded, Lost, Empty }
