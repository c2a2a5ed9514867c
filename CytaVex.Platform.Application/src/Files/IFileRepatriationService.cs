namespace CytaVex.Files;

/// <summary>
/// Les fichiers dont les octets ne sont pas là où la ligne les attend : les retrouver, les
/// recopier, ou les déclarer perdus.
/// </summary>
public interface IFileRepatriationService
{
    /// <summary>
    /// Files whose bytes are not where their row expects them.
    /// </summary>
    Task<List<StrandedFileDto>> GetStrandedAsync();

    /// <summary>
    /// Files already declared lost.
    /// </summary>
    Task<List<StrandedFileDto>> GetLostAsync();

    /// <summary>
    /// Copies back the bytes that can be found on this machine.
    /// </summary>
    Task<RepatriationResultDto> RepatriateFromThisMachineAsync();

    /// <summary>
    /// Tries to bring back one file and returns whether that succeeded.
    /// </summary>
    Task<bool> RepatriateAsync(Guid fileId);

    Task MarkLostAsync(Guid fileId);

    /// <summary>
    /// Reverses MarkLostAsync.
    /// </summary>
    Task MarkFoundAsync(Guid fileId);
}
